/*
 * Writes a Fixed connection's Axes and Tag as the type-specific part of the record framed by
 * ConnectivityBaseWriter.
 */
using System;
using System.IO;
using System.Text;
using Studio.Common;

namespace Studio.Connectivity
{
    public class FixedBaseWriter : ConnectivityBaseWriter
    {
        private static readonly Type[] s_WritableTypes = { typeof(Fixed) };
        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (!(connectivity is Fixed fixedConn))
                return;
            // A null Tag formats as nothing, which leaves only the separating space.
            sb.AppendFormat("{0} {1}", fixedConn.Axes, fixedConn.Tag);
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (!(connectivity is Fixed fixedConn))
                return;
            // Axes is written as a short, followed by a flag saying whether a Tag string follows,
            // so a null Tag writes only false.
            bw.Write((short)fixedConn.Axes);

            var hasTag = fixedConn.Tag != null;
            bw.Write(hasTag);

            if (hasTag)
                bw.Write(fixedConn.Tag);
        }
    }
}
