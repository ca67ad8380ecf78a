/*
 * Serializes a Hole's matrix items as text or binary by handing the grid to MatrixItemWriter. Its
 * WritableTypes lets a writer map pick it for Hole.
 */
using System;
using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    public class HoleBaseWriter : ConnectivityBaseWriter
    {
        /// <summary>
        /// A single shared array, returned on every read of WritableTypes.
        /// </summary>
        private static readonly Type[] s_WritableTypes = {typeof(Hole)};

        public override Type[] WritableTypes => s_WritableTypes;
        
        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            // Any connectivity that is not a Hole writes nothing here.
            if (connectivity is not Hole hole)
                return;

            MatrixItemWriter.WriteMatrixItemsToString(hole.MatrixItems, sb);
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (connectivity is not Hole hole)
                return;

            MatrixItemWriter.WriteMatrixItemsToBinary(hole.MatrixItems, bw);
        }
    }
}
