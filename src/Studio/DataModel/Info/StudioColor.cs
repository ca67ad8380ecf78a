using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Studio.DataModel.Info
{
    /// <summary>
    /// One color of the color library: its codes in the LDraw, LDD, BrickLink and Studio tables,
    /// its name and category, and its RGB (0..1) values for the build and instruction views.
    /// </summary>
    public class StudioColor
    {
        /// <summary>
        /// The next code handed to a custom (hex) color; codes count down from -1 so they never
        /// meet a library code.
        /// </summary>
        public static int CustomColor = -1;

        public int ColorCode { get; set; }
        public int BLColorID { get; set; }
        public int LDrawColorCode { get; set; }
        public int LDDColorCode { get; set; }
        public string ColorName { get; set; }
        public string CategoryName { get; set; }
        public string CategoryNickName { get; set; }
        public ColorType ColorType { get; set; }
        public int ColorGroupIndex { get; set; }
        public float Alpha { get; set; } = 1f;
        public bool IsCustomColor { get; set; }
        public bool IsShowOnColorPalette { get; set; }

        /// <summary>
        /// Red, green and blue in 0..1.
        /// </summary>
        public float[] RGBValue { get; set; } = new float[3];

        /// <summary>
        /// RGB (0..1) used for instructions, when the library gives one; null otherwise.
        /// </summary>
        public float[] InsRGBValue { get; set; }

        /// <summary>
        /// Cyan, magenta, yellow and key (0..1) used for printed instructions; null when not given.
        /// </summary>
        public float[] InsCMYKValue { get; set; }

        /// <summary>
        /// YUV of the color, filled by the library the first time it searches by it.
        /// </summary>
        public float[] YUVValue { get; set; }

        /// <summary>
        /// The color in the form the color-difference formulas take; filled on first use.
        /// </summary>
        public RGBColor RGBColor { get; set; }

        public bool HasTransparency => Alpha < 1f;

        /// <summary>
        /// Perceived brightness (luma) of the RGB values, 0..1.
        /// </summary>
        public float Brightness => 0.299f * RGBValue[0] + 0.587f * RGBValue[1] + 0.114f * RGBValue[2];

        /// <summary>
        /// The hue families the color belongs to: Achromatic for grays (White too when light),
        /// otherwise the family of its hue.
        /// </summary>
        public List<StudioColorFamily> ColorFamilyList
        {
            get
            {
                var families = new List<StudioColorFamily>();
                Color.RGBToHSV(new Color(RGBValue[0], RGBValue[1], RGBValue[2]), out float h, out float s, out float v);
                if (s < 0.2f || v < 0.15f)
                {
                    families.Add(StudioColorFamily.Achromatic);
                    if (v > 0.8f)
                        families.Add(StudioColorFamily.White);
                    return families;
                }

                float degrees = h * 360f;
                if (degrees < 15f || degrees >= 345f)
                    families.Add(StudioColorFamily.Red);
                else if (degrees < 45f)
                    families.Add(StudioColorFamily.Orange);
                else if (degrees < 70f)
                    families.Add(StudioColorFamily.Yellow);
                else if (degrees < 165f)
                    families.Add(StudioColorFamily.Green);
                else if (degrees < 200f)
                    families.Add(StudioColorFamily.Cyan);
                else if (degrees < 260f)
                    families.Add(StudioColorFamily.Blue);
                else
                    families.Add(StudioColorFamily.Purple);
                return families;
            }
        }

        public bool IsInColorFamily(StudioColorFamily family)
        {
            return ColorFamilyList.Contains(family);
        }

        /// <summary>
        /// Sets the RGB values from a hex string such as "FFAA00" (a leading '#' or "0x" is
        /// skipped). With forInstructions, sets the instruction RGB instead.
        /// </summary>
        public void SetRGBByHexString(string hex, bool forInstructions = false)
        {
            var digits = hex.Trim();
            if (digits.StartsWith("#"))
                digits = digits.Substring(1);
            else if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                digits = digits.Substring(2);

            var values = new float[3];
            for (int i = 0; i < 3; i++)
            {
                values[i] = int.Parse(digits.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
            }

            if (forInstructions)
                InsRGBValue = values;
            else
                RGBValue = values;
        }

        public void SetRGBByFloatArray(float[] rgb)
        {
            RGBValue = new[] { rgb[0], rgb[1], rgb[2] };
        }

        /// <summary>
        /// Sets the instruction CMYK from percentages separated by commas, e.g. "7,48,83,21";
        /// values after the fourth are ignored.
        /// </summary>
        public void SetCMYKByString(string cmyk)
        {
            var parts = cmyk.Split(',');
            var values = new float[4];
            for (int i = 0; i < 4; i++)
            {
                values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture) / 100f;
            }
            InsCMYKValue = values;
        }

        /// <summary>
        /// The RGB values as six upper-case hex digits, e.g. "FFAA00".
        /// </summary>
        public string ToRGBHexString()
        {
            return string.Concat(
                Mathf.RoundToInt(Mathf.Clamp01(RGBValue[0]) * 255f).ToString("X2"),
                Mathf.RoundToInt(Mathf.Clamp01(RGBValue[1]) * 255f).ToString("X2"),
                Mathf.RoundToInt(Mathf.Clamp01(RGBValue[2]) * 255f).ToString("X2"));
        }
    }
}
