/*
 * Carries one file path string, set by the constructor and writable afterwards.
 */
namespace Studio.Application.Signals.FileState
{
    public class FileClosedSignal
    {
        public string FilePath { get; set; }

        public FileClosedSignal(string filePath)
        {
            FilePath = filePath;
        }
    }
}
