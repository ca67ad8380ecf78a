// Stand-in for the NGUI asset's UICamera, written from the program's calls: the event source of NGUI. Each frame
// it reads the mouse and keys from Input (a ray from the mouse through the camera finds the collider under it),
// keeps the current touch, hovered and selected objects, and sends the NGUI messages (OnHover, OnPress, OnSelect,
// OnClick, OnDoubleClick, OnDrag*, OnScroll, OnKey) to the objects by SendMessage. Click(go) raises a click on an
// object directly, as a release over it would.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme
    {
        Mouse,
        Touch,
        Controller,
    }

    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    /// <summary>The state of one mouse button or touch.</summary>
    public class MouseOrTouch
    {
        public KeyCode key = KeyCode.None;
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public Camera pressedCam;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public float pressTime;
        public float clickTime;
        public ClickNotification clickNotification = ClickNotification.Always;
        public bool touchBegan = true;
        public bool pressStarted;
        public bool dragStarted;
        public int ignoreDelta;

        public float deltaTime => RealTime.time - pressTime;

        public bool isOverUI => current != null && NGUITools.FindInParents<UIRoot>(current) != null;
    }

    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);
    public delegate void MoveDelegate(Vector2 delta);
    public delegate void OnScreenResize();

    public static readonly BetterList<UICamera> list = new BetterList<UICamera>();

    /// <summary>While not empty, events reach only objects that (or whose parents) carry one of these tags: an open
    /// dialog adds its tag so the rest of the UI is not clickable.</summary>
    public static readonly List<string> filterEventNotifyByTag = new List<string>();

    public static VoidDelegate onClick;
    public static VoidDelegate onDoubleClick;
    public static BoolDelegate onHover;
    public static BoolDelegate onPress;
    public static BoolDelegate onSelect;
    public static FloatDelegate onScroll;
    public static VectorDelegate onDrag;
    public static VoidDelegate onDragStart;
    public static VoidDelegate onDragEnd;
    public static KeyCodeDelegate onKey;
    public static MoveDelegate onMouseMove;
    public static OnScreenResize onScreenResize;

    /// <summary>Raised at the start of each UICamera update, before events are processed.</summary>
    public static Action OnPreUpdate;

    public static UICamera current;
    public static Camera currentCamera;
    public static ControlScheme currentScheme = ControlScheme.Mouse;
    public static int currentTouchID = -100;
    public static KeyCode currentKey = KeyCode.None;
    public static MouseOrTouch currentTouch;
    public static Vector2 lastEventPosition = Vector2.zero;
    public static Vector3 lastWorldPosition = Vector3.zero;
    public static RaycastHit lastHit;
    public static bool ignoreAllEvents;
    public static bool isDragging;

    private static readonly MouseOrTouch[] s_Mouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
    private static readonly MouseOrTouch s_Controller = new MouseOrTouch();
    private static GameObject s_Hovered;
    private static GameObject s_Selected;
    private static int s_LastPressedFrame = -1;
    private static int s_ScreenWidth;
    private static int s_ScreenHeight;

    public float tooltipDelay = 1f;
    public float mouseDragThreshold = 4f;
    public float mouseClickThreshold = 10f;
    public bool useMouse = true;
    public bool useKeyboard = true;
    public int eventReceiverMask = -1;

    private Camera _camera;

    /// <summary>The frame of the last press or release this camera sent.</summary>
    public int LastPressedFrameCount => s_LastPressedFrame;

    public Camera cachedCamera
    {
        get
        {
            if (_camera == null) _camera = GetComponent<Camera>();
            return _camera;
        }
    }

    /// <summary>The camera of the first UICamera.</summary>
    public static Camera mainCamera => list.size > 0 && list[0] != null ? list[0].cachedCamera : null;

    public static bool isOverUI => s_Hovered != null && NGUITools.FindInParents<UIRoot>(s_Hovered) != null;

    /// <summary>True while a popup dialog or message has put its tag into filterEventNotifyByTag.</summary>
    public static bool IsPopUpDialogDisplaying => filterEventNotifyByTag.Contains("PopUpDialog") || filterEventNotifyByTag.Contains("PopUpMessage");

    /// <summary>The object under the mouse; setting it sends OnHover(false) to the old one and OnHover(true) to the new one.</summary>
    public static GameObject hoveredObject
    {
        get => s_Hovered;
        set
        {
            if (s_Hovered == value) return;
            var old = s_Hovered;
            s_Hovered = value;
            if (old != null)
            {
                onHover?.Invoke(old, false);
                Notify(old, "OnHover", false);
            }
            if (value != null)
            {
                onHover?.Invoke(value, true);
                Notify(value, "OnHover", true);
            }
        }
    }

    /// <summary>The object with the focus; setting it sends OnSelect(false) to the old one and OnSelect(true) to the new one.</summary>
    public static GameObject selectedObject
    {
        get => s_Selected;
        set
        {
            if (s_Selected == value) return;
            var old = s_Selected;
            s_Selected = value;
            if (old != null)
            {
                onSelect?.Invoke(old, false);
                Notify(old, "OnSelect", false);
            }
            if (value != null)
            {
                onSelect?.Invoke(value, true);
                Notify(value, "OnSelect", true);
            }
        }
    }

    public static bool IsHighlighted(GameObject go) => go != null && s_Hovered == go;

    public static bool IsPressed(GameObject go)
    {
        if (go == null) return false;
        foreach (var touch in s_Mouse)
        {
            if (touch.pressed == go) return true;
        }
        return s_Controller.pressed == go;
    }

    public static MouseOrTouch GetMouse(int button) => s_Mouse[button];

    /// <summary>Sends an NGUI message to the object, unless events are ignored or a tag filter leaves it out.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || ignoreAllEvents || !go.activeInHierarchy) return;
        if (!PassesTagFilter(go)) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    private static bool PassesTagFilter(GameObject go)
    {
        if (filterEventNotifyByTag.Count == 0) return true;
        for (var t = go.transform; t != null; t = t.parent)
        {
            if (filterEventNotifyByTag.Contains(t.gameObject.tag)) return true;
        }
        return false;
    }

    /// <summary>Raises a left click on the object, as pressing and releasing the mouse over it does.</summary>
    public static void Click(GameObject go) => Click(go, -1);

    /// <summary>Raises a click with the button of touch id -1 (left), -2 (right) or -3 (middle).</summary>
    public static void Click(GameObject go, int touchId)
    {
        var touch = s_Mouse[Mathf.Clamp(-touchId - 1, 0, 2)];
        currentScheme = ControlScheme.Mouse;
        touch.current = go;
        hoveredObject = go;
        Press(touch, touchId, true);
        Press(touch, touchId, false);
    }

    /// <summary>Press (true) or release (false) of a touch over its current object, with the messages NGUI sends.</summary>
    private static void Press(MouseOrTouch touch, int touchId, bool pressed)
    {
        currentTouch = touch;
        currentTouchID = touchId;
        s_LastPressedFrame = Time.frameCount;
        var previous = current;
        if (current == null && list.size > 0) current = list[0];
        try
        {
            if (pressed)
            {
                touch.pressed = touch.current;
                touch.dragged = touch.current;
                touch.pressStarted = true;
                touch.dragStarted = false;
                touch.totalDelta = Vector2.zero;
                touch.pressTime = RealTime.time;
                touch.clickNotification = ClickNotification.Always;
                onPress?.Invoke(touch.pressed, true);
                Notify(touch.pressed, "OnPress", true);
                if (touchId == -1 || touchId >= 0) selectedObject = touch.pressed;
                return;
            }
            var go = touch.pressed;
            if (go == null) return;
            if (touch.dragStarted)
            {
                onDragEnd?.Invoke(touch.dragged);
                Notify(touch.dragged, "OnDragEnd", null);
                isDragging = false;
            }
            onPress?.Invoke(go, false);
            Notify(go, "OnPress", false);
            if (touch.current == go && touch.clickNotification != ClickNotification.None)
            {
                var time = RealTime.time;
                onClick?.Invoke(go);
                Notify(go, "OnClick", null);
                if (touch.clickTime + 0.35f > time)
                {
                    onDoubleClick?.Invoke(go);
                    Notify(go, "OnDoubleClick", null);
                }
                touch.clickTime = time;
            }
            touch.pressed = null;
            touch.dragged = null;
            touch.dragStarted = false;
            touch.pressStarted = false;
        }
        finally
        {
            currentTouch = null;
            currentTouchID = -100;
            current = previous;
        }
    }

    protected virtual void Awake()
    {
        list.Add(this);
    }

    protected virtual void OnEnable()
    {
        if (currentCamera == null) currentCamera = cachedCamera;
    }

    protected virtual void OnDestroy()
    {
        list.Remove(this);
    }

    /// <summary>Reads the devices: only the first UICamera processes events.</summary>
    protected virtual void Update()
    {
        if (list.size == 0 || list[0] != this) return;
        current = this;
        currentCamera = cachedCamera;
        try
        {
            OnPreUpdate?.Invoke();
            if (Screen.width != s_ScreenWidth || Screen.height != s_ScreenHeight)
            {
                var first = s_ScreenWidth == 0;
                s_ScreenWidth = Screen.width;
                s_ScreenHeight = Screen.height;
                if (!first) onScreenResize?.Invoke();
            }
            if (ignoreAllEvents) return;
            if (useMouse) ProcessMouse();
            if (useKeyboard) ProcessKeys();
        }
        finally
        {
            current = null;
        }
    }

    private void ProcessMouse()
    {
        var pos = (Vector2)Input.mousePosition;
        var delta = pos - lastEventPosition;
        lastEventPosition = pos;
        var hit = Raycast(pos);
        for (var i = 0; i < 3; i++)
        {
            s_Mouse[i].lastPos = s_Mouse[i].pos;
            s_Mouse[i].pos = pos;
            s_Mouse[i].delta = delta;
            s_Mouse[i].current = hit;
        }
        if (delta.sqrMagnitude > 0.001f)
        {
            currentTouch = s_Mouse[0];
            currentTouchID = -1;
            onMouseMove?.Invoke(delta);
            currentTouch = null;
            currentTouchID = -100;
        }
        var anyHeld = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
        if (!anyHeld)
        {
            // As NGUI, the hover messages are sent with the mouse as the current touch.
            currentTouch = s_Mouse[0];
            hoveredObject = hit;
            currentTouch = null;
        }
        for (var button = 0; button < 3; button++)
        {
            var touch = s_Mouse[button];
            var id = -1 - button;
            if (Input.GetMouseButtonDown(button))
            {
                currentScheme = ControlScheme.Mouse;
                Press(touch, id, true);
            }
            else if (Input.GetMouseButton(button) && touch.pressed != null && delta.sqrMagnitude > 0f)
            {
                touch.totalDelta += delta;
                currentTouch = touch;
                currentTouchID = id;
                if (!touch.dragStarted && touch.totalDelta.magnitude > mouseDragThreshold)
                {
                    touch.dragStarted = true;
                    isDragging = true;
                    onDragStart?.Invoke(touch.dragged);
                    Notify(touch.dragged, "OnDragStart", null);
                }
                if (touch.dragStarted)
                {
                    onDrag?.Invoke(touch.dragged, delta);
                    Notify(touch.dragged, "OnDrag", delta);
                    if (touch.totalDelta.magnitude > mouseClickThreshold) touch.clickNotification = ClickNotification.None;
                }
                currentTouch = null;
                currentTouchID = -100;
            }
            if (Input.GetMouseButtonUp(button)) Press(touch, id, false);
        }
        var scroll = Input.mouseScrollDelta.y;
        if (scroll != 0f && hit != null)
        {
            onScroll?.Invoke(hit, scroll);
            Notify(hit, "OnScroll", scroll);
        }
    }

    private GameObject Raycast(Vector2 screenPos)
    {
        var cam = cachedCamera;
        if (cam == null) return null;
        if (!Physics.Raycast(cam.ScreenPointToRay(screenPos), out var hit, float.PositiveInfinity, eventReceiverMask)) return null;
        lastHit = hit;
        lastWorldPosition = hit.point;
        return hit.collider != null ? hit.collider.gameObject : null;
    }

    private static readonly KeyCode[] s_Keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    private static void ProcessKeys()
    {
        if (!Input.anyKeyDown) return;
        foreach (var key in s_Keys)
        {
            if (key == KeyCode.None || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6) || !Input.GetKeyDown(key)) continue;
            currentKey = key;
            var target = s_Selected;
            onKey?.Invoke(target, key);
            Notify(target, "OnKey", key);
        }
    }
}
