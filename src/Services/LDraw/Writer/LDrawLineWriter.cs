/*
 * Writes one LDraw type-2 line record: a colour, then both endpoints with three decimals and z
 * negated back to the file's axes.
 */
using System.IO;
using Studio.Application.Services;

namespace Services.LDraw.Writer
{
    public class LDrawLineWriter : ILDrawLineWriter
    {
        private readonly IColorLibrary _colorLibrary;
        public LDrawLineWriter(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public void Write(LDrawLine line, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            string colorCode = line.ColorCode.ToString();

            // If writing for PriviNex XML, convert to PriviNex ID
            if (options.WriteWithPriviNexIds)
                colorCode = _colorLibrary.GetBLColorIdFromLDrawId(line.ColorCode).ToString();

            // A negative code overrides any converted ID and is written as a direct colour: 0x2
            // followed by the RGB hex string the colour library returns for that code.
            if (line.ColorCode < 0)
                colorCode = "0x2" + _colorLibrary.GetStudioColorForLDrawCode(line.ColorCode).ToRGBHexString();

            writer.Write("2 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}\r\n",
                colorCode,
                line.Vertices[0].x, line.Vertices[0].y, -line.Vertices[0].z,
                line.Vertices[1].x, line.Vertices[1].y, -line.Vertices[1].z);
        }
    }
}
