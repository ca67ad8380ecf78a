/*
 * Reads one LDrawStep from reading state passed by ref, so it can advance.
 */
namespace Services.LDraw.Reader
{
    public interface ILDrawStepReader
    {
        LDrawStep Read(ref BufferedReadingState state, LDrawModelReadOptions options = default);
    }
}
