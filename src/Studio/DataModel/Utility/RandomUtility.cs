using System;
using System.Security.Cryptography;

namespace Studio.DataModel.Utility
{
    /// <summary>
    /// Random values for identifiers, such as the UID a part gets when it is created.
    /// </summary>
    public static class RandomUtility
    {
        /// <summary>A random, non-negative 64-bit number.</summary>
        public static long GenerateRandomLong()
        {
            Span<byte> bytes = stackalloc byte[8];
            RandomNumberGenerator.Fill(bytes);
            return BitConverter.ToInt64(bytes) & long.MaxValue;
        }
    }
}
