namespace Beltarel.Core
{
    public static class FloatExtensions
    {
        /// <summary>
        /// Brings an angle in degrees into the range (-180, 180].
        /// </summary>
        public static float NormalizeAngle(this float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle <= -180f)
            {
                angle += 360f;
            }

            return angle;
        }
    }
}
