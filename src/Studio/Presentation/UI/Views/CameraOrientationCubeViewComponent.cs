/*
 * Wraps a UI texture and turns the UI camera's click, hover and global mouse-move callbacks into
 * events carrying positions relative to the texture's first corner, measured in this transform's
 * local units. Mouse moves are reported only while the pointer is over the component. Size changes
 * are found by comparing PixelSize once per frame in LateUpdate.
 */
using System;
using UnityEngine;
using Studio.View.SubComponents;

namespace Studio.Presentation.UI.Views
{
    public class CameraOrientationCubeViewComponent : MonoBehaviour, ICameraOrientationCubeViewComponent
    {
        public event Action<Vector2> Clicked;
        public event Action<Vector2> PointerMoved;
        public event Action PointerExited;
        public event Action<Vector2Int> Resized;

        public Texture Image
        {
            get
            {
                return _textureComponent.mainTexture;
            }

            set
            {
                _textureComponent.mainTexture = value;
            }
        }

        public Vector2Int PixelSize => new Vector2Int(_textureComponent.width, _textureComponent.height);

        public UITexture TextureComponent => _textureComponent;

        [SerializeField] private UITexture _textureComponent;

        private bool _isHovered;
        private Vector2Int _lastPixelSize;

        private void Awake()
        {
            // Sets the baseline so that Resized fires only after a later change. Consumers read
            // the initial size from PixelSize.
            _lastPixelSize = PixelSize;
        }

        private void OnEnable()
        {
            // Listens for mouse movement only while enabled, and OnDisable removes the handler.
            UICamera.onMouseMove += OnMouseMove;
        }

        private void OnDisable()
        {
            UICamera.onMouseMove -= OnMouseMove;
        }

        private void LateUpdate()
        {
            var size = PixelSize;
            if (size != _lastPixelSize)
            {
                _lastPixelSize = size;
                Resized?.Invoke(size);
            }
        }

        /// <summary>
        /// Called by name by the UI event system, not from code here.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        private void OnClick()
        {
            if (!TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out var relativePosition))
                return;

            Clicked?.Invoke(relativePosition);
        }

        [JetBrains.Annotations.UsedImplicitly]
        private void OnHover(bool isOver)
        {
            // This flag gates OnMouseMove, so moves elsewhere on screen are ignored.
            _isHovered = isOver;

            if (isOver)
            {
                if (!TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out var relativePosition))
                    return;
                
                PointerMoved?.Invoke(relativePosition);
            }
            else
            {
                PointerExited?.Invoke();
            }
        }

        /// <summary>
        /// The delta is not used. The current touch position is converted instead.
        /// </summary>
        private void OnMouseMove(Vector2 delta)
        {
            if (!_isHovered || !TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out var relativePosition))
                return;
            
            PointerMoved?.Invoke(relativePosition);
        }

        private bool TryConvertScreenPositionToRelative(Vector2 screenPosition, out Vector2 relativePosition)
        {
            // Casts a ray from the UI camera onto this object's plane. The conversion fails if the
            // ray misses the plane.
            var ray = UICamera.currentCamera.ScreenPointToRay(screenPosition);
            var plane = new Plane(transform.forward, transform.position);
            if (!plane.Raycast(ray, out float distanceFromCamera))
            {
                relativePosition = default;
                return false;
            }

            var worldPosition = ray.GetPoint(distanceFromCamera);
            var localPoint = transform.InverseTransformPoint(worldPosition);
            // Measures from the texture's first world corner in local units. Assigning the Vector3
            // to a Vector2 drops z.
            var localTextureOrigin = transform.InverseTransformPoint(_textureComponent.worldCorners[0]);
            relativePosition = localPoint - localTextureOrigin;
            return true;
        }
    }
}
