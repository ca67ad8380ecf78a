using System;
using System.Security.Cryptography;

namespace Studio.DataModel.Utility
{
    /// <summary>
    /// Random identifiers, such as the UID each LDrawPart gets when it is made.
    /// </summary>
    public static class RandomUtility
    {
        /// <summary>
        /// A random 64-bit number, never negative, so its text form is a plain run of digits.
        /// </summary>
        public static long GenerateRandomLong()
        {
            Span<byte> bytes = stackalloc byte[8];
            RandomNumberGenerator.Fill(bytes);
            return BitConverter.ToInt64(bytes) & long.MaxValue;
        }
    }
}
