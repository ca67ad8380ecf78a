using UnityEngine;

namespace Beltarel.Core
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Drops z: (x, y, z) becomes (x, y), e.g. a screen point or a local hit on a quad.
        /// </summary>
        public static Vector2 ToXY(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        /// <summary>
        /// Adds z: (x, y) becomes (x, y, z).
        /// </summary>
        public static Vector3 WithZ(this Vector2 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }

        /// <summary>
        /// Puts (x, y) on the XY plane: (x, y) becomes (x, y, 0).
        /// </summary>
        public static Vector3 AsXY(this Vector2 vector)
        {
            return new Vector3(vector.x, vector.y, 0f);
        }
    }
}
