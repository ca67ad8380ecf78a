/*
 * Parses one line into an LDrawPrimitive, using invert and winding flags.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawPrimitiveReader
    {
        LDrawPrimitive Read(string line, bool invert, bool isClockwise, LDrawModelReadOptions options = default);
    }
}
