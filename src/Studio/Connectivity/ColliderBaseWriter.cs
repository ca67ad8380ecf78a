using System.Globalization;
using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    /// <summary>
    /// The base for anything that writes out <see cref="ICollider"/> types.
    /// </summary>
    public abstract class ColliderBaseWriter : PhysicsBaseWriter
    {
        // This is a format string made with the known number of decimal places in a float. format is twelve floats with up to 7 decimal places
        private const string k_Format = "{0:0.#######} {1:0.#######} {2:0.#######} {3:0.#######} {4:0.#######} {5:0.#######} " +
                               "{6:0.#######} {7:0.#######} {8:0.#######} {9:0.#######} {10:0.#######} {11:0.#######} ";

        protected abstract void WriteToString(ColliderBase collider, StringBuilder sb);

        protected abstract void WriteToBinary(ColliderBase collider, BinaryWriter bw);

        public override void WriteToString(object physicsObject, StringBuilder sb)
        {
            if (physicsObject is not ColliderBase collider)
            {
                return;
            }

            // Line layout: type code, a literal 0, twelve transform values, the subclass fields,
            // then a trailing space.
            sb.Append($"{(int) collider.ColliderType} ");
            sb.Append("0 ");

            var trMtx = collider.TransformMatrix;
            // Matrix is written as (column 0, column 1, column 2, column 3)
            // Matrix is transposed, so column becomes row.

            // Flip z values when writing out.
            sb.AppendFormat(CultureInfo.InvariantCulture, k_Format,
                trMtx.m00,
                trMtx.m10,
                -trMtx.m20,
                trMtx.m01,
                trMtx.m11,
                -trMtx.m21,
                -trMtx.m02,
                -trMtx.m12,
                trMtx.m22,
                trMtx.m03,
                trMtx.m13,
                -trMtx.m23);

            WriteToString(collider, sb);

            // Ensure the line ends with a space.
            if (sb[sb.Length - 1] != ' ')
            {
                sb.Append(" ");
            }

            sb.AppendLine();
        }

        public override void WriteToBinary(object physicsObject, BinaryWriter bw)
        {
            if (physicsObject is not ColliderBase collider)
            {
                return;
            }

            base.WriteToBinary(physicsObject, bw);
            WriteToBinary(collider, bw);
        }
    }
}
