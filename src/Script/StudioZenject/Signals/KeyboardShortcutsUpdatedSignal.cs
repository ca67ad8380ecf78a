/*
 * Payload-free signal; subscribers react only to its type being raised.
 */
namespace Script.StudioZenject.Signals
{
    public class KeyboardShortcutsUpdatedSignal
    {
    }
}
