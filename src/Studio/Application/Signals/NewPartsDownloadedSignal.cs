/*
 * Contains no state; only its type can convey anything.
 */
namespace Studio.Application.Signals
{
    public class NewPartsDownloadedSignal
    {
        public NewPartsDownloadedSignal()
        {
        }
    }
}
