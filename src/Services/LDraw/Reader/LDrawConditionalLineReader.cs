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

            // The colour token comes first; the returned index marks where the coordinate triples
            // begin.
            var colorCodeSpan = LDrawLineParsingTool.ParseLDrawColor(lineSpan, out var lineSpanIndex).ToString();
            conditionalLine.ColorCode = Script.Supports.ColorUtils.ParseColorCodeFromString(colorCodeSpan);

            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz1);
            // Only two points are kept; any control points after them on the line are not read.
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out _, out var xyz2);
            // Z is negated on every vertex so the file's coordinates become Unity's left-handed
            // space.
            conditionalLine.Vertices[0] = new(xyz1.x, xyz1.y, -xyz1.z);
            conditionalLine.Vertices[1] = new(xyz2.x, xyz2.y, -xyz2.z);

            return conditionalLine;
        }
    }

}
