/*
 * Nothing is stored, and the constructor takes no arguments.
 */
namespace Studio.Application.Signals
{
    public class UploadToMyModelsFailedSignal
    {
        public UploadToMyModelsFailedSignal()
        {
        }
    }
}
