// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the per-frame
// pass that hands the keyboard to the panels, as the engine's UI event system does. Each frame, before scripts update,
// every key that went down is sent as a KeyDownEvent to the focused element
// of each panel, then each typed character as a KeyDownEvent with that character. Keys come from Input (fed by the
// start, a stand-in for the device).
using System;
using System.Linq;

namespace UnityEngine.UIElements
{
    internal static class PanelInput
    {
        private static readonly KeyCode[] s_Keys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Distinct().Where(k => k != KeyCode.None && (int)k < (int)KeyCode.Mouse0).ToArray();
        private static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.BeforeUpdate += Dispatch;
        }

        private static EventModifiers Modifiers()
        {
            var m = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) m |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) m |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) m |= EventModifiers.Alt;
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) m |= EventModifiers.Command;
            return m;
        }

        private static void Dispatch()
        {
            if (Panel.Panels.Count == 0 || (!Input.anyKeyDown && !Input.anyKey && string.IsNullOrEmpty(Input.inputString))) return;
            var modifiers = Modifiers();
            foreach (var panel in Panel.Panels.ToArray())
            {
                if (!(panel.focusController.focusedElement is VisualElement focused)) continue;
                foreach (var key in s_Keys)
                {
                    if (Input.GetKeyDown(key))
                    {
                        using var down = KeyDownEvent.GetPooled('\0', key, modifiers);
                        down.target = focused;
                        focused.SendEvent(down);
                    }
                }
                foreach (var c in Input.inputString ?? string.Empty)
                {
                    using var typed = KeyDownEvent.GetPooled(c, KeyCode.None, modifiers);
                    typed.target = focused;
                    focused.SendEvent(typed);
                }
            }
        }
    }
}
