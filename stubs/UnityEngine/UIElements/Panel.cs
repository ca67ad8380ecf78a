// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: panels (the
// root of a live tree, with its focus controller and click tracking), PanelSettings and UIDocument.
// Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{

    public enum PanelScaleMode
    {
        ConstantPixelSize = 0,
        ConstantPhysicalSize = 1,
        ScaleWithScreenSize = 2
    }

    public interface IPanel : IDisposable
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    public class FocusController
    {
        public FocusController(IPanel panel)
        {
            Panel = panel;
        }

        internal IPanel Panel { get; }

        public Focusable focusedElement { get; private set; }

        /// <summary>Moves focus, sending FocusOut/Blur to the old element and FocusIn/Focus to the new one.</summary>
        internal void SwitchFocus(Focusable newFocus)
        {
            var old = focusedElement;
            if (old == newFocus) return;
            if (old != null)
            {
                using (var e = FocusOutEvent.GetPooled(old, newFocus, FocusChangeDirection.unspecified)) old.SendEvent(e);
            }
            if (newFocus != null)
            {
                using (var e = FocusInEvent.GetPooled(newFocus, old, FocusChangeDirection.unspecified)) newFocus.SendEvent(e);
            }
            focusedElement = newFocus;
            if (old != null)
            {
                using (var e = BlurEvent.GetPooled(old, newFocus, FocusChangeDirection.unspecified)) old.SendEvent(e);
            }
            if (newFocus != null)
            {
                using (var e = FocusEvent.GetPooled(newFocus, old, FocusChangeDirection.unspecified)) newFocus.SendEvent(e);
            }
        }
    }

    /// <summary>A live tree: elements added under its visualTree are attached to it and receive AttachToPanelEvent.</summary>
    public class Panel : IPanel
    {
        private readonly VisualElement _root;

        public Panel()
        {
            focusController = new FocusController(this);
            _root = new VisualElement { name = "panel-root" };
            _root.SetPanel(this);
            Panels.Add(this);
            PanelInput.Hook();
        }

        internal static readonly List<Panel> Panels = new List<Panel>();
        private static bool s_LayoutHooked;
        private readonly List<VisualElement> _firstLayout = new List<VisualElement>();

        /// <summary>Elements that joined the panel get their first GeometryChangedEvent in the next layout pass.</summary>
        internal void QueueFirstLayout(IEnumerable<VisualElement> elements)
        {
            _firstLayout.AddRange(elements);
            if (s_LayoutHooked) return;
            s_LayoutHooked = true;
            EngineLoop.AfterLateUpdate += LayoutPass;
        }

        /// <summary>The panels' layout pass, after LateUpdate: nothing is measured, only the first-layout events are sent.</summary>
        private static void LayoutPass()
        {
            foreach (var panel in Panels.ToArray())
            {
                if (panel._firstLayout.Count == 0) continue;
                var pending = panel._firstLayout.ToArray();
                panel._firstLayout.Clear();
                foreach (var e in pending)
                {
                    if (e.panel == panel) e.RaiseFirstLayout();
                }
            }
        }
        internal ClickTracker Clicks { get; } = new ClickTracker();

        public VisualElement visualTree => _root;
        public FocusController focusController { get; }

        /// <summary>The panel's scale (read by the program through reflection); set from its PanelSettings.</summary>
        internal float scale { get; set; } = 1f;

        public void Dispose()
        {
            _root.SetPanel(null);
            Panels.Remove(this);
        }
    }

    public class PanelSettings : ScriptableObject
    {
        private Panel _panel;

        public PanelScaleMode scaleMode { get; set; } = PanelScaleMode.ConstantPixelSize;
        public float scale { get; set; } = 1f;

        /// <summary>The panel all documents using these settings share.</summary>
        internal Panel Panel
        {
            get
            {
                if (_panel == null) _panel = new Panel();
                _panel.scale = scale;
                return _panel;
            }
        }
    }

    /// <summary>
    /// Shows a VisualTreeAsset: on enable it clones the asset under a root element attached to the panel of its
    /// PanelSettings; on disable the root leaves the panel.
    /// </summary>
    public class UIDocument : MonoBehaviour
    {
        private VisualTreeAsset _visualTreeAsset;
        private PanelSettings _panelSettings;
        private TemplateContainer _root;
        private float _sortingOrder;

        public VisualTreeAsset visualTreeAsset
        {
            get => _visualTreeAsset;
            set
            {
                _visualTreeAsset = value;
                if (isActiveAndEnabled) RecreateUI();
            }
        }

        public PanelSettings panelSettings
        {
            get => _panelSettings;
            set
            {
                if (_panelSettings == value) return;
                _panelSettings = value;
                if (_root != null) AttachRoot();
            }
        }

        public float sortingOrder
        {
            get => _sortingOrder;
            set
            {
                _sortingOrder = value;
                if (_root != null) AttachRoot();
            }
        }

        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null && isActiveAndEnabled) RecreateUI();
                return _root;
            }
        }

        private void OnEnable()
        {
            RecreateUI();
        }

        private void OnDisable()
        {
            if (_root == null) return;
            _root.RemoveFromHierarchy();
            _root = null;
        }

        private void RecreateUI()
        {
            _root?.RemoveFromHierarchy();
            _root = new TemplateContainer(gameObject != null ? gameObject.name + "-container" : null);
            _root.style.flexGrow = 1f;
            _visualTreeAsset?.CloneTree(_root);
            AttachRoot();
        }

        /// <summary>Puts the root into the panel, ordered among the other documents by sortingOrder.</summary>
        private void AttachRoot()
        {
            if (_panelSettings == null)
            {
                _root.RemoveFromHierarchy();
                return;
            }
            var panelRoot = _panelSettings.Panel.visualTree;
            _root.RemoveFromHierarchy();
            _root.userData = this;
            var index = 0;
            while (index < panelRoot.hierarchy.childCount && panelRoot.hierarchy[index].userData is UIDocument other && other._sortingOrder <= _sortingOrder) index++;
            panelRoot.hierarchy.Insert(index, _root);
        }
    }
}
