/*
 * Parses one text line into an LDrawConditionalLine.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawConditionalLineReader
    {
        LDrawConditionalLine Read(string line);
    }
}
