/*
 * Parses one conditional-line record into an LDrawConditionalLine. It reads the color token, then
 * four 3D points in file order, and negates each z. Returns null for a null or empty line;
 * surrounding whitespace is trimmed before parsing.
 */
namespace Services.LDraw.Reader
{
    using System;
    using Script.LDrawFiles;

    public class LDrawConditionalLineReader : ILDrawConditionalLineReader
    {
        public LDrawConditionalLine Read(string line)
        {
            if (string.IsNullOrEmpty(line)) return null;

            var lineSpan = line.AsSpan().Trim();
            var conditionalLine = new LDrawConditionalLine();

            // ParseLDrawColor returns the color token and the index just after it, and that index
            // is where point parsing starts.
            var colorCodeSpan = LDrawLineParsingTool.ParseLDrawColor(lineSpan, out var lineSpanIndex).ToString();
            conditionalLine.ColorCode = Script.Supports.ColorUtils.ParseColorCodeFromString(colorCodeSpan);

            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz1);
            // The two end points are followed by the two control points.
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz2);
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz3);
            // The index after the fourth point is discarded, so any text left on the line is
            // ignored.
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out _, out var xyz4);
            // The z flip here is the same one the line and quad readers apply to their points.
            conditionalLine.Vertices[0] = new(xyz1.x, xyz1.y, -xyz1.z);
            conditionalLine.Vertices[1] = new(xyz2.x, xyz2.y, -xyz2.z);
            conditionalLine.Vertices[2] = new(xyz3.x, xyz3.y, -xyz3.z);
            conditionalLine.Vertices[3] = new(xyz4.x, xyz4.y, -xyz4.z);

            return conditionalLine;
        }
    }

}
