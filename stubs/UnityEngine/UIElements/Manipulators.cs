// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: manipulators
// (a target element whose callbacks they register) and Clickable, which raises `clicked` when a pointer goes down
// and up again on its target.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement _target;

        protected abstract void RegisterCallbacksOnTarget();

        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null) UnregisterCallbacksFromTarget();
                _target = value;
                if (_target != null) RegisterCallbacksOnTarget();
            }
        }
    }

    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2
    }

    public struct ManipulatorActivationFilter : IEquatable<ManipulatorActivationFilter>
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        public bool Matches(IMouseEvent e) => e != null && e.button == (int)button;
        public bool Matches(IPointerEvent e) => e != null && e.button == (int)button;

        public bool Equals(ManipulatorActivationFilter other) => button == other.button && modifiers == other.modifiers && clickCount == other.clickCount;
        public override bool Equals(object obj) => obj is ManipulatorActivationFilter other && Equals(other);
        public override int GetHashCode() => (int)button ^ (int)modifiers ^ clickCount;
    }

    public abstract class MouseManipulator : Manipulator
    {
        private ManipulatorActivationFilter _current;

        public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation(IMouseEvent e)
        {
            if (activators.Count == 0) return true;
            foreach (var a in activators)
            {
                if (a.Matches(e))
                {
                    _current = a;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e) => e != null && e.button == (int)_current.button;
    }

    public abstract class PointerManipulator : MouseManipulator
    {
        protected bool CanStartManipulation(IPointerEvent e)
        {
            if (activators.Count == 0) return true;
            foreach (var a in activators)
            {
                if (a.Matches(e)) return true;
            }
            return false;
        }
    }

    /// <summary>Raises clicked (and clickedWithEventInfo) when the pointer is pressed and released on the target.</summary>
    public class Clickable : PointerManipulator
    {
        private bool _active;

        public Clickable(Action handler)
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            if (handler != null) clicked += handler;
        }

        public Clickable(Action<EventBase> handler) : this((Action)null)
        {
            if (handler != null) clickedWithEventInfo += handler;
        }

        public Clickable(Action handler, long delay, long interval) : this(handler)
        {
        }

        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;

        public Vector2 lastMousePosition { get; private set; }
        public bool active => _active;

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<PointerCancelEvent>(OnPointerCancel);
            target.RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<PointerCancelEvent>(OnPointerCancel);
            target.UnregisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
            _active = false;
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (!CanStartManipulation(evt)) return;
            _active = true;
            lastMousePosition = evt.localPosition;
            evt.StopPropagation();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!_active) return;
            _active = false;
            lastMousePosition = evt.localPosition;
            evt.StopPropagation();
            if (target.enabledInHierarchy) Invoke(evt);
        }

        private void OnPointerCancel(PointerCancelEvent evt)
        {
            _active = false;
        }

        private void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            if (target.enabledInHierarchy) Invoke(evt);
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) manipulator.target = null;
        }

        public static void StretchToParentSize(this VisualElement elem)
        {
            elem.style.position = Position.Absolute;
            elem.style.left = 0f;
            elem.style.top = 0f;
            elem.style.right = 0f;
            elem.style.bottom = 0f;
            var parent = elem.hierarchy.parent;
            if (parent != null) elem.layout = new Rect(0f, 0f, parent.layout.width, parent.layout.height);
        }
    }

    public static class PointerCaptureHelper
    {
        private static readonly Dictionary<int, IEventHandler> s_Captures = new Dictionary<int, IEventHandler>();

        public static void CapturePointer(this IEventHandler handler, int pointerId) => s_Captures[pointerId] = handler;

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (s_Captures.TryGetValue(pointerId, out var h) && h == handler) s_Captures.Remove(pointerId);
        }

        public static bool HasPointerCapture(this IEventHandler handler, int pointerId) => s_Captures.TryGetValue(pointerId, out var h) && h == handler;
    }

    public static class MouseCaptureController
    {
        private static IEventHandler s_Capture;

        public static void CaptureMouse(this IEventHandler handler) => s_Capture = handler;

        public static void ReleaseMouse(this IEventHandler handler)
        {
            if (s_Capture == handler) s_Capture = null;
        }

        public static bool HasMouseCapture(this IEventHandler handler) => s_Capture == handler;
    }
}
