/*
 * Frames every connectivity record. The public overrides write the type code, SubType and shared
 * physics data, call the subclass's protected overload for its own fields, and end with a
 * file-name flag and the name itself. Both formats keep this order, and the binary readers rely on
 * it by calling TryReadFileNameFromBinary after their type-specific fields.
 */
using System.IO;
using System.Text;

namespace Studio.Connectivity
{
    public abstract class ConnectivityBaseWriter : PhysicsBaseWriter
    {
        /// <summary>
        /// Subclasses write only their own fields here, because the header is already written and
        /// the file name follows.
        /// </summary>
        protected abstract void WriteToString(Connectivity connectivity, StringBuilder sb);
        protected abstract void WriteToBinary(Connectivity connectivity, BinaryWriter bw);

        public override void WriteToString(object physicsObject, StringBuilder sb)
        {
            if (!(physicsObject is Connectivity connectivity))
                return;
            // The fields are separated by spaces, as the readers split the line on whitespace.
            sb.Append((int)connectivity.ConnectivityType).Append(' ');
            sb.Append(connectivity.SubType).Append(' '); //Write HoleType or FixedType etc.
            base.WriteToString(physicsObject, sb);
            sb.Append(' ');
            WriteToString(connectivity, sb);

            var hasFileName = !string.IsNullOrEmpty(connectivity.FileName);
            // StringBuilder appends the bool as True or False.
            sb.Append(' ').Append(hasFileName);
            if (hasFileName)
                sb.Append(' ').Append(connectivity.FileName);
            // Each connectivity ends its own line.
            sb.AppendLine();
        }

        public override void WriteToBinary(object physicsObject, BinaryWriter bw)
        {
            if (!(physicsObject is Connectivity connectivity))
                return;
            bw.Write((int)connectivity.ConnectivityType);
            bw.Write(connectivity.SubType);

            base.WriteToBinary(physicsObject, bw);
            WriteToBinary(connectivity, bw);

            var hasFileName = !string.IsNullOrEmpty(connectivity.FileName);
            // The flag tells a reader whether a string follows. A null name and an empty name both
            // write false and no string.
            bw.Write(hasFileName);
            if (hasFileName)
                bw.Write(connectivity.FileName);
        }
    }
}
