/*
 * Parses a two-point line record the same way as the conditional-line reader: color token first,
 * then two 3D points with z negated. Returns null for null or empty input.
 */
namespace Services.LDraw.Reader
{
    using System;
    using Script.LDrawFiles;

    public class LDrawLineReader:ILDrawLineReader
    {
        public LDrawLine Read(string line)
        {
            if (string.IsNullOrEmpty(line)) return null;

            var lineSpan = line.AsSpan().Trim();
            var lDrawLine = new LDrawLine();

            var colorCodeSpan = LDrawLineParsingTool.ParseLDrawColor(lineSpan, out var lineSpanIndex).ToString();
            lDrawLine.ColorCode = Script.Supports.ColorUtils.ParseColorCodeFromString(colorCodeSpan);

            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz1);
            // Any text after the second point is never read, because the returned index is not
            // used.
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz2);
            lDrawLine.Vertices[0] = new(xyz1.x, xyz1.y, -xyz1.z);
            lDrawLine.Vertices[1] = new(xyz2.x, xyz2.y, -xyz2.z);

            return lDrawLine;
        }
    }
}
