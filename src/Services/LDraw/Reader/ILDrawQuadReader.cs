/*
 * Parses one line into an LDrawQuad, with an invert flag.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawQuadReader
    {
        LDrawQuad Read(string line, bool invert);
    }
}
