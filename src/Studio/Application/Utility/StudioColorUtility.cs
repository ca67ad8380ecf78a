/*
 * Converts Unity colours to and from a colon-separated "r:g:b:a" string of floats, formatted and
 * parsed with the current culture. ColorToString writes the form that both parsers read back.
 * ParseStringToColor throws on a bad number, while TryParseStringToColor reports failure instead.
 */
using UnityEngine;


namespace Studio.Application.Utility
{
    public static class StudioColorUtility
    {
        public static string ColorToString(this Color color)
        {
            // Example: opaque red gives "1:0:0:1".
            return $"{color.r}:{color.g}:{color.b}:{color.a}";
        }

        public static Color ParseStringToColor(string colorString)
        {
            var colorArr = colorString.Split(':');

            if (colorArr.Length == 4)
            {
                return new Color(float.Parse(colorArr[0]), float.Parse(colorArr[1]),
                    float.Parse(colorArr[2]), float.Parse(colorArr[3]));
            }

            // A wrong field count, e.g. "1:0:0", yields white rather than an exception.
            return Color.white;
        }

        /// <summary>
        /// Unlike ParseStringToColor, returns false on any parse failure, with color set to white.
        /// </summary>
        public static bool TryParseStringToColor(this string colorString, ref Color color)
        {
            // Set first so the caller's colour is overwritten with white on every failure path.
            color = Color.white;
            var colorArr = colorString.Split(':');

            if (colorArr.Length != 4)
            {
                return false;
            }

            var hasParsed = true;

            try
            {
                color = new Color(
                    float.Parse(colorArr[0]),
                    float.Parse(colorArr[1]),
                    float.Parse(colorArr[2]),
                    float.Parse(colorArr[3])
                );
            }
            catch
            {
                hasParsed = false;
            }

            return hasParsed;
        }
    }
}
