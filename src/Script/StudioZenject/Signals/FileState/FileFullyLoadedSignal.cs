/*
 * Payload-free signal; its type alone is the message for subscribers.
 */
namespace Script.StudioZenject.Signals.FileState
{
    public class FileFullyLoadedSignal
    {
    }
}
