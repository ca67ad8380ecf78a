/*
 * Parses one text line into an LDrawComment.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawCommentReader
    {
        LDrawComment Read(string line);
    }
}
