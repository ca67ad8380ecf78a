/*
 * Writes a Hinge's four limits, its orientation flag and its Tag as the type-specific part of the
 * record, in the order HingeReader parses them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Studio.Common;

namespace Studio.Connectivity
{
    public class HingeBaseWriter : ConnectivityBaseWriter
    {
        /// <summary>
        /// Each limit gets at most seven decimals, so 90 prints as "90" and 0.25 as "0.25". The
        /// orientation flag is written as an int string.
        /// </summary>
        private const string k_Format = "{0:0.#######} {1:0.#######} {2:0.#######} {3:0.#######} {4} {5}";
        private static readonly Type[] s_WritableTypes = { typeof(Hinge) };
        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (!(connectivity is Hinge hingeConn))
                return;
            // Invariant culture keeps the decimal separator a period, so HingeReader's invariant
            // float.Parse reads the values back.
            sb.AppendFormat(CultureInfo.InvariantCulture, k_Format, hingeConn.FlipLimitMax, hingeConn.FlipLimitMin, hingeConn.LimitMax, hingeConn.LimitMin, hingeConn.IsOriented.BoolToIntString(), hingeConn.Tag);
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (!(connectivity is Hinge hingeConn))
                return;
            bw.Write(hingeConn.FlipLimitMax);
            bw.Write(hingeConn.FlipLimitMin);
            bw.Write(hingeConn.LimitMax);
            bw.Write(hingeConn.LimitMin);
            bw.Write(hingeConn.IsOriented);

            // Unlike the text form, the binary form flags the Tag, so a null Tag writes just
            // false. HingeReader reads this flag only when SerializationVersion is above 0.
            var hasTag = hingeConn.Tag != null;
            bw.Write(hasTag);
            if (hasTag)
                bw.Write(hingeConn.Tag);
        }
    }
}
