/*
 * Wraps a whole input line, trimmed at both ends, as an LDrawComment.
 */
namespace Services.LDraw.Reader
{
    public class LDrawCommentReader : ILDrawCommentReader
    {
        public LDrawComment Read(string line)
        {
            return new LDrawComment(line.Trim());
        }
    }
}
