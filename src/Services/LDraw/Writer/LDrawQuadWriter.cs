/*
 * Writes one LDraw type-4 quadrilateral with z negated, optionally followed by four UV pairs on
 * the same line.
 */
using System.IO;
using Studio.Application.Services;

namespace Services.LDraw.Writer
{
    public class LDrawQuadWriter : ILDrawQuadWriter
    {
        private readonly IColorLibrary _colorLibrary;

        public LDrawQuadWriter(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public void Write(LDrawQuad quad, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            string colorCode = quad.ColorCode.ToString();

            // If writing for PriviNex XML, convert to PriviNex ID
            if (options.WriteWithPriviNexIds)
                colorCode = _colorLibrary.GetBLColorIdFromLDrawId(quad.ColorCode).ToString();

            if (quad.ColorCode < 0)
                colorCode = "0x2" + _colorLibrary.GetStudioColorForLDrawCode(quad.ColorCode).ToRGBHexString();

            // Negating z mirrors the shape and so flips its winding; listing the vertices from
            // last to first flips it back.
            writer.Write("4 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}",
                colorCode,
                quad.Vertices[3].x, quad.Vertices[3].y, -quad.Vertices[3].z,
                quad.Vertices[2].x, quad.Vertices[2].y, -quad.Vertices[2].z,
                quad.Vertices[1].x, quad.Vertices[1].y, -quad.Vertices[1].z,
                quad.Vertices[0].x, quad.Vertices[0].y, -quad.Vertices[0].z);

            // The UVs follow the same reversed order, so each pair stays matched with its vertex.
            if (quad.HasUV)
            {
                writer.Write(" {0:f3} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3}",
                    quad.UVs[3].x, quad.UVs[3].y, quad.UVs[2].x, quad.UVs[2].y, quad.UVs[1].x, quad.UVs[1].y, quad.UVs[0].x, quad.UVs[0].y);
            }

            // The line ends only here, after the optional UVs.
            writer.Write("\r\n");
        }
    }
}
