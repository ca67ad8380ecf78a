using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace Studio.Connectivity
{
    public class ColliderBoxWriter : ColliderBaseWriter
    {
        // This is a format string made with the known number of decimal places in a float. format is three floats with up to 7 decimal places
        private const string k_Format = "{0:0.#######} {1:0.#######} {2:0.#######} ";

        protected readonly Type[] s_WritableTypes = {typeof(ColliderBox)};

        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(ColliderBase collider, StringBuilder sb)
        {
            if (collider is not ColliderBox colliderBox)
            {
                return;
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, k_Format,
                colliderBox.Extents.x,
                colliderBox.Extents.y,
                colliderBox.Extents.z);
        }

        /// <summary>
        /// Writes nothing for a non-box collider, so the stream then holds only the base data for
        /// that object.
        /// </summary>
        protected override void WriteToBinary(ColliderBase collider, BinaryWriter bw)
        {
            if (collider is not ColliderBox colliderBox)
            {
                return;
            }

            bw.Write(colliderBox.Extents.x);
            bw.Write(colliderBox.Extents.y);
            bw.Write(colliderBox.Extents.z);
        }
    }
}
