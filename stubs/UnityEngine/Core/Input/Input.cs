// Stand-in for the game engine (UnityEngine): Input. The start (a stand-in for the devices) feeds key, mouse and text
// events through the Feed* methods from any thread; they apply at the start of the next frame, so GetKeyDown/GetKeyUp
// hold for exactly the frame in which the change shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum TouchType
    {
        Direct,
        Indirect,
        Stylus
    }

    public enum IMECompositionMode
    {
        Auto,
        On,
        Off
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    /// <summary>One device event of the frame, in the order it was fed (for the IMGUI events OnGUI sees).</summary>
    internal struct InputEventRecord
    {
        public enum Kind
        {
            KeyDown,
            KeyUp,
            Character,
            MouseDown,
            MouseUp,
            MouseMove,
            Scroll
        }

        public Kind type;
        public KeyCode keyCode;
        public char character;
        public int button;
        public Vector2 mousePosition;
        public Vector2 delta;
        public bool shift;
        public bool control;
        public bool alt;
        public bool command;
    }

    public static class Input
    {
        private static readonly List<InputEventRecord> s_FrameEvents = new List<InputEventRecord>();
        private static readonly ConcurrentQueue<Action> s_Feed = new ConcurrentQueue<Action>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_FedAxes = new Dictionary<string, float>();
        private static readonly StringBuilder s_PendingText = new StringBuilder();
        private static Vector3 s_MousePosition;
        private static Vector3 s_LastMousePosition;
        private static Vector2 s_MouseDelta;
        private static Vector2 s_Scroll;
        private static Vector2 s_PendingScroll;
        private static string s_InputString = string.Empty;
        private static bool s_AxesReset;

        // ---- feeding (device stand-in) ----

        public static void FeedKeyDown(KeyCode key) => s_Feed.Enqueue(() => Press(key));
        public static void FeedKeyUp(KeyCode key) => s_Feed.Enqueue(() => Release(key));

        public static void FeedMouseButtonDown(int button) => FeedKeyDown(KeyCode.Mouse0 + button);
        public static void FeedMouseButtonUp(int button) => FeedKeyUp(KeyCode.Mouse0 + button);
        public static void FeedMousePosition(Vector3 position) => s_Feed.Enqueue(() =>
        {
            var delta = (Vector2)(position - s_MousePosition);
            s_MousePosition = position;
            Record(InputEventRecord.Kind.MouseMove, KeyCode.None, '\0', delta);
        });

        public static void FeedMouseScroll(Vector2 delta) => s_Feed.Enqueue(() =>
        {
            s_PendingScroll += delta;
            Record(InputEventRecord.Kind.Scroll, KeyCode.None, '\0', delta);
        });

        public static void FeedText(string text) => s_Feed.Enqueue(() =>
        {
            s_PendingText.Append(text);
            foreach (var c in text ?? string.Empty) Record(InputEventRecord.Kind.Character, KeyCode.None, c, Vector2.zero);
        });

        /// <summary>The device events applied at the start of this frame, in order.</summary>
        internal static IReadOnlyList<InputEventRecord> FrameEvents => s_FrameEvents;

        private static void Record(InputEventRecord.Kind kind, KeyCode key, char character, Vector2 delta)
        {
            var button = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6 ? key - KeyCode.Mouse0 : 0;
            s_FrameEvents.Add(new InputEventRecord
            {
                type = kind,
                keyCode = key,
                character = character,
                button = button,
                mousePosition = s_MousePosition,
                delta = delta,
                shift = s_Held.Contains(KeyCode.LeftShift) || s_Held.Contains(KeyCode.RightShift),
                control = s_Held.Contains(KeyCode.LeftControl) || s_Held.Contains(KeyCode.RightControl),
                alt = s_Held.Contains(KeyCode.LeftAlt) || s_Held.Contains(KeyCode.RightAlt),
                command = s_Held.Contains(KeyCode.LeftCommand) || s_Held.Contains(KeyCode.RightCommand),
            });
        }
        public static void FeedAxis(string axisName, float value) => s_Feed.Enqueue(() => s_FedAxes[axisName] = value);

        private static bool IsMouse(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;

        private static void Press(KeyCode key)
        {
            if (s_Held.Add(key)) s_Down.Add(key);
            // The frame's typed text holds Return and Backspace as the engine's does.
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter) s_PendingText.Append('\n');
            else if (key == KeyCode.Backspace) s_PendingText.Append('\b');
            Record(IsMouse(key) ? InputEventRecord.Kind.MouseDown : InputEventRecord.Kind.KeyDown, key, '\0', Vector2.zero);
        }

        private static void Release(KeyCode key)
        {
            if (s_Held.Remove(key)) s_Up.Add(key);
            Record(IsMouse(key) ? InputEventRecord.Kind.MouseUp : InputEventRecord.Kind.KeyUp, key, '\0', Vector2.zero);
        }

        internal static void BeginFrame()
        {
            s_LastMousePosition = s_MousePosition;
            s_PendingText.Clear();
            s_FrameEvents.Clear();
            while (s_Feed.TryDequeue(out var change)) change();
            s_MouseDelta = s_MousePosition - s_LastMousePosition;
            s_Scroll = s_PendingScroll;
            s_PendingScroll = Vector2.zero;
            s_InputString = s_PendingText.ToString();
            s_AxesReset = false;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
        }

        internal static void ResetState()
        {
            while (s_Feed.TryDequeue(out _))
            {
            }
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_FrameEvents.Clear();
            s_FedAxes.Clear();
            s_MousePosition = Vector3.zero;
            s_LastMousePosition = Vector3.zero;
            s_MouseDelta = Vector2.zero;
            s_Scroll = Vector2.zero;
            s_PendingScroll = Vector2.zero;
            s_InputString = string.Empty;
        }

        // ---- keys ----

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        private static KeyCode KeyFromName(string name)
        {
            switch (name?.ToLowerInvariant())
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "space": return KeyCode.Space;
                case "enter":
                case "return": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
            }
            if (name != null && name.Length == 1)
            {
                var c = char.ToLowerInvariant(name[0]);
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            }
            if (name != null && name.StartsWith("[") && name.EndsWith("]") && name.Length == 3 && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            if (Enum.TryParse<KeyCode>(name, true, out var parsed)) return parsed;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static string inputString => s_InputString;

        // ---- mouse ----

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => s_Scroll;
        public static bool mousePresent => true;
        public static bool simulateMouseWithTouches { get; set; } = true;

        // ---- axes and buttons ----

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        /// <summary>
        /// GetAxis returns this raw value unchanged, without the engine's sensitivity and gravity
        /// smoothing. Keyboard axes therefore jump straight between -1, 0 and 1 instead of easing
        /// toward them.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            if (s_AxesReset) return 0f;
            if (s_FedAxes.TryGetValue(axisName, out var fed)) return fed;
            // Axis names are fixed in this switch, and button names are fixed in ButtonKeys below.
            // The engine reads both from its Input Manager settings, so any other name throws here
            // even if a project defines it.
            switch (axisName)
            {
                case "Horizontal":
                    return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X":
                    return s_MouseDelta.x * 0.1f;
                case "Mouse Y":
                    return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel":
                    return s_Scroll.y * 0.1f;
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static KeyCode[] ButtonKeys(string buttonName)
        {
            switch (buttonName)
            {
                case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
                case "Fire2": return new[] { KeyCode.Mouse1, KeyCode.LeftAlt };
                case "Fire3": return new[] { KeyCode.Mouse2, KeyCode.LeftShift };
                case "Jump": return new[] { KeyCode.Space };
                case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
                case "Cancel": return new[] { KeyCode.Escape };
                default: throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            }
        }

        public static bool GetButton(string buttonName) => ButtonKeys(buttonName).Any(GetKey);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Any(GetKeyDown);
        public static bool GetButtonUp(string buttonName) => ButtonKeys(buttonName).Any(GetKeyUp);

        /// <summary>
        /// The engine zeroes input only for one frame, after which keys still held read as held
        /// again. Here, held keys are cleared for good: GetKey stays false until a new FeedKeyDown
        /// arrives. A later FeedKeyUp finds nothing to release, so no GetKeyUp fires either. Only
        /// s_AxesReset is lifted at the next BeginFrame.
        /// </summary>
        public static void ResetInputAxes()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_AxesReset = true;
        }

        // ---- touch, IME, sensors ----

        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }
        public static bool stylusTouchSupported => false;
        public static bool touchPressureSupported => false;

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static IMECompositionMode imeCompositionMode { get; set; }
        public static string compositionString => string.Empty;
        public static bool imeIsSelected => false;
        public static Vector2 compositionCursorPos { get; set; }
        public static bool backButtonLeavesApp { get; set; }
        public static Vector3 acceleration => Vector3.zero;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        public static string[] GetJoystickNames() => new string[0];
    }
}
