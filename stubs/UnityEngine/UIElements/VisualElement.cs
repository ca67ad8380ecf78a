// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the element
// tree (hierarchy, names, classes, inline and resolved style, enabled/visible state, focus, layout rectangles kept as
// plain values) and event dispatch along the tree. Nothing is drawn and no layout is computed beyond fixed sizes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public abstract class Focusable : CallbackEventHandler
    {
        public abstract FocusController focusController { get; }
        public bool focusable { get; set; }
        public virtual bool canGrabFocus => focusable;

        public virtual void Focus()
        {
            if (canGrabFocus) focusController?.SwitchFocus(this);
        }
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    public partial class VisualElement : Focusable, ITransform
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits>
        {
        }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _name = new UxmlStringAttributeDescription { name = "name" };
            private readonly UxmlStringAttributeDescription _class = new UxmlStringAttributeDescription { name = "class" };
            private readonly UxmlStringAttributeDescription _tooltip = new UxmlStringAttributeDescription { name = "tooltip" };
            private readonly UxmlBoolAttributeDescription _focusable = new UxmlBoolAttributeDescription { name = "focusable" };
            private readonly UxmlEnumAttributeDescription<PickingMode> _pickingMode = new UxmlEnumAttributeDescription<PickingMode> { name = "picking-mode" };

            /// <summary>
            /// Unity's VisualElement traits also read attributes such as tabindex and
            /// view-data-key, which this stub skips.
            /// </summary>
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ve.name = _name.GetValueFromBag(bag, cc);
                var classes = _class.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(classes))
                {
                    foreach (var c in classes.Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
                }
                var tooltip = _tooltip.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(tooltip)) ve.tooltip = tooltip;
                if (bag.TryGetAttributeValue("focusable", out _)) ve.focusable = _focusable.GetValueFromBag(bag, cc);
                if (bag.TryGetAttributeValue("picking-mode", out _)) ve.pickingMode = _pickingMode.GetValueFromBag(bag, cc);
                // An inline style's fixed pixel width, height and left offset (the element's size and place, as the layout gives them).
                if (bag.TryGetAttributeValue("style", out var inline))
                {
                    // Only pixel width, height and left are taken from an inline style here. Other
                    // properties, other units and even top are dropped. In Unity the whole inline
                    // style is applied to the element.
                    foreach (var rule in inline.Split(';').Select(r => r.Split(':')).Where(r => r.Length == 2 && r[1].Trim().EndsWith("px")))
                    {
                        var pixels = float.Parse(rule[1].Trim().TrimEnd('p', 'x'), System.Globalization.CultureInfo.InvariantCulture);
                        if (rule[0].Trim() == "width") ve.style.width = pixels;
                        else if (rule[0].Trim() == "height") ve.style.height = pixels;
                        else if (rule[0].Trim() == "left") ve.style.left = pixels;
                    }
                }
            }
        }

        /// <summary>The element's own children list, whatever its content container is.</summary>
        public struct Hierarchy
        {
            private readonly VisualElement _owner;

            internal Hierarchy(VisualElement owner)
            {
                _owner = owner;
            }

            public VisualElement parent => _owner._parent;
            public int childCount => _owner._children.Count;
            public VisualElement this[int index] => _owner._children[index];

            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child == _owner) throw new ArgumentException("Cannot insert an element into itself");
                if (child._parent == _owner)
                {
                    var current = _owner._children.IndexOf(child);
                    _owner._children.RemoveAt(current);
                    if (current < index) index--;
                    _owner._children.Insert(Math.Min(index, _owner._children.Count), child);
                    return;
                }
                child.RemoveFromHierarchy();
                _owner._children.Insert(index, child);
                child._parent = _owner;
                child.SetPanel(_owner._panel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child._parent != _owner) throw new ArgumentException("This VisualElement is not my child");
                RemoveAt(_owner._children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                var child = _owner._children[index];
                _owner._children.RemoveAt(index);
                child._parent = null;
                child.SetPanel(null);
            }

            public void Clear()
            {
                while (_owner._children.Count > 0) RemoveAt(_owner._children.Count - 1);
            }

            public int IndexOf(VisualElement element) => _owner._children.IndexOf(element);
            public VisualElement ElementAt(int index) => _owner._children[index];
            public IEnumerable<VisualElement> Children() => _owner._children.ToArray();

            public void Sort(Comparison<VisualElement> comp) => _owner._children.Sort(comp);
        }

        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<string> _classes = new List<string>();
        private VisualElement _parent;
        private IPanel _panel;
        private InlineStyle _style;
        private ResolvedStyle _resolvedStyle;
        private bool _enabledSelf = true;
        private Rect _layout;
        private Vector3 _position;
        private Quaternion _rotation = Quaternion.identity;
        private Vector3 _scale = Vector3.one;
        private VisualElementScheduler _scheduler;

        public VisualElement()
        {
            focusable = false;
        }

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public IStyle style => _style ??= new InlineStyle(this);
        public IResolvedStyle resolvedStyle => _resolvedStyle ??= new ResolvedStyle(this);
        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElement parent => _parent;
        public IPanel panel => _panel;
        public virtual VisualElement contentContainer => this;
        public ITransform transform => this;
        public IVisualElementScheduler schedule => _scheduler ??= new VisualElementScheduler(this);
        public override FocusController focusController => _panel?.focusController;
        public override bool canGrabFocus => base.canGrabFocus && enabledInHierarchy && visible && resolvedStyle.display != DisplayStyle.None;

        public VisualElement this[int key] => contentContainer == this ? _children[key] : contentContainer[key];

        // ---- tree ----

        public int childCount => contentContainer == this ? _children.Count : contentContainer.childCount;

        /// <summary>
        /// A null child is ignored here without an error, unlike Unity, whose hierarchy insert
        /// throws on null.
        /// </summary>
        public void Add(VisualElement child)
        {
            if (child == null) return;
            if (contentContainer == this) hierarchy.Add(child);
            else contentContainer?.Add(child);
        }

        /// <summary>
        /// A null element returns silently here, where Unity throws.
        /// </summary>
        public void Insert(int index, VisualElement element)
        {
            if (element == null) return;
            if (contentContainer == this) hierarchy.Insert(index, element);
            else contentContainer?.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this) hierarchy.Remove(element);
            else contentContainer?.Remove(element);
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this) hierarchy.RemoveAt(index);
            else contentContainer?.RemoveAt(index);
        }

        public void Clear()
        {
            if (contentContainer == this) hierarchy.Clear();
            else contentContainer?.Clear();
        }

        public VisualElement ElementAt(int index) => this[index];

        public int IndexOf(VisualElement element) => contentContainer == this ? _children.IndexOf(element) : contentContainer.IndexOf(element);

        public IEnumerable<VisualElement> Children() => contentContainer == this ? _children.ToArray() : contentContainer.Children();

        public void RemoveFromHierarchy()
        {
            _parent?.hierarchy.Remove(this);
        }

        public void BringToFront()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e._parent)
            {
                if (e == this) return true;
            }
            return false;
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (var e = _parent; e != null; e = e._parent)
            {
                if (e is T t) return t;
            }
            return null;
        }

        /// <summary>Moves the subtree to another panel (or none), raising Detach/AttachToPanel on each element.</summary>
        internal void SetPanel(IPanel newPanel)
        {
            if (_panel == newPanel) return;
            var old = _panel;
            var all = new List<VisualElement>();
            Collect(this, all);
            if (old != null)
            {
                foreach (var e in all)
                {
                    if (old.focusController?.focusedElement == e) old.focusController.SwitchFocus(null);
                    using var detach = DetachFromPanelEvent.GetPooled(old, newPanel);
                    detach.target = e;
                    e.Dispatch(detach);
                }
            }
            foreach (var e in all) e._panel = newPanel;
            (newPanel as Panel)?.QueueFirstLayout(all);
            if (newPanel != null)
            {
                foreach (var e in all)
                {
                    using var attach = AttachToPanelEvent.GetPooled(old, newPanel);
                    attach.target = e;
                    e.Dispatch(attach);
                }
            }
        }

        private static void Collect(VisualElement e, List<VisualElement> into)
        {
            into.Add(e);
            foreach (var c in e._children) Collect(c, into);
        }

        // ---- classes ----

        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className) || _classes.Contains(className)) return;
            _classes.Add(className);
        }

        public void RemoveFromClassList(string className) => _classes.Remove(className);

        public void ToggleInClassList(string className)
        {
            if (ClassListContains(className)) RemoveFromClassList(className);
            else AddToClassList(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => _classes.Contains(cls);

        // ---- state ----

        public bool enabledSelf => _enabledSelf;
        public bool enabledInHierarchy => _enabledSelf && (_parent == null || _parent.enabledInHierarchy);

        public void SetEnabled(bool value)
        {
            if (_enabledSelf == value) return;
            _enabledSelf = value;
            EnableInClassList(disabledUssClassName, !value);
        }

        public static readonly string disabledUssClassName = "unity-disabled";

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Does nothing here, while Unity marks the element so that it is drawn again.
        /// </summary>
        public virtual void MarkDirtyRepaint()
        {
        }

        // ---- geometry ----

        /// <summary>The element's rectangle in its parent. Nothing computes layout: it follows fixed pixel sizes set in the style.</summary>
        public Rect layout
        {
            get => _layout;
            internal set => SetLayout(value);
        }

        /// <summary>
        /// Spans the whole layout size here. Unity's content rectangle leaves out padding and
        /// border.
        /// </summary>
        public Rect contentRect => new Rect(0f, 0f, _layout.width, _layout.height);

        public Rect worldBound
        {
            get
            {
                var origin = LocalToWorld(Vector2.zero);
                var corner = LocalToWorld(new Vector2(_layout.width, _layout.height));
                return Rect.MinMaxRect(Math.Min(origin.x, corner.x), Math.Min(origin.y, corner.y), Math.Max(origin.x, corner.x), Math.Max(origin.y, corner.y));
            }
        }

        /// <summary>
        /// Only scale, layout offset, position and translate are applied at each level here.
        /// Rotation is never applied, while Unity's world transform includes it.
        /// </summary>
        public Vector2 LocalToWorld(Vector2 p)
        {
            for (var e = this; e != null; e = e._parent)
            {
                var t = e.resolvedStyle.translate;
                p = new Vector2(p.x * e._scale.x + e._layout.x + e._position.x + t.x, p.y * e._scale.y + e._layout.y + e._position.y + t.y);
            }
            return p;
        }

        /// <summary>
        /// Undoes the same steps from the root down, again without rotation. A zero scale counts as
        /// 1 here so that the division cannot fail.
        /// </summary>
        public Vector2 WorldToLocal(Vector2 p)
        {
            var chain = new List<VisualElement>();
            for (var e = this; e != null; e = e._parent) chain.Add(e);
            for (var i = chain.Count - 1; i >= 0; i--)
            {
                var e = chain[i];
                var t = e.resolvedStyle.translate;
                var sx = e._scale.x == 0f ? 1f : e._scale.x;
                var sy = e._scale.y == 0f ? 1f : e._scale.y;
                p = new Vector2((p.x - e._layout.x - e._position.x - t.x) / sx, (p.y - e._layout.y - e._position.y - t.y) / sy);
            }
            return p;
        }

        public Rect WorldToLocal(Rect r)
        {
            var min = WorldToLocal(r.min);
            var max = WorldToLocal(r.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        Vector3 ITransform.position
        {
            get => _position;
            set => _position = value;
        }

        Quaternion ITransform.rotation
        {
            get => _rotation;
            set => _rotation = value;
        }

        Vector3 ITransform.scale
        {
            get => _scale;
            set => _scale = value;
        }

        /// <summary>The first layout pass after joining a panel: raises GeometryChangedEvent once, even at the same rectangle.</summary>
        internal void RaiseFirstLayout()
        {
            if (_hadFirstLayout || _panel == null) return;
            _hadFirstLayout = true;
            using var evt = GeometryChangedEvent.GetPooled(_layout, _layout);
            evt.target = this;
            Dispatch(evt);
        }

        private bool _hadFirstLayout;

        private void SetLayout(Rect value)
        {
            if (_layout == value) return;
            var old = _layout;
            _layout = value;
            if (_panel != null) _hadFirstLayout = true;
            using var evt = GeometryChangedEvent.GetPooled(old, value);
            evt.target = this;
            Dispatch(evt);
        }

        /// <summary>Fixed pixel sizes and offsets set in the inline style become the element's layout rectangle.</summary>
        internal void OnInlineStyleChanged(string property)
        {
            var s = style;
            var r = _layout;
            switch (property)
            {
                case "width":
                    if (s.width.keyword == StyleKeyword.Undefined && s.width.value.unit == LengthUnit.Pixel) r.width = s.width.value.value;
                    break;
                case "height":
                    if (s.height.keyword == StyleKeyword.Undefined && s.height.value.unit == LengthUnit.Pixel) r.height = s.height.value.value;
                    break;
                case "left":
                    if (s.left.keyword == StyleKeyword.Undefined && s.left.value.unit == LengthUnit.Pixel) r.x = s.left.value.value;
                    break;
                case "top":
                    if (s.top.keyword == StyleKeyword.Undefined && s.top.value.unit == LengthUnit.Pixel) r.y = s.top.value.value;
                    break;
                default:
                    return;
            }
            SetLayout(r);
        }

        // ---- events ----

        public override void SendEvent(EventBase e)
        {
            // Dispatches at once on the target even when the element is in no panel. Unity's
            // SendEvent passes the event to the element's panel, so an element with no panel sends
            // nothing.
            if (e == null) return;
            if (e.target == null) e.target = this;
            var target = e.target as VisualElement ?? this;
            target.Dispatch(e);
        }

        /// <summary>Runs the event along the path root → target → root, as the panel's dispatcher does.</summary>
        internal void Dispatch(EventBase evt)
        {
            evt.dispatch = true;
            var isPointer = evt is IPointerEvent || evt is IMouseEvent;
            var path = new List<VisualElement>();
            for (var e = _parent; e != null; e = e._parent) path.Add(e);
            if (evt.tricklesDown)
            {
                for (var i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                {
                    if (isPointer && !path[i].enabledInHierarchy) continue;
                    evt.currentTarget = path[i];
                    evt.propagationPhase = PropagationPhase.TrickleDown;
                    path[i].HandleEvent(evt);
                }
            }
            if (!evt.isPropagationStopped && (!isPointer || enabledInHierarchy))
            {
                evt.currentTarget = this;
                evt.propagationPhase = PropagationPhase.AtTarget;
                HandleEvent(evt);
                if (!evt.isDefaultPrevented)
                {
                    evt.propagationPhase = PropagationPhase.DefaultActionAtTarget;
                    RunDefaultActionAtTarget(evt);
                }
            }
            if (evt.bubbles)
            {
                for (var i = 0; i < path.Count && !evt.isPropagationStopped; i++)
                {
                    if (isPointer && !path[i].enabledInHierarchy) continue;
                    evt.currentTarget = path[i];
                    evt.propagationPhase = PropagationPhase.BubbleUp;
                    path[i].HandleEvent(evt);
                }
            }
            if (!evt.isDefaultPrevented && (!isPointer || enabledInHierarchy))
            {
                evt.currentTarget = this;
                evt.propagationPhase = PropagationPhase.DefaultAction;
                RunDefaultAction(evt);
            }
            evt.propagationPhase = PropagationPhase.None;
            evt.currentTarget = null;
            evt.dispatch = false;
            if (evt is PointerUpEvent up) _panelClicks?.OnPointerUp(this, up);
            else if (evt is PointerDownEvent down) _panelClicks?.OnPointerDown(this, down);
        }

        /// <summary>The panel's click tracking: a pointer down then up on the same element sends it a ClickEvent.</summary>
        private ClickTracker _panelClicks => (_panel as Panel)?.Clicks ?? ClickTracker.Detached;
    }

    internal sealed class ClickTracker
    {
        public static readonly ClickTracker Detached = new ClickTracker();

        private VisualElement _pressed;

        /// <summary>Also moves focus, as the panel does: to the nearest focusable element at or above the target, or away.</summary>
        public void OnPointerDown(VisualElement target, PointerDownEvent evt)
        {
            _pressed = target;
            var controller = target.focusController;
            if (controller == null) return;
            var focus = target;
            while (focus != null && !focus.canGrabFocus) focus = focus.hierarchy.parent;
            if (focus != null) focus.Focus();
            else controller.SwitchFocus(null);
        }

        public void OnPointerUp(VisualElement target, PointerUpEvent evt)
        {
            var pressed = _pressed;
            _pressed = null;
            if (pressed == null || pressed != target) return;
            using var click = ClickEvent.GetPooled(evt.position, evt.button, evt.clickCount, evt.modifiers);
            click.target = target;
            target.Dispatch(click);
        }
    }
}
