/*
 * Writes a Ball's FlexAttributes array inside the record framed by ConnectivityBaseWriter, as one
 * comma-separated token in text or as a flagged, counted list in binary.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Studio.Connectivity
{
    public class BallBaseWriter : ConnectivityBaseWriter
    {
        private static readonly Type[] s_WritableTypes = { typeof(Ball) };
        public override Type[] WritableTypes => s_WritableTypes;

        protected override void WriteToString(Connectivity connectivity, StringBuilder sb)
        {
            if (!(connectivity is Ball ball)) return;
            var flexAttrs = ball.FlexAttributes;
            // A null or empty array writes nothing here, so the text record gets no token, only
            // the space the base writer has already appended.
            if (flexAttrs == null || flexAttrs.Length == 0) return;
            // Each value gets at most seven decimals in invariant culture, so 0.5 and 1 give
            // "0.5,1," before the trailing comma is cut.
            for (var i = 0; i < flexAttrs.Length; i++)
                sb.Append(flexAttrs[i].ToString("0.#######", CultureInfo.InvariantCulture) + ",");
            // Remove the last comma
            sb.Length -= 1;
        }

        protected override void WriteToBinary(Connectivity connectivity, BinaryWriter bw)
        {
            if (!(connectivity is Ball ball))
                return;
            var flexAttrs = ball.FlexAttributes;
            if (flexAttrs == null || flexAttrs.Length == 0)
            {
                // A lone false flag marks a missing or empty array, so a reader knows that no
                // count follows.
                bw.Write(false);
                return;
            }
            
            bw.Write(true);
            // The count is written as a short, followed by each value in order.
            bw.Write((short)flexAttrs.Length);
            for (var i = 0; i < flexAttrs.Length; i++)
                bw.Write(flexAttrs[i]);
        }
    }
}
