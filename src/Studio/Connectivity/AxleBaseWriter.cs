/*
 * Writes the Axle-specific fields that ConnectivityBaseWriter places between the shared header and
 * the file name, either as space-separated text or as binary values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Studio.Common;

namespace Studio.Connectivity
{
    public class AxleBaseWriter : ConnectivityBaseWriter
    {
        private static readonly Type[] s_WritableTypes = { typeof(Axle) };
        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (!(connectivity is Axle axle))
                return;
            // The text form writes each flag as a BoolToIntString token and the length divided by
            // 25, so Length 50 becomes 2. The binary form below writes Length unscaled.
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}", axle.IsStartCapped.BoolToIntString(),
                axle.IsEndCapped.BoolToIntString(), axle.Length / 25, axle.IsGrabbing.BoolToIntString(),
                axle.IsGrabbingRequired.BoolToIntString());
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (!(connectivity is Axle axle))
                return;
            // These use the same field order as the text form, and a reader must take them in this
            // order.
            bw.Write(axle.IsStartCapped);
            bw.Write(axle.IsEndCapped);
            bw.Write(axle.Length);
            bw.Write(axle.IsGrabbing);
            bw.Write(axle.IsGrabbingRequired);
        }
    }
}
