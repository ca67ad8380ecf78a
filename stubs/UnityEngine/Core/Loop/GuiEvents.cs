// Stand-in for the game engine (UnityEngine): the IMGUI pass of the player loop. Each frame every active script with
// OnGUI gets the frame's device events (key, character, mouse, scroll) as Event.current, then a Layout and a Repaint
// event, as the engine sends them; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class GuiEvents
    {
        internal static void Run(IEnumerable<MonoBehaviour> behaviours)
        {
            var scripts = behaviours.Where(b => b.m_Started && b.isActiveAndEnabled && b.Methods.OnGUI != null).ToArray();
            if (scripts.Length == 0) return;
            try
            {
                foreach (var record in Input.FrameEvents)
                {
                    Dispatch(ToEvent(record), scripts);
                }
                // Layout is sent only once per frame here, after all device events and just before
                // Repaint. Unity sends a Layout event ahead of every event it delivers to OnGUI,
                // so GUILayout code here does not get a Layout pass before each key or mouse
                // event.
                Dispatch(new Event { type = EventType.Layout, mousePosition = GuiMousePosition(Input.mousePosition) }, scripts);
                Dispatch(new Event { type = EventType.Repaint, mousePosition = GuiMousePosition(Input.mousePosition) }, scripts);
            }
            finally
            {
                Event.current = null;
            }
        }

        private static void Dispatch(Event e, MonoBehaviour[] scripts)
        {
            foreach (var script in scripts)
            {
                if (!script.isActiveAndEnabled) continue;
                Event.current = e;
                EngineLoop.CallScript(script, script.Methods.OnGUI);
            }
        }

        /// <summary>GUI coordinates start at the top left; Input's at the bottom left.</summary>
        private static Vector2 GuiMousePosition(Vector3 screen) => new Vector2(screen.x, Screen.height - screen.y);

        private static Event ToEvent(InputEventRecord record)
        {
            var e = new Event
            {
                mousePosition = GuiMousePosition(record.mousePosition),
                modifiers = (record.shift ? EventModifiers.Shift : EventModifiers.None)
                    | (record.control ? EventModifiers.Control : EventModifiers.None)
                    | (record.alt ? EventModifiers.Alt : EventModifiers.None)
                    | (record.command ? EventModifiers.Command : EventModifiers.None),
            };
            switch (record.type)
            {
                case InputEventRecord.Kind.KeyDown:
                    e.type = EventType.KeyDown;
                    e.keyCode = record.keyCode;
                    if (IsFunctionKey(record.keyCode)) e.modifiers |= EventModifiers.FunctionKey;
                    break;
                case InputEventRecord.Kind.KeyUp:
                    e.type = EventType.KeyUp;
                    e.keyCode = record.keyCode;
                    if (IsFunctionKey(record.keyCode)) e.modifiers |= EventModifiers.FunctionKey;
                    break;
                case InputEventRecord.Kind.Character:
                    e.type = EventType.KeyDown;
                    e.keyCode = KeyCode.None;
                    e.character = record.character;
                    break;
                case InputEventRecord.Kind.MouseDown:
                    e.type = EventType.MouseDown;
                    e.button = record.button;
                    // clickCount is always 1 in this stub, so a double click is reported as two
                    // single clicks. Unity gives 2 for a double click.
                    e.clickCount = 1;
                    break;
                case InputEventRecord.Kind.MouseUp:
                    e.type = EventType.MouseUp;
                    e.button = record.button;
                    e.clickCount = 1;
                    break;
                case InputEventRecord.Kind.MouseMove:
                    e.type = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) ? EventType.MouseDrag : EventType.MouseMove;
                    e.delta = new Vector2(record.delta.x, -record.delta.y);
                    break;
                default:
                    e.type = EventType.ScrollWheel;
                    e.delta = new Vector2(record.delta.x, -record.delta.y);
                    break;
            }
            return e;
        }

        private static bool IsFunctionKey(KeyCode key)
            => (key >= KeyCode.UpArrow && key <= KeyCode.PageDown) || (key >= KeyCode.F1 && key <= KeyCode.F15) || key == KeyCode.Delete || key == KeyCode.Help;
    }
}
