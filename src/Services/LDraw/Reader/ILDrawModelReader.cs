/*
 * Contract for reading LDraw models from a BufferedReadingState passed by ref, so lines it
 * consumes or rewinds stay that way for the caller.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawModelReader
    {
        public static ILDrawModelReader Instance { get; protected set; }

        LDrawModel Read(ref BufferedReadingState state, string fileName = null, LDrawModelReadOptions options = new());

        void ReadInto(LDrawModel model, ref BufferedReadingState state, LDrawModelReadOptions options = new());

        void ReadHeader(LDrawModel model, ref BufferedReadingState state);
    }
}
