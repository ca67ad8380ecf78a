/*
 * Renders one reference image as a textured quad with an optional overlay copy and a box collider,
 * and keeps them in step with the image model. Initialize sets textures, sizes and layers, then
 * subscribes to the model's transform, opacity, lock and selection events, each of which reapplies
 * the matching part. Visibility is polled every frame from the hidden and overlay flags. The view
 * also answers color picking by mapping a world hit point to a texture pixel, and it unsubscribes
 * on destroy.
 */
using Beltarel.Core;
using Studio.DataModel.Model;
using UnityEngine;

namespace Studio.Presentation.World
{
    public class ReferenceImageView : MonoBehaviour, ISelectableWorldObject, IColorPickableRGB
    {
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private MeshRenderer _overlayMeshRenderer;
        [SerializeField] private BoxCollider _collider;
        [SerializeField] private Material _transparentMaterial;
        /// <summary>
        /// There are three materials: the main renderer's own material, used while fully opaque; a
        /// transparent copy of the serialized template; and the overlay renderer's own material.
        /// </summary>
        private Material _transparentMaterialInstance;
        private Material _opaqueMaterialInstance;
        private Material _overlayMaterialInstance;
        public ReferenceImage ReferenceImage { get; private set; }

        public ISelectable Selectable => ReferenceImage;

        /// <summary>
        /// Layer indices are cached in Initialize, and the default layer is whatever the object had
        /// at that moment.
        /// </summary>
        private int _defaultLayer;
        private int _lockedLayer;
        private int _ignoreRaycastLayer;

        public Vector3 Size
        {
            get => _collider.size;
            set => _collider.size = value;
        }

        public void Initialize(ReferenceImage refImg)
        {
            ReferenceImage = refImg;

            // Renderer.material hands back a per-renderer instance, so setting its texture does
            // not affect other views sharing the original material.
            _opaqueMaterialInstance = _meshRenderer.material;
            _opaqueMaterialInstance.mainTexture = refImg.Texture;
            _meshRenderer.transform.localScale = refImg.LocalSize;

            // The transparent copy is created here and destroyed in OnDestroy, so this view owns
            // it.
            _transparentMaterialInstance = Instantiate(_transparentMaterial);
            _transparentMaterialInstance.mainTexture = refImg.Texture;

            _overlayMaterialInstance = _overlayMeshRenderer.material;
            _overlayMaterialInstance.mainTexture = refImg.Texture;
            _overlayMeshRenderer.transform.localScale = refImg.LocalSize;

            _collider.size = refImg.LocalSize;
            _defaultLayer = gameObject.layer;
            _lockedLayer = LayerMask.NameToLayer("ReferenceImageLocked");
            _ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");

            ReferenceImage.TransformUpdated += ReferenceImage_TransformUpdated;
            ReferenceImage.OpacityUpdated += ReferenceImage_OpacityUpdated;
            ReferenceImage.LockedStateUpdated += ReferenceImage_LockedStateUpdated;
            ReferenceImage.SelectionStateChanged += ReferenceImage_SelectionStateChanged;

            UpdateColor();
            UpdateLayer();
            UpdateTransform();
        }

        private void ReferenceImage_SelectionStateChanged()
        {
            UpdateLayer();
        }

        private void Update()
        {
            // Reads ReferenceImage every frame, so Initialize must have run before the first
            // Update.
            _overlayMeshRenderer.enabled = ReferenceImage.IsOverlay && !ReferenceImage.IsHidden;
            _meshRenderer.enabled = !ReferenceImage.IsHidden;
            _collider.enabled = !ReferenceImage.IsHidden;
        }

        private void UpdateColor()
        {
            var color = new Color(1, 1, 1, ReferenceImage.Opacity);
            _overlayMaterialInstance.color = color;
            // Only an exact opacity of 1 selects the opaque material; any other value, e.g. 0.99,
            // switches the main renderer to the transparent copy with that alpha. The overlay
            // always takes the alpha.
            if (ReferenceImage.Opacity == 1.0f)
            {
                _meshRenderer.sharedMaterial = _opaqueMaterialInstance;
                return;
            }

            _transparentMaterialInstance.color = color;
            _meshRenderer.sharedMaterial = _transparentMaterialInstance;
        }

        private void UpdateLayer()
        {
            // Lock takes precedence over selection; a selected, unlocked image moves to Ignore
            // Raycast, which default raycasts skip.
            if (ReferenceImage.IsLocked)
            {
                gameObject.layer = _lockedLayer;
            }
            else if (ReferenceImage.IsSelected)
            {
                gameObject.layer = _ignoreRaycastLayer;
            }
            else
            {
                gameObject.layer = _defaultLayer;
            }
        }

        private void UpdateTransform()
        {
            var myTransform = transform;
            myTransform.localPosition = ReferenceImage.Position;
            myTransform.localRotation = ReferenceImage.Rotation;
            myTransform.localScale = ReferenceImage.Scale;
        }

        private void OnDestroy()
        {
            // A view destroyed before Initialize has no image and nothing to unsubscribe;
            // ReferenceEquals gives a plain reference null check.
            if (object.ReferenceEquals(ReferenceImage, null))
            {
                return;
            }

            ReferenceImage.TransformUpdated -= ReferenceImage_TransformUpdated;
            ReferenceImage.OpacityUpdated -= ReferenceImage_OpacityUpdated;
            ReferenceImage.LockedStateUpdated -= ReferenceImage_LockedStateUpdated;
            ReferenceImage.SelectionStateChanged -= ReferenceImage_SelectionStateChanged;

            // Destroys the transparent copy this view created in Initialize.
            DestroyImmediate(_transparentMaterialInstance);
        }

        private void ReferenceImage_TransformUpdated()
        {
            UpdateTransform();
        }

        private void ReferenceImage_OpacityUpdated()
        {
            UpdateColor();
        }

        private void ReferenceImage_LockedStateUpdated()
        {
            UpdateLayer();
        }

        public Color GetHitColor(RaycastHit hit)
        {
            // Maps the hit into local space and treats the local XY as pixel offsets from the
            // texture center, one local unit per pixel. E.g. for a 200×100 texture, a local hit at
            // (10.4, -20) rounds to (10, -20), shifts to (110, 30), is clamped, and is flipped to
            // row 69.
            var worldToLocalMatrix = transform.worldToLocalMatrix;
            var localHit = new Vector3(hit.point.x, hit.point.y, hit.point.z);
            localHit = worldToLocalMatrix.MultiplyPoint3x4(localHit);

            var texCoord = Vector2Int.RoundToInt(localHit.ToXY());
            texCoord += new Vector2Int(ReferenceImage.Texture.width / 2, ReferenceImage.Texture.height / 2);
            texCoord.x = Mathf.Clamp(texCoord.x, 0, ReferenceImage.Texture.width - 1);
            texCoord.y = Mathf.Clamp(texCoord.y, 0, ReferenceImage.Texture.height - 1);

            // Rows are mirrored top to bottom before GetPixel, whose origin is the bottom-left
            // corner; GetPixel also needs a readable texture.
            texCoord.y = ReferenceImage.Texture.height - 1 - texCoord.y;
            return ReferenceImage.Texture.GetPixel(texCoord.x, texCoord.y);
        }
    }
}
