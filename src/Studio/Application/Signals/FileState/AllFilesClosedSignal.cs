/*
 * Data-free class whose only information is its own type.
 */
namespace Studio.Application.Signals.FileState
{
    public class AllFilesClosedSignal
    {
        public AllFilesClosedSignal()
        {
        }
    }
}
