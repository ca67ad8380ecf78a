/*
 * Parses one line into an LDrawTriangle, with an invert flag.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawTriangleReader
    {
        LDrawTriangle Read(string line, bool invert);
    }
}
