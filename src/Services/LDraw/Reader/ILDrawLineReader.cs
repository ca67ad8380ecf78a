/*
 * Parses one text line into an LDrawLine.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawLineReader
    {
        LDrawLine Read(string line);
    }
}
