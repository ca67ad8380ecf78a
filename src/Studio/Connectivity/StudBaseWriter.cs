/*
 * Serializes a Stud's matrix items as text or binary by handing the grid to MatrixItemWriter, the
 * same way HoleBaseWriter does for Hole.
 */
using System;
using System.IO;
using System.Text;


namespace Studio.Connectivity
{
    public class StudBaseWriter : ConnectivityBaseWriter
    {
        private static readonly Type[] s_WritableTypes = {typeof(Stud)};

        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            // Any connectivity that is not a Stud writes nothing here.
            if (connectivity is not Stud stud)
                return;

            MatrixItemWriter.WriteMatrixItemsToString(stud.MatrixItems, sb);
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (connectivity is not Stud stud)
                return;

            MatrixItemWriter.WriteMatrixItemsToBinary(stud.MatrixItems, bw);
        }
    }
}
