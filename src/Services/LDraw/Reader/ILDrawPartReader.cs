/*
 * Parses one line into an LDrawPart, with an invert flag and read options.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawPartReader
    {
        LDrawPart Read(string line, bool invert, LDrawModelReadOptions options = default);
    }
}
