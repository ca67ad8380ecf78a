/*
 * Serializes a two-dimensional grid of MatrixItems. It first writes the row and column counts,
 * each stored minus one and clamped at zero. It then writes every item in row-major order as its
 * altitude and original occupied area. The text form writes "altitude:area" pairs separated by
 * commas. The binary form writes the two counts as shorts and then two values per item. A null
 * item writes zeros in both forms.
 */
using System.IO;
using System.Text;


namespace Studio.Connectivity
{
    public static class MatrixItemWriter
    {
        public static void WriteMatrixItemsToString(MatrixItem[,] matrixItems, StringBuilder sb)
        {
            int height = matrixItems.GetLength(0);
            int width = matrixItems.GetLength(1);
            int heightP = height - 1;
            int widthP = width - 1;

            // A 2x3 grid writes "1 2 ", while a dimension of either one or zero writes 0.
            sb.AppendFormat("{0} ", (heightP > 0 ? heightP : 0).ToString());
            sb.AppendFormat("{0} ", (widthP > 0 ? widthP : 0).ToString());

            for (int row = 0; row < height; ++row)
            {
                for (int col = 0; col < width; ++col)
                {
                    // A comma follows every item, including the last one, which the step below
                    // removes.
                    WriteItemToString(matrixItems[row, col], sb);
                    sb.Append(",");
                }
            }

            // Replaces the trailing comma with a space. When one dimension is zero, no item is
            // written, so the last character is already the space after the counts and overwriting
            // it changes nothing.
            if (width + height > 0)
            {
                // this removes the last "," added immediately above.
                sb[sb.Length - 1] = ' ';
            }
        }

        public static void WriteMatrixItemsToBinary(MatrixItem[,] matrixItems, BinaryWriter binaryWriter)
        {
            if (matrixItems == null)
            {
                // A null grid writes the same two zero counts as an empty grid, and no items
                // follow.
                binaryWriter.Write((short)0); // height
                binaryWriter.Write((short)0); // width
                return;
            }

            int height = matrixItems.GetLength(0);
            int width = matrixItems.GetLength(1);
            short heightP = (short)(height - 1);
            short widthP = (short)(width - 1);

            binaryWriter.Write((short)((heightP > 0)? heightP: 0));
            binaryWriter.Write((short)((widthP > 0)? widthP: 0));

            for (int row = 0; row < height; ++row)
            {
                for (int col = 0; col < width; ++col)
                {
                    WriteItemToBinary(matrixItems[row, col], binaryWriter);
                }
            }
        }

        /// <summary>
        /// A null item writes "0:0"; every other item writes its altitude and area, as the binary
        /// form does, an area of zero included.
        /// </summary>
        public static void WriteItemToString(MatrixItem item, StringBuilder sb)
        {
            if (item == null)
            {
                sb.Append("0:0");
                return;
            }

            sb.AppendFormat("{0}:{1}", 
                item.Altitude.ToString(), 
                item.OriginalOccupiedArea.ToString());
        }

        public static void WriteItemToBinary(MatrixItem item, BinaryWriter bw)
        {
            if (item == null)
            {
                // Writes two int zeros in place of the altitude and the area.
                bw.Write(0);
                bw.Write(0);
                return;
            }

            bw.Write(item.Altitude);
            bw.Write(item.OriginalOccupiedArea);
        }
    }
}
