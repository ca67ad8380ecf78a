/*
 * Carries no data; the constructor neither takes nor stores values.
 */
namespace Studio.Application.Signals
{
    public class KeyboardShortcutsUpdatedSignal
    {
        public KeyboardShortcutsUpdatedSignal()
        {
        }
    }
}
