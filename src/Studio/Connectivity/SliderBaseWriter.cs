/*
 * Writes a Slider's start-cap flag, end-cap flag, length and cylindrical flag, in that order, as
 * text or binary. Connectivity types other than Slider write nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
    public class SliderBaseWriter : ConnectivityBaseWriter
    {
        /// <summary>
        /// The length keeps up to four decimals, so 3.14159 prints as 3.1416. The three flags come
        /// from BoolUtility.BoolToIntString.
        /// </summary>
        private const string k_Format = "{0} {1} {2:0.####} {3}";

        private static readonly Type[] s_WritableTypes = { typeof(Slider) };

        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (connectivity is not Slider slider)
                return;

            sb.AppendFormat(CultureInfo.InvariantCulture, k_Format,
                BoolUtility.BoolToIntString(slider.IsStartCapped),
                BoolUtility.BoolToIntString(slider.IsEndCapped),
                slider.Length,
                BoolUtility.BoolToIntString(slider.IsCylindrical)
            );
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (connectivity is not Slider slider)
                return;

            // BinaryWriter writes each bool as one byte, in the same order as the text form.
            bw.Write(slider.IsStartCapped);
            bw.Write(slider.IsEndCapped);
            bw.Write(slider.Length);
            bw.Write(slider.IsCylindrical);
        }
    }
}
