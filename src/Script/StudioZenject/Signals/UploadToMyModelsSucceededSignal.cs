/*
 * Empty marker signal; its type alone is the message for subscribers.
 */
namespace Script.StudioZenject.Signals
{
    public class UploadToMyModelsSucceededSignal
    {
    }
}
