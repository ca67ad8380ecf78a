/*
 * Pooled event whose Value holds a KeyboardShortcut; get it with GetPooled and return it with
 * Dispose.
 */
using Studio.DataModel.Preferences.DataTypes;

namespace Studio.Presentation.Events
{
    public class StudioKeyboardShortcutEvent : CustomEvent<StudioKeyboardShortcutEvent, KeyboardShortcut>
    {
    }
}
