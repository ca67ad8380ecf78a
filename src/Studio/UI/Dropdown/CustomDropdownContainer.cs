/*
 * Shows a popup panel inside a full-size view root and closes it when focus leaves. DropDown
 * places the panel under a screen rect, turns on picking and display, starts tracking pointer
 * moves and focus loss, then focuses the panel. Every later geometry change clamps its horizontal
 * position again. Hide undoes those steps, empties the scroll content and raises Hidden with the
 * focus flag.
 */
using System;
using Studio.UI.Factories;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Dropdown
{
    public class CustomDropdownContainer : ViewBase
    {
        public class Factory : PlaceholderFactory<CustomDropdownContainer> {}
        
        [VisualElementReference]
        public VisualElement DropdownContainer { get; private set; }
        [VisualElementReference]
        public ScrollView ScrollView { get; private set; }
        
        /// <summary>
        /// Last pointer position over the root while open; OnFocusOut uses it to tell whether the
        /// pointer is over the list.
        /// </summary>
        Vector2 _mousePosition;
        /// <summary>
        /// HandleGeometryChanged always starts from this x, so repeated clamps never add up.
        /// </summary>
        Rect _originalPosition;
        const int k_ScreenPadding = 16;

        public event Action<bool> Hidden;

        public CustomDropdownContainer(IViewRoot viewRoot, IScrollSettings scrollSettings) : base(viewRoot)
        {
            // Must run first, because the lines below read ScrollView and DropdownContainer and no
            // other assignment to them is shown.
            this.GetVisualElementReferences(VisualElement);

            // Starts closed, so the root ignores picking and does not catch pointer input meant
            // for the UI beneath it.
            EnabledState(false);
            
            ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            ScrollView.touchScrollBehavior = ScrollView.TouchScrollBehavior.Clamped;
            DropdownContainer.focusable = true;

            // These stay registered for the container's lifetime, unlike the pointer and focus
            // callbacks, so any resize of the root or the panel runs the clamp again.
            VisualElement.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            DropdownContainer.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        /// <summary>
        /// Opens the popup below position (a screen rect, usually the world bound of the element
        /// that opened it). Geometry changes then keep it inside the screen.
        /// </summary>
        public void DropDown(Rect position)
        {
            _originalPosition = position;
            DropdownContainer.style.left = position.x;
            DropdownContainer.style.top = position.yMax;

            EnabledState(true);
            RegisterCallbacks();
            // Focus is needed so that FocusOut can fire later and close the panel.
            DropdownContainer.Focus();
        }

        public void Hide(bool giveFocusBack = false)
        {
            EnabledState(false);
            ScrollView.Clear();

            UnregisterCallbacks();
            Close();

            Hidden?.Invoke(giveFocusBack);
        }
        
        void HandleGeometryChanged(GeometryChangedEvent evt)
        {
            var layout = VisualElement.worldBound;
            var containerBounds = DropdownContainer.worldBound;

            var newLeft = _originalPosition.x;
            // Example: root 1000 wide, panel 300, original x 800; 800 + 300 is more than 984, so
            // left becomes 1000 - 300 - 16 = 684.
            if (newLeft + containerBounds.width > layout.width - k_ScreenPadding)
            {
                newLeft = layout.width - containerBounds.width - k_ScreenPadding;
            }

            // Runs after the right-edge clamp, so a panel wider than the root minus both paddings
            // is pinned 16 from the left and can run past the right edge.
            if (newLeft < k_ScreenPadding)
            {
                newLeft = k_ScreenPadding;
            }

            DropdownContainer.style.left = newLeft;
        }
        
        void RegisterCallbacks()
        {
            VisualElement.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            DropdownContainer.RegisterCallback<FocusOutEvent>(OnFocusOut);
        }

        void UnregisterCallbacks()
        {
            VisualElement.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            DropdownContainer.UnregisterCallback<FocusOutEvent>(OnFocusOut);
        }
        
        void OnPointerMove(PointerMoveEvent evt)
        {
            _mousePosition = evt.position;
            evt.StopPropagation();
        }

        void OnFocusOut(FocusOutEvent evt)
        {
            // as this control tends to resize,
            // we need to make sure the mouse is not inside the content
            // so the intended item are no being clicked unexpectedly after layout change
            if (ScrollView.parent.worldBound.Contains(_mousePosition))
            {
                return;
            }
            
            // Focus moving to the panel or to any descendant, such as an item button, keeps it
            // open; a related target that is null falls through to Hide.
            if (evt.relatedTarget is VisualElement el)
            {
                if (DropdownContainer == el || DropdownContainer.Contains(el))
                {
                    return;
                }
            }
            
            Hide();
        }
        
        void EnabledState(bool enabled)
        {
            // Ignore on every layer lets clicks pass through while closed; Position turns hit
            // testing back on while open.
            VisualElement.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.contentContainer.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            DropdownContainer.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
            ScrollView.style.display = enabled ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
