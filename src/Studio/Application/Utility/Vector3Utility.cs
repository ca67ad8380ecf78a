/*
 * Converts a Vector3 to and from a space-separated "x y z" string of current-culture floats.
 * parstString returns zero unless there are exactly three parts, e.g. a double space fails the
 * count, and it throws on an unparsable number.
 */
using UnityEngine;

namespace Studio.Application.Utility
{
    public class Vector3Utility
    {
        public static Vector3 parstString(string str)
        {
            var strs = str.Split(' ');

            if (strs.Length != 3)
            {
                return Vector3.zero;
            }

            return new Vector3(
                float.Parse(strs[0]), float.Parse(strs[1]), float.Parse(strs[2]));
        }

        public static string getString(Vector3 pos)
        {
            return $"{pos.x} {pos.y} {pos.z}";
        }
    }
}
