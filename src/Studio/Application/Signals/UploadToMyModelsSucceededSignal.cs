/*
 * Without data members, an instance signifies nothing beyond its class.
 */
namespace Studio.Application.Signals
{
    public class UploadToMyModelsSucceededSignal
    {
        public UploadToMyModelsSucceededSignal()
        {
        }
    }
}
