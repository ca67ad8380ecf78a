using UnityEngine;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// String helpers shared by the color converter and the migrators.
    /// </summary>
    public static class PreferenceUtility
    {
        /// <summary>
        /// Try to parse a color string into a <see cref="Color"/> object.
        /// </summary>
        public static bool TryParseStringToColor(string colorString, out Color color)
        {
            // Callers get white whenever parsing fails.
            color = Color.white;

            var rgba = colorString.Split(':');

            // Exactly four colon-separated parts are required, as in "1:0.5:0:1".
            if (rgba.Length != 4)
                return false;

            try
            {
                // float.Parse uses the current culture, matching ColorToString which also formats
                // with it.
                color = new Color(float.Parse(rgba[0]), float.Parse(rgba[1]), float.Parse(rgba[2]),
                    float.Parse(rgba[3]));
                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }
        
        /// <summary>
        /// Convert a <see cref="Color"/> object to an RGBA color string.
        /// </summary>
        public static string ColorToString(Color color)
        {
            // Produces "r:g:b:a", the format TryParseStringToColor reads back.
            return color.r + ":" + color.g + ":" + color.b + ":" + color.a;
        }
    }
}
