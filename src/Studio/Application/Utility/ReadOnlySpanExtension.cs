/*
 * Adds an extension that reports whether a character span holds no characters.
 */
using System;

namespace Studio.Application.Utility
{
    public static class ReadOnlySpanExtension
    {
        public static bool IsEmptyOrNull(this ReadOnlySpan<char> input)
        {
            return input == null || input.IsEmpty;
        }
    }
}
