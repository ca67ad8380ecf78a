/*
 * Keeps a UI Toolkit element absolutely positioned over a rectangle reported by an
 * IScreenRectProvider, using anchor fractions of that rectangle plus pixel offsets. The provider's
 * ScreenRectChanged event is subscribed only while the target is on a panel. Attaching subscribes
 * and repositions at once, while detaching or unregistering unsubscribes. Changing an anchor
 * property repositions the target straight away when it is attached; otherwise the value is only
 * stored and applied on the next attach.
 */
using Studio.View.Utility;
using UnityEngine;
using UnityEngine.UIElements;
namespace Studio.View.Manipulators
{
    public class ScreenRectAnchorManipulator : Manipulator
    {
        private readonly IScreenRectProvider _parent;

        private Vector2 _anchorMin;

        private Vector2 _anchorMax;

        private Vector2 _anchorOffsetMin;

        private Vector2 _anchorOffsetMax;

        private bool _isRegistered;

        public Vector2 AnchorMin
        {
            get
            {
                return _anchorMin;
            }
            set
            {
                _anchorMin = value;
                UpdateTarget(_parent.ScreenRect);
            }
        }

        public Vector2 AnchorMax
        {
            get
            {
                return _anchorMax;
            }
            set
            {
                _anchorMax = value;
                UpdateTarget(_parent.ScreenRect);
            }
        }

        public Vector2 AnchorOffsetMin
        {
            get
            {
                return _anchorOffsetMin;
            }
            set
            {
                _anchorOffsetMin = value;
                UpdateTarget(_parent.ScreenRect);
            }
        }

        public Vector2 AnchorOffsetMax
        {
            get
            {
                return _anchorOffsetMax;
            }
            set
            {
                _anchorOffsetMax = value;
                UpdateTarget(_parent.ScreenRect);
            }
        }

        /// <summary>
        /// The setter adds or removes the handler only when the value actually changes. This lets
        /// attach events and RegisterCallbacksOnTarget both set it true without subscribing the
        /// handler twice.
        /// </summary>
        private bool IsRegistered
        {
            get
            {
                return _isRegistered;
            }
            set
            {
                if (_isRegistered != value)
                {
                    _isRegistered = value;
                    if (_isRegistered)
                    {
                        _parent.ScreenRectChanged += HandleParentScreenRectChanged;
                    }
                    else
                    {
                        _parent.ScreenRectChanged -= HandleParentScreenRectChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Default anchors (0,0)-(1,1) with zero offsets make the target cover the whole provider
        /// rectangle.
        /// </summary>
        public ScreenRectAnchorManipulator(IScreenRectProvider parent)
        {
            _parent = parent;
            _anchorMin = Vector2.zero;
            _anchorMax = Vector2.one;
            _anchorOffsetMin = Vector2.zero;
            _anchorOffsetMax = Vector2.zero;
        }

        public ScreenRectAnchorManipulator(IScreenRectProvider parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchorOffsetMin, Vector2 anchorOffsetMax)
        {
            _parent = parent;
            _anchorMin = anchorMin;
            _anchorMax = anchorMax;
            _anchorOffsetMin = anchorOffsetMin;
            _anchorOffsetMax = anchorOffsetMax;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.target.style.position = Position.Absolute;
            // A target that is already on a panel receives no AttachToPanelEvent, so it is
            // subscribed and placed here; otherwise the attach handler does this later.
            if (base.target.panel != null)
            {
                IsRegistered = true;
                UpdateTarget(_parent.ScreenRect);
            }
            base.target.RegisterCallback<AttachToPanelEvent>(HandleTargetAttachToPanelEvent);
            base.target.RegisterCallback<DetachFromPanelEvent>(HandleTargetDetachFromPanelEvent);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            IsRegistered = false;
            base.target.UnregisterCallback<AttachToPanelEvent>(HandleTargetAttachToPanelEvent);
            base.target.UnregisterCallback<DetachFromPanelEvent>(HandleTargetDetachFromPanelEvent);
        }

        private void HandleParentScreenRectChanged(Rect screenRect)
        {
            UpdateTarget(screenRect);
        }

        private void HandleTargetAttachToPanelEvent(AttachToPanelEvent evt)
        {
            IsRegistered = true;
            UpdateTarget(_parent.ScreenRect);
        }

        private void HandleTargetDetachFromPanelEvent(DetachFromPanelEvent evt)
        {
            IsRegistered = false;
        }

        /// <summary>
        /// Flips rect.y from measured-from-bottom to measured-from-top, then turns the anchored
        /// corners into left/right/top/bottom insets from the screen edges. Example on a 1920x1080
        /// screen with rect (100, 200, 400, 300), default anchors and zero offsets: y becomes
        /// 1080-200-300 = 580 and the corners are (100, 580) and (500, 880). That gives left 100,
        /// right 1420, top 580 and bottom 200. Without a target or panel nothing is written.
        /// </summary>
        private void UpdateTarget(Rect rect)
        {
            VisualElement visualElement = base.target;
            if (visualElement != null && !(visualElement.panel == null))
            {
                rect.y = (float)Screen.height - rect.y - rect.height;
                Vector2 size = rect.size;
                Vector2 minCorner = rect.position + Vector2.Scale(_anchorMin, size) + _anchorOffsetMin;
                Vector2 maxCorner = rect.position + Vector2.Scale(_anchorMax, size) + _anchorOffsetMax;
                base.target.style.left = minCorner.x;
                base.target.style.right = Screen.width - maxCorner.x;
                base.target.style.top = minCorner.y;
                base.target.style.bottom = Screen.height - maxCorner.y;
            }
        }
    }
}
