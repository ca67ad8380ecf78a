/*
 * Writes a Rail's length, either as invariant text with up to four decimals or as a binary value.
 * Connectivity types other than Rail write nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;


namespace Studio.Connectivity
{
    public class RailBaseWriter : ConnectivityBaseWriter
    {
        private static readonly Type[] s_WritableTypes = {typeof(Rail)};

        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (connectivity is not Rail rail)
                return;
            
            // The formatted length is itself passed to AppendFormat as the format string. It
            // contains no braces, so it is appended as is; for example, 2.5 gives "2.5".
            sb.AppendFormat(rail.Length.ToString("0.####", CultureInfo.InvariantCulture));
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (connectivity is not Rail rail)
                return;

            bw.Write(rail.Length);
        }
    }
}
