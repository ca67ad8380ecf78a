// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the event
// types and their dispatch (trickle down from the root to the target, then bubble back up), with callbacks,
// StopPropagation and PreventDefault. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1
    }

    public enum PropagationPhase
    {
        None = 0,
        TrickleDown = 1,
        AtTarget = 2,
        DefaultAction = 3,
        BubbleUp = 4,
        DefaultActionAtTarget = 5
    }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
    }

    public abstract class EventBase : IDisposable
    {
        private static long s_NextTypeId;
        private IEventHandler _target;

        protected static long RegisterEventType() => ++s_NextTypeId;

        public abstract long eventTypeId { get; }
        public long timestamp { get; private set; } = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        public bool bubbles { get; protected set; } = true;
        public bool tricklesDown { get; protected set; } = true;

        public IEventHandler target
        {
            get => _target;
            set => _target = value;
        }

        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        public bool dispatch { get; internal set; }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;

        protected virtual void Init()
        {
            _target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
            timestamp = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        protected void LocalInit() => Init();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>Events are not pooled by the stand-in: GetPooled returns a fresh event, Dispose does nothing.</summary>
    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long s_TypeId = RegisterEventType();

        public static long TypeId() => s_TypeId;

        public override long eventTypeId => s_TypeId;

        public static T GetPooled()
        {
            var evt = new T();
            evt.Init();
            return evt;
        }

        protected static T GetPooled(EventBase e)
        {
            var evt = GetPooled();
            if (e != null) evt.target = e.target;
            return evt;
        }
    }

    /// <summary>Events that go only to their target (no trickle down, no bubble up).</summary>
    public abstract class TargetOnlyEvent<T> : EventBase<T> where T : EventBase<T>, new()
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
            tricklesDown = false;
        }
    }

    // ---- panel and layout ----

    public abstract class PanelChangedEventBase<T> : TargetOnlyEvent<T> where T : PanelChangedEventBase<T>, new()
    {

        /// <summary>
        /// Both panel arguments are ignored and the event carries no origin or destination panel,
        /// unlike the engine, whose attach and detach events report the panels they were built
        /// with.
        /// </summary>
        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            return GetPooled();
        }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent>
    {
    }

    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent>
    {
    }

    public class GeometryChangedEvent : TargetOnlyEvent<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var evt = GetPooled();
            evt.oldRect = oldRect;
            evt.newRect = newRect;
            return evt;
        }
    }

    // ---- change ----

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var evt = GetPooled();
            evt.previousValue = previousValue;
            evt.newValue = newValue;
            return evt;
        }
    }

    // ---- focus ----

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; private set; }
        public FocusChangeDirection direction { get; private set; }

        public static T GetPooled(IEventHandler target, Focusable relatedTarget, FocusChangeDirection direction)
        {
            var evt = GetPooled();
            evt.target = target;
            evt.relatedTarget = relatedTarget;
            evt.direction = direction;
            return evt;
        }
    }

    public class FocusChangeDirection
    {
        public static FocusChangeDirection unspecified { get; } = new FocusChangeDirection();
        public static FocusChangeDirection none { get; } = new FocusChangeDirection();
    }

    public class FocusInEvent : FocusEventBase<FocusInEvent>
    {
    }

    public class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
    }

    public class FocusEvent : FocusEventBase<FocusEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class BlurEvent : FocusEventBase<BlurEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    // ---- keyboard ----

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => ctrlKey || commandKey;

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            var evt = GetPooled();
            evt.character = c;
            evt.keyCode = keyCode;
            evt.modifiers = modifiers;
            return evt;
        }
    }

    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent>
    {
    }

    // ---- pointer and mouse ----

    public interface IPointerEvent
    {
        int pointerId { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        int button { get; }
    }

    public interface IMouseEvent
    {
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        int button { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public Vector3 position { get; protected set; }
        public Vector3 localPosition { get; internal set; }
        public int clickCount { get; protected set; }
        public EventModifiers modifiers { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;

        /// <summary>Builds the event for a pointer at <paramref name="position"/> (panel coordinates).</summary>
        public static T GetPooled(Vector3 position, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            var evt = GetPooled();
            evt.position = position;
            // The local position is simply set to the panel position and is never converted for
            // each element during dispatch. In the engine, the local position is recalculated into
            // the current target's space as the event propagates.
            evt.localPosition = position;
            evt.button = button;
            evt.clickCount = clickCount;
            evt.modifiers = modifiers;
            return evt;
        }

        /// <summary>
        /// Only the position, button and pointer id are copied from the source event. The engine
        /// also carries over fields such as the modifiers, click count and pressed buttons, which
        /// keep their defaults here.
        /// </summary>
        public static T GetPooled(IPointerEvent pointerEvent)
        {
            var evt = GetPooled(pointerEvent.position, pointerEvent.button);
            evt.pointerId = pointerEvent.pointerId;
            return evt;
        }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
    }

    public class PointerUpEvent : PointerEventBase<PointerUpEvent>
    {
    }

    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
    {
    }

    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    /// <summary>Sent by the panel after a pointer went down and up on the same element.</summary>
    public class ClickEvent : PointerEventBase<ClickEvent>
    {
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition { get; internal set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;

        public static T GetPooled(Vector2 mousePosition, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            var evt = GetPooled();
            evt.mousePosition = mousePosition;
            // The local mouse position is set to the panel mouse position and is never converted
            // per element, unlike the engine, which converts it into the current target's space
            // during dispatch.
            evt.localMousePosition = mousePosition;
            evt.button = button;
            evt.clickCount = clickCount;
            evt.modifiers = modifiers;
            return evt;
        }
    }

    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; private set; }

        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition)
        {
            var evt = GetPooled(mousePosition);
            evt.delta = delta;
            return evt;
        }
    }

    // ---- navigation ----

    /// <summary>Holds the callbacks one element registered, per event type and phase.</summary>
    internal sealed class EventCallbackRegistry
    {
        private sealed class Entry
        {
            public Type EventType;
            public Delegate Callback;
            public object UserArgs;
            public bool HasUserArgs;
            public TrickleDown Phase;
            public Action<EventBase> Invoke;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void Register<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown) where TEventType : EventBase
        {
            if (callback == null) return;
            if (Find(typeof(TEventType), callback, useTrickleDown) >= 0) return;
            _entries.Add(new Entry
            {
                EventType = typeof(TEventType),
                Callback = callback,
                Phase = useTrickleDown,
                Invoke = e => callback((TEventType)e)
            });
        }

        public void Register<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown) where TEventType : EventBase
        {
            if (callback == null) return;
            var index = Find(typeof(TEventType), callback, useTrickleDown);
            if (index >= 0)
            {
                // Registering again only replaces the user argument, as the engine does.
                var existing = _entries[index];
                existing.UserArgs = userArgs;
                existing.Invoke = e => callback((TEventType)e, userArgs);
                return;
            }
            _entries.Add(new Entry
            {
                EventType = typeof(TEventType),
                Callback = callback,
                UserArgs = userArgs,
                HasUserArgs = true,
                Phase = useTrickleDown,
                Invoke = e => callback((TEventType)e, userArgs)
            });
        }

        public bool Unregister(Type eventType, Delegate callback, TrickleDown useTrickleDown)
        {
            var index = Find(eventType, callback, useTrickleDown);
            if (index < 0) return false;
            _entries.RemoveAt(index);
            return true;
        }

        private int Find(Type eventType, Delegate callback, TrickleDown phase)
        {
            for (var i = 0; i < _entries.Count; i++)
            {
                var e = _entries[i];
                if (e.EventType == eventType && e.Phase == phase && Equals(e.Callback, callback)) return i;
            }
            return -1;
        }

        public bool Has(TrickleDown phase)
        {
            foreach (var e in _entries)
            {
                if (e.Phase == phase) return true;
            }
            return false;
        }

        public void Invoke(EventBase evt, TrickleDown phase)
        {
            var type = evt.GetType();
            foreach (var entry in _entries.ToArray())
            {
                if (entry.Phase != phase || !entry.EventType.IsAssignableFrom(type)) continue;
                if (!_entries.Contains(entry)) continue;
                entry.Invoke(evt);
                if (evt.isImmediatePropagationStopped) break;
            }
        }
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        private EventCallbackRegistry _callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            (_callbacks ??= new EventCallbackRegistry()).Register(callback, useTrickleDown);
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            (_callbacks ??= new EventCallbackRegistry()).Register(callback, userArgs, useTrickleDown);
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks?.Unregister(typeof(TEventType), callback, useTrickleDown);
        }

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks?.Unregister(typeof(TEventType), callback, useTrickleDown);
        }

        public abstract void SendEvent(EventBase e);

        public void HandleEvent(EventBase evt)
        {
            if (evt == null) return;
            // Only the trickle-down, at-target and bubble-up phases run callbacks here. Default
            // actions happen only through RunDefaultActionAtTarget and RunDefaultAction, whereas
            // the engine's HandleEvent also runs the default actions in the default-action phases.
            switch (evt.propagationPhase)
            {
                case PropagationPhase.TrickleDown:
                    _callbacks?.Invoke(evt, TrickleDown.TrickleDown);
                    break;
                case PropagationPhase.AtTarget:
                    _callbacks?.Invoke(evt, TrickleDown.TrickleDown);
                    if (!evt.isImmediatePropagationStopped) _callbacks?.Invoke(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.BubbleUp:
                    _callbacks?.Invoke(evt, TrickleDown.NoTrickleDown);
                    break;
            }
        }

        protected virtual void ExecuteDefaultActionAtTarget(EventBase evt)
        {
        }

        protected virtual void ExecuteDefaultAction(EventBase evt)
        {
        }

        internal void RunDefaultActionAtTarget(EventBase evt) => ExecuteDefaultActionAtTarget(evt);
        internal void RunDefaultAction(EventBase evt) => ExecuteDefaultAction(evt);
    }
}
