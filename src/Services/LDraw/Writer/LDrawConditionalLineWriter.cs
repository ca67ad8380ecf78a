using System.IO;
using Studio.Application.Services;

namespace Services.LDraw.Writer
{
    public class LDrawConditionalLineWriter : ILDrawConditionalLineWriter
    {
        private readonly IColorLibrary _colorLibrary;

        public LDrawConditionalLineWriter(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public void Write(
            LDrawConditionalLine conditionalLine,
            TextWriter writer,
            LDrawFileWriteOptions options = new()
        )
        {
            // Unlike the other primitive writers, this one has no 0x2 hex form for negative codes.
            int colorCode = conditionalLine.ColorCode;

            // If writing for PriviNex XML, convert to PriviNex ID
            if (options.WriteWithPriviNexIds)
                colorCode = _colorLibrary.GetBLColorIdFromLDrawId(conditionalLine.ColorCode);

            // The two end points and the two control points are written, and z is negated to flip
            // the handedness back to the file's axes.
            writer.Write(
                "5 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}\r\n",
                colorCode,
                conditionalLine.Vertices[0].x,
                conditionalLine.Vertices[0].y,
                -conditionalLine.Vertices[0].z,
                conditionalLine.Vertices[1].x,
                conditionalLine.Vertices[1].y,
                -conditionalLine.Vertices[1].z,
                conditionalLine.Vertices[2].x,
                conditionalLine.Vertices[2].y,
                -conditionalLine.Vertices[2].z,
                conditionalLine.Vertices[3].x,
                conditionalLine.Vertices[3].y,
                -conditionalLine.Vertices[3].z
            );
        }
    }
}
