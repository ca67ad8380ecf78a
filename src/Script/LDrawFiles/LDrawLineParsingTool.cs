/*
 * Span-based helpers that pull fields out of one LDraw text line without allocating substrings.
 * ParseLDrawColor returns the second token and, through lastIndex, where it ends. Callers pass
 * that position as startIndex to ParseVector2, ParseVector3, ParseFloats or
 * ParseMatrix4x4ForLDrawPart to read the values that follow, and each helper again reports
 * lastIndex so calls can be chained along the line. Malformed input throws LDrawParsingException
 * carrying the failing text and the whole line. The MPD checks recognise the "0 FILE" and "0
 * NOFILE" lines that open and close an embedded model.
 */
using System;
using Studio.Application.Utility;
using UnityEngine;
using Studio.Application.Exceptions;
using Studio.Common;

namespace Script.LDrawFiles
{
    public static class LDrawLineParsingTool
    {
        /// <summary>
        /// Size of the stack buffer of token ranges used by the MPD line checks.
        /// </summary>
        private const int MAX_NUM_MPD_TOKENS = 64;

        public const string EmptyLine = "Line is empty";
        public const string ErrorMessageUnexpectedParams = "Less values in the LDraw line than expected.";
        public const string FloatParsingError = "Error parsing float value: ";
        public const string FailedParsingColorCode = "Failed to parse Color Code: ";
        public static int ParseLDrawColorCode(ReadOnlySpan<char> line, out int lastIndex, char delimiter = ' ')
        {
            // Only the digits of the color token reach int.TryParse, so a non-numeric color throws
            // with that token rather than returning a value.
            var colorCodeString = ParseLDrawColor(line, out lastIndex, delimiter);
            if (!int.TryParse(colorCodeString, out var colorCode))
            {
                throw new LDrawParsingException(FailedParsingColorCode, colorCodeString.ToString(), line.ToString());
            }

            return colorCode;
        }

        /// <summary>
        /// Parses the LDraw code from the incoming line within LDR files.
        /// For documentation with code, refer: https://www.ldraw.org/article/218.html
        /// i.e. for # code based command lines, can be custom or official.
        ///
        /// Returns a Span with the LDraw color string
        /// </summary>
        public static ReadOnlySpan<char> ParseLDrawColor(this ReadOnlySpan<char> line,
            out int lastIndex, char delimiter = ' ')
        {
            if (line.IsEmptyOrNull())
            {
                throw new LDrawParsingException("Line is empty Failed to parse LDraw Color Code", line.ToString());
            }

            // Skips the first token (the line type). Spaces are then skipped even when another
            // delimiter is passed.
            var index = line.IndexOf(delimiter);
            if (index == -1)
            {
                throw new LDrawParsingException(ErrorMessageUnexpectedParams, line.ToString());
            }

            while (index < line.Length && line[index] == ' ')
            {
                index++;
            }

            var remainingLine = line[index..];
            if (remainingLine.IsEmpty)
            {
                throw new LDrawParsingException(ErrorMessageUnexpectedParams, line.ToString());
            }

            var idx = remainingLine.IndexOf(delimiter);
            if (idx == -1)
            {
                idx = remainingLine.Length;
            }

            // Worked example: for "1 4 0 0 0", the first space is at 1, the skip moves index to 2,
            // the token "4" has length 1, and lastIndex is 3, the space right after the color.
            lastIndex = index + idx;
            return remainingLine[..idx];
        }

        public static void ParseVector3(this ReadOnlySpan<char> line,
            int startIndex, out int lastIndex, out Vector3 parsedVector,
            char delimiter = ' ', float precision = float.NaN)
        {
            // stackalloc keeps the three temporary floats off the heap; ParseFloats checks that
            // exactly three were read before they are used.
            Span<float> result = stackalloc float[3];
            ParseFloats(line, startIndex, out lastIndex, 3, result, delimiter, precision);
            parsedVector = new Vector3(result[0], result[1], result[2]);
        }

        public static void ParseVector2(this ReadOnlySpan<char> line,
            int startIndex, out int lastIndex, out Vector2 parsedVector,
            char delimiter = ' ',
            float precision = float.NaN)
        {
            Span<float> result = stackalloc float[2];
            ParseFloats(line, startIndex, out lastIndex, 2, result, delimiter, precision);
            parsedVector = new Vector2(result[0], result[1]);
        }

        /// <summary>
        /// Reads numParsedValues values into parsedValues, starting at startIndex. When precision
        /// is NaN each value goes through plain float.Parse; otherwise it is rounded through
        /// ParseFloatFromChars. parsedValues must hold at least numParsedValues items.
        /// </summary>
        public static void ParseFloats(ReadOnlySpan<char> line,
            int startIndex, out int lastIndex, int numParsedValues, Span<float> parsedValues,
            char delimiter = ' ',
            float precision = float.NaN
        )
        {
            lastIndex = 0;
            if (line.IsEmptyOrNull())
            {
                throw new LDrawParsingException("Line is empty when parsing float", line.ToString());
            }

            var index = startIndex;
            var count = 0;
            while (index < line.Length && count < numParsedValues)
            {
                while (index < line.Length && line[index] == ' ')
                {
                    index++;
                }

                var valueStartIndex = index;
                var delimiterPos = line[index..].IndexOf(delimiter);
                if (delimiterPos == -1)
                {
                    delimiterPos = line.Length - index;
                }

                var valueLine = line.Slice(valueStartIndex, delimiterPos);
                // An empty slice happens when the line ends in spaces before enough values have
                // been read, so the line is reported as having too few values.
                if (valueLine.IsEmpty)
                {
                    throw new LDrawParsingException(ErrorMessageUnexpectedParams, line.ToString());
                }

                try
                {
                    parsedValues[count++] = float.IsNaN(precision) ? float.Parse(valueLine) : ParseFloatFromChars(valueLine, precision);
                }
                catch
                {
                    throw new LDrawParsingException(FloatParsingError, valueLine.ToString(), line.ToString());
                }

                // This leaves index on the delimiter itself; the space-skipping loop at the start
                // of the next pass steps over it.
                index += delimiterPos;
            }

            // A line that ends early leaves count short, so fewer values than requested is an
            // error and not a partial result.
            if (count != numParsedValues)
            {
                throw new LDrawParsingException(
                    $"{ErrorMessageUnexpectedParams} : expected {numParsedValues} values but found {count}", line.ToString());
            }

            lastIndex = index;
        }

        /// <summary>
        /// Parse a float that will be rounded to the specified precision from characters.
        /// Doing this from characters hopefully avoids the GC costs that would occur if
        /// we were to first instantiate a string and then attempt to parse it as a float. 
        /// </summary>
        public static float ParseFloatFromChars(ReadOnlySpan<char> floatAsChars, float precision = 1e-5f)
        {
            try
            {
                // Worked example with precision 1e-5: 1.234567 / 1e-5 = 123456.7, which rounds to
                // 123457, and times 1e-5 gives about 1.23457.
                return Mathf.Round(float.Parse(floatAsChars) / precision) * precision;
            }
            catch
            {
                // If float.Parse throws, the text is parsed as a double and cast to float before
                // the same rounding is applied.
                return Mathf.Round((float)double.Parse(floatAsChars) / precision) * precision;
            }
        }

        /// <summary>
        /// Reads the twelve numbers that follow the color on a part line and builds a Unity
        /// Matrix4x4 from them.
        /// </summary>
        public static void ParseMatrix4x4ForLDrawPart(ReadOnlySpan<char> line,
            int startIndex, out int lastIndex, out Matrix4x4 parsedMatrix4x4, 
            char delimiter = ' ')
        {
            if (line.IsEmptyOrNull())
            {
                throw new LDrawParsingException("Line is empty when parsing matrix", line.ToString());
            }

            var index = startIndex;
            var parsedValues = new float[12];
            
            var count = 0;
            while (index < line.Length && count < 12)
            {
                while (index < line.Length && line[index] == ' ')
                {
                    index++;
                }
                var valueStartIndex = index;
                var delimiterPos = line[index..].IndexOf(delimiter);
                if (delimiterPos == -1)
                {
                    delimiterPos = line.Length - index;
                }
                
                var valueLine = line.Slice(valueStartIndex, delimiterPos);
                try
                {
                    parsedValues[count++] = index < 3 ? ParseFloatFromChars(valueLine, precision: 1e-5f) : float.Parse(valueLine); 
                }
                catch(Exception e)
                {
                    throw new LDrawParsingException(e.Message + $"\n{FloatParsingError}\nFailed to parse float:", valueLine.ToString(), line.ToString());
                }

                // Adding one moves index past the delimiter, unlike ParseFloats, which leaves that
                // step to the space skip.
                index += delimiterPos + 1;
            }

            if (count != 12)
            {
                throw new LDrawParsingException(
                    $"{ErrorMessageUnexpectedParams} : expected {12} values but found {count}", line.ToString());
            }

            lastIndex = index;
            
            // The first three values become the translation column and the next nine fill the 3x3
            // block row by row. Each entry that involves the Z axis exactly once is negated (m02,
            // m12, m20, m21, m23), while m22 keeps its sign. This is the matrix conjugated by
            // diag(1, 1, -1), which mirrors the Z axis of both the position and the rotation.
            parsedMatrix4x4 = new Matrix4x4
            {
                m03 = parsedValues[0],
                m13 = parsedValues[1],
                m23 = -parsedValues[2],
                m00 = parsedValues[3],
                m01 = parsedValues[4],
                m02 = -parsedValues[5],
                m10 = parsedValues[6],
                m11 = parsedValues[7],
                m12 = -parsedValues[8],
                m20 = -parsedValues[9],
                m21 = -parsedValues[10],
                m22 = parsedValues[11],
                m30 = 0,
                m31 = 0,
                m32 = 0,
                m33 = 1
            };
        }

        public static bool LineIsMPDModelStart(ReadOnlySpan<char> originalLine, out Range mpdModelNameRange)
        {
            Span<Range> split = stackalloc Range[MAX_NUM_MPD_TOKENS];
            // RemoveEmptyEntries makes runs of spaces count as one separator, so "0  FILE  x"
            // still gives the tokens "0", "FILE" and "x".
            var n = originalLine.Split(delimiter: ' ', StringSplitOptions.RemoveEmptyEntries, split);
            mpdModelNameRange = default;

            if (n < 2)
            {
                return false;
            }

            ReadOnlySpan<char> trimmedLine = originalLine;
            if (trimmedLine[split[0]].Equals("0".AsSpan(), StringComparison.Ordinal) &&
                trimmedLine[split[1]].Equals("FILE".AsSpan(), StringComparison.Ordinal))
            {
                // The name range runs from the third token to the end of the original line, so
                // names with spaces stay whole: "0 FILE my car.ldr" gives "my car.ldr". With only
                // two tokens the result is still true, with a default range.
                mpdModelNameRange = n < 3 ? default : split[2].Start..originalLine.Length;
                return true;
            }

            return false;
        }

        public static bool LineIsMPDModelEnd(ReadOnlySpan<char> originalLine)
        {
            Span<Range> split = stackalloc Range[MAX_NUM_MPD_TOKENS];
            var n = originalLine.Split(delimiter: ' ', StringSplitOptions.RemoveEmptyEntries, split);

            if (n < 2)
            {
                return false;
            }

            ReadOnlySpan<char> trimmedLine = originalLine;
            // Only the first two tokens are compared, ordinally and case-sensitively, so anything
            // after "0 NOFILE" is ignored.
            return trimmedLine[split[0]].Equals("0".AsSpan(), StringComparison.Ordinal) &&
                   trimmedLine[split[1]].Equals("NOFILE".AsSpan(), StringComparison.Ordinal);
        }
    }
}
