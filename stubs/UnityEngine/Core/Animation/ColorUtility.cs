// Stand-in for the game engine (UnityEngine): ColorUtility, HTML colour strings to and from Color.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        private static readonly (string name, Color32 color)[] s_Named =
        {
            ("red", new Color32(255, 0, 0, 255)), ("cyan", new Color32(0, 255, 255, 255)), ("blue", new Color32(0, 0, 255, 255)),
            ("darkblue", new Color32(0, 0, 160, 255)), ("lightblue", new Color32(173, 216, 230, 255)), ("purple", new Color32(128, 0, 128, 255)),
            ("yellow", new Color32(255, 255, 0, 255)), ("lime", new Color32(0, 255, 0, 255)), ("fuchsia", new Color32(255, 0, 255, 255)),
            ("white", new Color32(255, 255, 255, 255)), ("silver", new Color32(192, 192, 192, 255)), ("grey", new Color32(128, 128, 128, 255)),
            ("black", new Color32(0, 0, 0, 255)), ("orange", new Color32(255, 165, 0, 255)), ("brown", new Color32(165, 42, 42, 255)),
            ("maroon", new Color32(128, 0, 0, 255)), ("green", new Color32(0, 128, 0, 255)), ("olive", new Color32(128, 128, 0, 255)),
            ("navy", new Color32(0, 0, 128, 255)), ("teal", new Color32(0, 128, 128, 255)), ("aqua", new Color32(0, 255, 255, 255)),
            ("magenta", new Color32(255, 0, 255, 255)),
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                foreach (var (name, c) in s_Named)
                {
                    if (string.Equals(name, htmlString, StringComparison.OrdinalIgnoreCase))
                    {
                        color = c;
                        return true;
                    }
                }
                return false;
            }
            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = string.Empty;
                foreach (var ch in hex) expanded += new string(ch, 2);
                hex = expanded;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value)) return false;
            if (hex.Length == 6) value = (value << 8) | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }
    }
}
