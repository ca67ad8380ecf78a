/*
 * Defines no state at all; the type alone distinguishes it.
 */
namespace Studio.Application.Signals.FileState
{
    public class FileFullyLoadedSignal
    {
        public FileFullyLoadedSignal()
        {
        }
    }
}
