/*
 * Shows one control point of a flexible part as a mesh whose material reflects its hover,
 * selection and lock state, and forwards viewport clicks and presses to listeners. The owner calls
 * UpdateState with a position and these flags. The hover flag stored there decides whether OnClick
 * and OnPress claim the event by returning true and raise OnClicked or OnPressed with the attached
 * Mass. Setting ParentViewport moves this handler into that viewport's event handler list.
 * Double-click, drag and mouse-move events are always declined.
 */
using System;
using Script.FlexiblePartManipulator;
using Script.UI_Script.Viewport;
using Studio.Presentation.Services;
using UnityEngine;

namespace Script.FlexibleElement
{
    public class ControlPointIndicator : MonoBehaviour, IViewportEventHandler
    {
        [SerializeField] private MeshRenderer _meshRenderer;

        [SerializeField] private Material _defaultMaterialForLocked;

        [SerializeField] private Material _defaultMaterialForUnlocked;

        [SerializeField] private Material _highlightMaterialForUnlocked;
        [SerializeField] private Material _highlightMaterialForLocked;

        private Viewport _parentViewport;

        private bool _isHover;
        private bool _isSelected;

        public event Action<Mass> OnClicked;
        public event Action<bool, Mass> OnPressed;

        public Mass Mass { get; set; }

        public Viewport ParentViewport
        {
            set
            {
                // Reassigning the same viewport does nothing, so the owner can set it every frame
                // without adding this handler to the list twice.
                if (_parentViewport == value)
                    return;

                if (_parentViewport != null)
                    UnsubscribeEvents();

                _parentViewport = value;

                if (_parentViewport != null)
                    SubscribeEvents();
            }
        }

        public void UpdateState(Vector3 position, bool isSelected, bool isHover, bool isLocked)
        {
            _isSelected = isSelected;
            _isHover = isHover;
            transform.position = position;

            // Hover and selection share the highlight material; the lock flag then picks the
            // locked or unlocked variant.
            if (_isHover || _isSelected)
            {
                _meshRenderer.material = isLocked ? _highlightMaterialForLocked : _highlightMaterialForUnlocked;
            }
            else
            {
                _meshRenderer.material = isLocked ? _defaultMaterialForLocked : _defaultMaterialForUnlocked;
            }
        }

        private void OnDestroy()
        {
            // Takes this handler out of the viewport's list so no further events reach a destroyed
            // object.
            UnsubscribeEvents();
        }

        private void SubscribeEvents()
        {
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
        }

        private void UnsubscribeEvents()
        {
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
        }

        public bool OnClick()
        {
            // Returning false while not hovered leaves the click unclaimed.
            if (!_isHover)
                return false;

            OnClicked?.Invoke(Mass);

            return true;
        }

        public bool OnPress(bool isDown)
        {
            if (!_isHover)
                return false;

            OnPressed?.Invoke(isDown, Mass);

            return true;
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        public bool OnDragStart()
        {
            return false;
        }

        public bool OnDrag(Vector2 delta)
        {
            return false;
        }

        public bool OnDragEnd()
        {
            return false;
        }

        public bool OnMouseMove(Vector2 delta)
        {
            return false;
        }
    }
}
