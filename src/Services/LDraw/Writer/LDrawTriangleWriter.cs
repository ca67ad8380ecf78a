/*
 * Writes one LDraw type-3 triangle with z negated, optionally followed by three UV pairs on the
 * same line.
 */
using System.IO;
using Studio.Application.Services;

namespace Services.LDraw.Writer
{
    public class LDrawTriangleWriter : ILDrawTriangleWriter
    {
        private readonly IColorLibrary _colorLibrary;

        public LDrawTriangleWriter(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public void Write(LDrawTriangle triangle, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            string colorCode = triangle.ColorCode.ToString();

            // If writing for PriviNex XML, convert to PriviNex ID
            if (options.WriteWithPriviNexIds)
                colorCode = _colorLibrary.GetBLColorIdFromLDrawId(triangle.ColorCode).ToString();

            if (triangle.ColorCode < 0)
                colorCode = "0x2" + _colorLibrary.GetStudioColorForLDrawCode(triangle.ColorCode).ToRGBHexString();

            // Vertices are written last to first, which undoes the winding flip caused by negating
            // z.
            writer.Write("3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3}",
                colorCode,
                triangle.Vertices[2].x, triangle.Vertices[2].y, -triangle.Vertices[2].z,
                triangle.Vertices[1].x, triangle.Vertices[1].y, -triangle.Vertices[1].z,
                triangle.Vertices[0].x, triangle.Vertices[0].y, -triangle.Vertices[0].z);

            // The UVs are written in the same reversed order so each stays paired with its vertex;
            // the CRLF follows them.
            if (triangle.HasUV)
            {
                writer.Write(" {0:f3} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3}",
                    triangle.UVs[2].x, triangle.UVs[2].y, triangle.UVs[1].x, triangle.UVs[1].y, triangle.UVs[0].x, triangle.UVs[0].y);
            }

            writer.Write("\r\n");
        }
    }
}
