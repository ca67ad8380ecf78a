/*
 * Empty apart from a constructor, so instances carry no payload.
 */
namespace Studio.Application.Signals.FileState
{
    public class FileLoadingSignal
    {
        public FileLoadingSignal()
        {
        }
    }
}
