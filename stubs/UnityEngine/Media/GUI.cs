// Stand-in for the game engine (UnityEngine): the immediate-mode GUI (GUI, GUIStyle, Event). GUI
// state is kept; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2,
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        DragExited = 15,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21,
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64,
    }

    public sealed class Event
    {
        private EventType _type;

        public Event()
        {
        }

        public Event(Event other)
        {
            if (other == null)
            {
                return;
            }
            _type = other._type;
            rawType = other.rawType;
            modifiers = other.modifiers;
            keyCode = other.keyCode;
            character = other.character;
            mousePosition = other.mousePosition;
            delta = other.delta;
            button = other.button;
            clickCount = other.clickCount;
            commandName = other.commandName;
        }

        // The event being processed (set by whoever feeds input events; null outside of them).
        public static Event current { get; set; }

        public EventType type
        {
            get { return _type; }
            set
            {
                _type = value;
                if (value != EventType.Used && value != EventType.Ignore)
                {
                    rawType = value;
                }
            }
        }

        public EventType rawType { get; private set; }

        public EventModifiers modifiers { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public Vector2 mousePosition { get; set; }

        public Vector2 delta { get; set; }

        public int button { get; set; }

        public int clickCount { get; set; }

        public string commandName { get; set; }

        public float pressure { get; set; }

        public bool shift
        {
            get { return (modifiers & EventModifiers.Shift) != 0; }
            set { modifiers = value ? modifiers | EventModifiers.Shift : modifiers & ~EventModifiers.Shift; }
        }

        public bool control
        {
            get { return (modifiers & EventModifiers.Control) != 0; }
            set { modifiers = value ? modifiers | EventModifiers.Control : modifiers & ~EventModifiers.Control; }
        }

        public bool alt
        {
            get { return (modifiers & EventModifiers.Alt) != 0; }
            set { modifiers = value ? modifiers | EventModifiers.Alt : modifiers & ~EventModifiers.Alt; }
        }

        public bool command
        {
            get { return (modifiers & EventModifiers.Command) != 0; }
            set { modifiers = value ? modifiers | EventModifiers.Command : modifiers & ~EventModifiers.Command; }
        }

        public bool capsLock => (modifiers & EventModifiers.CapsLock) != 0;

        public bool numeric => (modifiers & EventModifiers.Numeric) != 0;

        public bool functionKey => (modifiers & EventModifiers.FunctionKey) != 0;

        public bool isKey => _type == EventType.KeyDown || _type == EventType.KeyUp;

        public bool isMouse => _type == EventType.MouseDown || _type == EventType.MouseUp || _type == EventType.MouseMove || _type == EventType.MouseDrag;

        public bool isScrollWheel => _type == EventType.ScrollWheel;

        public void Use()
        {
            _type = EventType.Used;
        }

        public static Event KeyboardEvent(string key)
        {
            var e = new Event { type = EventType.KeyDown };
            if (!string.IsNullOrEmpty(key))
            {
                var name = key;
                while (name.Length > 1 && "^%#&".IndexOf(name[0]) >= 0)
                {
                    switch (name[0])
                    {
                        case '^':
                            e.modifiers |= EventModifiers.Control;
                            break;
                        case '%':
                            e.modifiers |= EventModifiers.Command;
                            break;
                        case '#':
                            e.modifiers |= EventModifiers.Shift;
                            break;
                        case '&':
                            e.modifiers |= EventModifiers.Alt;
                            break;
                    }
                    name = name.Substring(1);
                }
                if (name.Length == 1 && char.IsLetter(name[0]) && Enum.TryParse(name.ToUpperInvariant(), out KeyCode letter))
                {
                    e.keyCode = letter;
                    e.character = name[0];
                }
                else if (Enum.TryParse(name, true, out KeyCode code))
                {
                    e.keyCode = code;
                }
            }
            return e;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent(string.Empty);

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public string text { get; set; } = string.Empty;

        public Texture image { get; set; }

        public string tooltip { get; set; } = string.Empty;
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>
        /// Only name, font, fontSize, fontStyle, alignment, wordWrap, richText and the normal state
        /// are copied. stretchWidth, stretchHeight, fixedWidth, fixedHeight and the hover, active
        /// and focused states are left at their defaults, unlike Unity, which copies the whole
        /// style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public static GUIStyle none => new GUIStyle();

        public string name { get; set; } = string.Empty;

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; } = true;

        public bool stretchWidth { get; set; } = true;

        public bool stretchHeight { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyleState hover { get; set; } = new GUIStyleState();

        public GUIStyleState active { get; set; } = new GUIStyleState();

        public GUIStyleState focused { get; set; } = new GUIStyleState();

        // Size of the content laid out in one line with the estimated glyph widths of Font.
        public Vector2 CalcSize(GUIContent content)
        {
            var size = fontSize > 0 ? fontSize : 13;
            var f = font ?? Font.CreateDynamicFontFromOSFont("Arial", size);
            var text = content != null ? content.text ?? string.Empty : string.Empty;
            f.RequestCharactersInTexture(text, size, fontStyle);
            var width = 0;
            foreach (var c in text)
            {
                if (f.GetCharacterInfo(c, out var info, size, fontStyle))
                {
                    width += info.advance;
                }
            }
            return new Vector2(width, (float)Math.Ceiling(size * 1.15f));
        }

        /// <summary>
        /// A string becomes a new blank style that carries only that name, unlike Unity, which
        /// looks the name up in the current GUI.skin.
        /// </summary>
        public static implicit operator GUIStyle(string str)
        {
            return new GUIStyle { name = str };
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }

        public GUIStyle label { get; set; } = new GUIStyle();

        public GUIStyle button { get; set; } = new GUIStyle();

        public GUIStyle box { get; set; } = new GUIStyle();

        public GUIStyle textField { get; set; } = new GUIStyle();
    }

    public class GUI
    {
        private static GUISkin s_skin;

        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static bool enabled { get; set; } = true;

        public static bool changed { get; set; }

        public static int depth { get; set; }

        public static string tooltip { get; set; } = string.Empty;

        public static GUISkin skin
        {
            // On first use this creates a fresh skin whose label, button, box and textField are
            // blank default GUIStyle objects, unlike Unity, which falls back to its built-in skin
            // with populated styles.
            get { return s_skin ?? (s_skin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { s_skin = value; }
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
        {
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Label(Rect position, GUIContent content)
        {
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Label(Rect position, Texture image)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        /// <summary>
        /// This never reports a click and always returns false, whereas Unity returns true on the
        /// frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        /// <summary>
        /// The text comes back unchanged because no keyboard input is applied, unlike Unity, which
        /// returns the edited string.
        /// </summary>
        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static void FocusControl(string name)
        {
        }

        public static void SetNextControlName(string name)
        {
        }

        /// <summary>
        /// Always empty, since FocusControl and SetNextControlName keep nothing, unlike Unity,
        /// which returns the name of the focused named control.
        /// </summary>
        public static string GetNameOfFocusedControl()
        {
            return string.Empty;
        }
    }
}
