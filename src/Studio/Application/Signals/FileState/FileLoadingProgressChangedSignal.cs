/*
 * Immutable snapshot of a text label plus 64-bit progress and total counts; the class imposes no
 * range on either count.
 */
namespace Studio.Application.Signals.FileState
{
    public class FileLoadingProgressChangedSignal
    {
        public FileLoadingProgressChangedSignal(string text, long progress, long total)
        {
            Text = text;
            Progress = progress;
            Total = total;
        }

        public string Text { get; }

        public long Progress { get; }

        public long Total { get; }
    }
}
