/*
 * Parses a part reference line into an LDrawPart. The color comes first. Lines starting with 11
 * then carry an id token, and lines starting with 10 or 11 carry a hidden flag. Next come the 4x4
 * transform and the part name, which runs to the end of the line. NaN matrix entries are replaced
 * with identity values. The determinant, taken from the matrix as parsed, is compared with the
 * caller's invert flag to decide whether the part is inverted.
 */
namespace Services.LDraw.Reader
{
    using System;
    using Script.LDrawFiles;
    using Script.Supports;
    using UnityEngine;

    public class LDrawPartReader : ILDrawPartReader
    {
        /// <summary>
        /// This text begins the message of the exception thrown for a bad hidden flag.
        /// </summary>
        public const string ParseIsPartHiddenBoolParameterError = "Failed to parse expected Is Part Hidden bool parameter";

        public LDrawPart Read(string line, bool invert, LDrawModelReadOptions options = default)
        {
            if (string.IsNullOrEmpty(line)) return null;

            var lineSpan = line.AsSpan().Trim();
            var part = new LDrawPart { useLOD1 = options.UseLOD1 };

            var colorCodeSpan = LDrawLineParsingTool.ParseLDrawColor(lineSpan, out var lineSpanIndex).ToString();
            part.ColorCode = ColorUtils.ParseColorCodeFromString(colorCodeSpan);

            while (lineSpanIndex < lineSpan.Length && lineSpan[lineSpanIndex] == ' ') lineSpanIndex++;
            var begin = lineSpanIndex;
            // The line type is taken from the first characters of the trimmed line.
            if (lineSpan.StartsWith("10") || lineSpan.StartsWith("11"))
            {
                ParseExtraPartsInformation(part, lineSpan, begin, out begin);
            }
            LDrawLineParsingTool.ParseMatrix4x4ForLDrawPart(lineSpan, begin, out lineSpanIndex, out var matrix);
            part.TransformMatrix = ReplaceNaNWithIdentityMatrixValues(matrix);

            // The part name is the rest of the line after the matrix, with leading spaces removed
            // and backslashes made forward slashes; for example "s\3001s01.dat" becomes
            // "s/3001s01.dat".
            part.PartName = lineSpan.Slice(lineSpanIndex, lineSpan.Length-lineSpanIndex).TrimStart().ToString().Replace('\\', '/');
            // This is the determinant of the upper-left 3x3 block, and a negative value means the
            // transform mirrors.
            part.Det = matrix.m00 * matrix.m11 * matrix.m22 + matrix.m01 * matrix.m12 * matrix.m20 + matrix.m02 * matrix.m10 * matrix.m21
                - matrix.m02 * matrix.m11 * matrix.m20 - matrix.m01 * matrix.m10 * matrix.m22 - matrix.m00 * matrix.m12 * matrix.m21;
            // The part is inverted when exactly one of "determinant is negative" and "invert" is
            // true; for example, Det -1 with invert true leaves the part as is.
            if (part.Det < 0 != invert) part.invert();

            part.Model = null;
            part.SetIsRemovedWithoutModel(false);
            return part;
        }

        /// <summary>
        /// For an 11 line, the token up to the next space becomes UID. The next token must parse as
        /// a bool, or an exception is thrown.
        /// </summary>
        private void ParseExtraPartsInformation(LDrawPart part, ReadOnlySpan<char> line, int startIndex, out int lastIndex)
        {
            if (line.StartsWith("11"))
            {
                var nextIndex = line.Slice(startIndex, line.Length - startIndex).IndexOf(' ');
                var uidSpan = line.Slice(startIndex, nextIndex);
                if (!uidSpan.IsEmpty || !uidSpan.IsWhiteSpace())
                {
                    part.UID = uidSpan.ToString();
                }
                startIndex += nextIndex;
                while (startIndex < line.Length && line[startIndex] == ' ') startIndex++;
            }
            var indexOfNextSpace = line.Slice(startIndex, line.Length - startIndex).IndexOf(' ');
            var validBool = bool.TryParse(line.Slice(startIndex, indexOfNextSpace), out var isHided);
            if (!validBool)
            {
                throw new Exception(ParseIsPartHiddenBoolParameterError + " in " + line.ToString());
            }
            part.IsHided = isHided;
            startIndex += indexOfNextSpace;
            while (startIndex < line.Length && line[startIndex] == ' ') startIndex++;

            // lastIndex points at the space after the token that follows the hidden flag, so that
            // token is skipped and matrix parsing starts there.
            var indexStopRead = startIndex + line.Slice(startIndex, line.Length - startIndex).IndexOf(' ');
            lastIndex = indexStopRead;
        }
        /// <summary>
        /// Each NaN entry is copied from the identity: NaN at [3,3] becomes 1, and NaN at [0,1]
        /// becomes 0. Matrix4x4 is a struct, so the caller's copy is not changed.
        /// </summary>
        private static Matrix4x4 ReplaceNaNWithIdentityMatrixValues(Matrix4x4 inputMatrix)
        {
            Matrix4x4 identity = Matrix4x4.identity;
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    if (float.IsNaN(inputMatrix[row, col]))
                    {
                        inputMatrix[row, col] = identity[row, col];
                    }
                }
            }
            return inputMatrix;
        }
    }
}
