/*
 * Immutable progress report: a text label plus progress and total counts as longs, all set once by
 * the constructor.
 */
namespace Script.StudioZenject.Signals.FileState
{
    public class FileLoadingProgressChangedSignal
    {
        public string Text { get; }

        public long Progress { get; }

        public long Total { get; }

        public FileLoadingProgressChangedSignal(string text, long progress, long total)
        {
            Text = text;
            Progress = progress;
            Total = total;
        }
    }
}
