/*
 * Static quaternion and vector tests that use a fixed tolerance of 0.0001.
 * TryGetAxisAlignedRotation builds on IsAxisAligned. It rotates the forward and up axes by the
 * quaternion. Only when both land on a single world axis does it snap them to whole numbers and
 * rebuild a clean rotation from them.
 */
using UnityEngine;


namespace Studio.Application.Utility
{
    public static class RotationUtility
    {
        public static bool IsIdentity(Quaternion q)
        {
            // Quaternion.Angle works in degrees, so any rotation within 0.0001° of identity counts
            // as identity.
            return Quaternion.Angle(q, Quaternion.identity) < 0.0001f;
        }

        public static bool IsAxisAligned(Vector3 vector)
        {
            var nonZeroComponentCount = 0;

            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(vector[i]) > 0.0001f)
                {
                    nonZeroComponentCount++;
                }
            }

            // Exactly one component must exceed the tolerance: (0, 0, -1) passes, while (0.7, 0,
            // 0.7) and the zero vector do not.
            return nonZeroComponentCount == 1;
        }

        public static bool TryGetAxisAlignedRotation(Quaternion q, out Quaternion axisAligned)
        {
            var lookDir = q * Vector3.forward;
            var upDir = q * Vector3.up;

            if (IsAxisAligned(lookDir) && IsAxisAligned(upDir))
            {
                // Rounding removes float drift, e.g. (0.00003, 0, 0.99999) becomes (0, 0, 1), so
                // the rebuilt rotation is exact.
                lookDir = (Vector3)Vector3Int.RoundToInt(lookDir);
                upDir = (Vector3)Vector3Int.RoundToInt(upDir);
                axisAligned = Quaternion.LookRotation(lookDir, upDir);
                return true;
            }

            // On false the caller gets the default quaternion with all four components zero, not
            // identity.
            axisAligned = default;
            return false;
        }
    }
}
