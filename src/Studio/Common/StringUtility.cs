/*
 * Text splitting helpers: two ways to break text into lines, which differ on blank lines and line
 * endings, and an allocation-free span splitter that writes ranges into a caller-supplied buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Studio.Common
{
    public static class StringUtility
    {
        private static readonly string[] s_NewLineCharacters = { "\n", "\r\n" };

        /// <summary>
        /// Null gives null. Blank lines are dropped, so "a\r\n\r\nb" gives ["a", "b"], and a lone
        /// "\r" stays inside a line.
        /// </summary>
        public static string[] SplitIntoLinesNoMarkup(string str)
        {
            return str?.Split(s_NewLineCharacters, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Lazy: the null check and the reading run only on enumeration. ReadLine also breaks on a
        /// lone "\r", keeps empty lines and yields no extra line after a trailing newline.
        /// </summary>
        public static IEnumerable<string> SplitIntoLines(string str)
        {
            if (str == null)
            {
                yield break;
            }

            using var textReader = new StringReader(str);
            string line;
            while ((line = textReader.ReadLine())!= null)
            {
                yield return line;
            }
        }
        
        public static string[] SplitIntoAllLines(string str)
        {
            return SplitIntoLines(str).ToArray();
        }
        
        /// <summary>
        /// result must hold one more range than the delimiter count, or writing to it throws.
        /// "a,,b" gives 3 ranges with None and 2 otherwise; any other option only drops empty
        /// segments and does no trimming.
        /// </summary>
        public static int Split(this ReadOnlySpan<char> span, char delimiter, StringSplitOptions options, Span<Range> result)
        {
            var segmentCount = 0;
            var start = 0;

            for (var i = 0; i < span.Length; i++)
            {
                if (span[i] != delimiter)
                {
                    continue;
                }

                if (options == StringSplitOptions.None || start != i)
                {
                    result[segmentCount++] = new Range(start, i);
                }

                start = i + 1;
            }

            if (options == StringSplitOptions.None || start != span.Length)
            {
                result[segmentCount++] = new Range(start, span.Length);
            }

            return segmentCount;
        }
    }
}
