/*
 * Links a cube view to a shared cube service. It owns a RenderTexture sized to the view and
 * renders the cube into it whenever the cube state (rotation or hovered face) changes or the view
 * is resized. Pointer positions from the view are scaled by the view's pixel size and hit-tested
 * against the cube. A clicked face is turned into a CameraOrientation and raised through
 * OrientationSelected. Dispose removes the view handlers and destroys the texture.
 */
using System;
using Studio.View.SubComponents;
using Studio.Presentation.Camera;
using static Studio.Presentation.Camera.IOrientationCube;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Views;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters
{
    public class CameraOrientationCubePresenter : ICameraOrientationCubePresenter, IDisposable
    {
        public ICameraOrientationCubeViewComponent ViewComponent { get; }
        public event Action<CameraOrientation> OrientationSelected;

        /// <summary>
        /// The setter skips states equal to the current one, avoiding a redundant render. It
        /// renders only once a texture exists.
        /// </summary>
        public CubeState State
        {
            get
            {
                return _state;
            }

            set
            {
                if (_state.Equals(value))
                    return;

                _state = value;

                if (RenderTexture)
                    _sharedCubeService.RenderCubeToTexture(_state, RenderTexture);
            }
        }

        /// <summary>
        /// The cube stores the inverse of the camera rotation, and the getter inverts it back.
        /// </summary>
        public Quaternion CameraRotation
        {
            get
            {
                return Quaternion.Inverse(_state.Rotation);
            }

            set
            {
                // Assigns through State so the equality check and the re-render still apply.
                var cubeState = _state;
                cubeState.Rotation = Quaternion.Inverse(value);
                State = cubeState;
            }
        }

        public RenderTexture RenderTexture { get; private set; }

        private CubeState _state = new CubeState { Rotation = Quaternion.identity };
        private readonly ISharedCameraOrientationCubeService _sharedCubeService;

        public CameraOrientationCubePresenter(
            ICameraOrientationCubeViewComponent viewComponent,
            ISharedCameraOrientationCubeService sharedCubeService)
        {
            ViewComponent = viewComponent;
            _sharedCubeService = sharedCubeService;

            // Sizes the texture from the view's current size before subscribing. A zero size
            // defers creation until the first Resized with a positive size.
            HandleViewComponentResized(viewComponent.PixelSize);
            ViewComponent.Resized += HandleViewComponentResized;
            ViewComponent.Clicked += HandleViewComponentClicked;
            ViewComponent.PointerMoved += HandleViewComponentPointerMoved;
            ViewComponent.PointerExited += HandleViewComponentPointerExited;
        }

        private void HandleViewComponentResized(Vector2Int size)
        {
            // A zero or negative dimension leaves any existing texture as it is.
            if (size.x <= 0 || size.y <= 0)
                return;
            
            if (!RenderTexture)
            {
                // 24-bit depth, default LDR format, and no mipmaps.
                RenderTexture = new RenderTexture(size.x, size.y, 24, UnityEngine.Experimental.Rendering.DefaultFormat.LDR);
                RenderTexture.useMipMap = false;
                RenderTexture.autoGenerateMips = false;
                RenderTexture.Create();
                ViewComponent.Image = RenderTexture;
            }
            else if (RenderTexture.width != size.x || RenderTexture.height != size.y)
            {
                // A created RenderTexture must be released before its dimensions can change, and
                // then created again.
                RenderTexture.Release();
                RenderTexture.width = size.x;
                RenderTexture.height = size.y;
                RenderTexture.Create();
            }

            // Renders again after creation or resizing so the new texture content matches the
            // current state.
            if (RenderTexture)
                _sharedCubeService.RenderCubeToTexture(_state, RenderTexture);
        }

        private bool Raycast(Vector2 relativePosition, out CubeFace hitFace)
        {
            Vector2 viewportSize = ViewComponent.PixelSize;
            // Scales the position by the view's pixel size. For example, (50, 25) on a 100×100
            // view becomes (0.5, 0.25).
            var viewPortRelative = new Vector2(relativePosition.x / viewportSize.x, relativePosition.y / viewportSize.y);
            return _sharedCubeService.TryGetHitCubeFaceForClickPoint(_state, viewPortRelative, out hitFace);
        }

        private void HandleViewComponentClicked(Vector2 position)
        {
            if (!Raycast(position, out var hitFace))
                return;

            // Command or Ctrl picks the orientation named like the face. Without either, the
            // opposite one is used: a click on Top gives Bottom.
            bool invertOrientation = global::KeyboardShortCutManager.IsCommand || global::KeyboardShortCutManager.IsCtrl;

            CameraOrientation orientation = hitFace switch
            {
                CubeFace.Top => invertOrientation ? CameraOrientation.Top : CameraOrientation.Bottom,
                CubeFace.Bottom => invertOrientation ? CameraOrientation.Bottom : CameraOrientation.Top,
                CubeFace.Front => invertOrientation ? CameraOrientation.Front : CameraOrientation.Back,
                CubeFace.Back => invertOrientation ? CameraOrientation.Back : CameraOrientation.Front,
                CubeFace.Right => invertOrientation ? CameraOrientation.Right : CameraOrientation.Left,
                CubeFace.Left => invertOrientation ? CameraOrientation.Left : CameraOrientation.Right,
                _ => throw new ArgumentOutOfRangeException()
            };

            OrientationSelected?.Invoke(orientation);
        }

        private void HandleViewComponentPointerMoved(Vector2 position)
        {
            bool raycastResult = Raycast(position, out var hitFace);
            
            var cubeState = _state;
            // A miss clears the hovered face.
            cubeState.HoveredFace = raycastResult ? hitFace : (CubeFace?)null;
            State = cubeState;
        }

        private void HandleViewComponentPointerExited()
        {
            var cubeState = _state;
            cubeState.HoveredFace = null;
            State = cubeState;
        }

        public void Dispose()
        {
            ViewComponent.Resized -= HandleViewComponentResized;
            ViewComponent.Clicked -= HandleViewComponentClicked;
            ViewComponent.PointerMoved -= HandleViewComponentPointerMoved;
            ViewComponent.PointerExited -= HandleViewComponentPointerExited;

            // Destroyed immediately and nulled so that later checks on RenderTexture fail.
            if (RenderTexture)
            {
                UnityEngine.Object.DestroyImmediate(RenderTexture);
                RenderTexture = null;
            }
        }
    }
}
