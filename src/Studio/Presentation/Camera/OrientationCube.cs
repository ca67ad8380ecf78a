/*
 * Drives a small cube rendered by its own camera. Awake gives every face material the default
 * color and maps each CubeFace to a renderer material index. RaycastAtViewportPoint turns a
 * viewport position into the face under it, and the State property reads or applies the cube's
 * rotation and highlighted face together. Highlighting recolors one face material at a time
 * through SetHoveredFace and GetMaterialForFace, so both depend on Awake having built the map and
 * the material array. RenderToTexture draws the cube once into a caller-supplied texture and
 * leaves the camera untargeted afterwards.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio.Presentation.Camera
{
    public class OrientationCube : MonoBehaviour, IOrientationCube, IDisposable
    {
#region Inspector Fields

        // Visible Components
        [SerializeField]
        private UnityEngine.Camera _camera;

        [SerializeField]
        private Collider _cubeCollider;

        [SerializeField]
        private Transform _cubeTransform;

        [SerializeField]
        private MeshRenderer _cubeRenderer;

        [SerializeField]
        private Color _hoverColor = Color.white;

        [SerializeField]
        private Color _defaultColor = Color.white * 0.8f;

        /// <summary>
        /// Each index selects an entry of the renderer's materials array. An index outside it makes
        /// GetMaterialForFace throw, and two faces sharing an index highlight together.
        /// </summary>
        [SerializeField]
        private int _materialIndexFront;

        [SerializeField]
        private int _materialIndexBack;

        [SerializeField]
        private int _materialIndexLeft;

        [SerializeField]
        private int _materialIndexRight;

        [SerializeField]
        private int _materialIndexTop;

        [SerializeField]
        private int _materialIndexBottom;

#endregion

        private Dictionary<CubeFace, int> _faceToMaterialIndex;
        private Material[] _materials;
        /// <summary>
        /// Null when no face is highlighted; otherwise the one face whose material carries the
        /// hover color.
        /// </summary>
        private CubeFace? _hoveredFace;

        public IOrientationCube.CubeState State
        {
            get => new()
            {
                Rotation = _cubeTransform.localRotation,
                HoveredFace = _hoveredFace
            };
            // Applies the rotation first, then moves the highlight; setting a non-null face
            // requires Awake to have run.
            set
            {
                _cubeTransform.localRotation = value.Rotation;
                SetHoveredFace(value.HoveredFace);
            }
        }

        public Transform CubeTransform => _cubeTransform;

        public Color DefaultColor => _defaultColor;
        public Color HoverColor => _hoverColor;

        private void Awake()
        {
            // Renderer.materials returns per-renderer instances, so recoloring them affects only
            // this cube. The array is cached so later color changes reach the same instances.
            _materials = _cubeRenderer.materials;
            foreach (Material material in _materials)
            {
                material.color = _defaultColor;
            }

            _faceToMaterialIndex = new Dictionary<CubeFace, int>
            {
                {CubeFace.Front, _materialIndexFront},
                {CubeFace.Back, _materialIndexBack},
                {CubeFace.Left, _materialIndexLeft},
                {CubeFace.Right, _materialIndexRight},
                {CubeFace.Top, _materialIndexTop},
                {CubeFace.Bottom, _materialIndexBottom}
            };
        }

        public bool RaycastAtViewportPoint(Vector2 viewportPosition, out CubeFace hitFace)
        {
            // Hack. Camera has an odd aspect & cached FOV state in edit mode.
            _camera.aspect = 1f;
            
            Ray ray = _camera.ViewportPointToRay(viewportPosition);

            // An out parameter must be assigned before the early false return, so Front is only a
            // placeholder here.
            hitFace = CubeFace.Front;

            if (!_cubeCollider.Raycast(ray, out RaycastHit raycastHit, float.PositiveInfinity))
            {
                return false;
            }

            // The hit normal is expressed in the collider's local axes, so the face is found
            // whatever the cube's rotation. The first axis whose component passes ±0.5 wins,
            // checked in x, y, z order. For example, a local normal of (0.1, 0.9, 0) fails the x
            // test and yields Top.
            Vector3 localPoint = _cubeCollider.transform.InverseTransformDirection(raycastHit.normal);

            switch (localPoint.x)
            {
                case < -0.5f:
                    hitFace = CubeFace.Left;
                    return true;
                case > 0.5f:
                    hitFace = CubeFace.Right;
                    return true;
            }

            switch (localPoint.y)
            {
                case < -0.5f:
                    hitFace = CubeFace.Bottom;
                    return true;
                case > 0.5f:
                    hitFace = CubeFace.Top;
                    return true;
            }

            switch (localPoint.z)
            {
                case < -0.5f:
                    hitFace = CubeFace.Back;
                    return true;
                case > 0.5f:
                    hitFace = CubeFace.Front;
                    return true;
            }

            // Reached only when no component passes ±0.5; the hit then counts as Front.
            hitFace = CubeFace.Front;
            return true;
        }

        public void RenderToTexture(RenderTexture renderTexture)
        {
            _camera.targetTexture = renderTexture;
            
            // Hack. Camera has an odd aspect & cached FOV state in edit mode.
            _camera.ResetAspect();
            
            _camera.Render();
            // Clearing the target after the single render keeps the camera from drawing into the
            // caller's texture later.
            _camera.targetTexture = null;
        }

        private void SetHoveredFace(CubeFace? valueHoveredFace)
        {
            // The same face, including null to null, changes nothing and avoids a redundant color
            // write.
            if (_hoveredFace == valueHoveredFace)
            {
                return;
            }

            // The previous face is restored before the new one is colored, so at most one face
            // shows the hover color.
            if (_hoveredFace != null)
            {
                GetMaterialForFace(_hoveredFace.Value).color = _defaultColor;
            }

            _hoveredFace = valueHoveredFace;

            if (_hoveredFace != null)
            {
                GetMaterialForFace(_hoveredFace.Value).color = _hoverColor;
            }
        }

        [NotNull]
        public Material GetMaterialForFace(CubeFace face)
        {
            // A face absent from the map throws rather than returning some default material. Awake
            // maps all six listed CubeFace values.
            if (!_faceToMaterialIndex.TryGetValue(face, out int materialIndex))
            {
                throw new ArgumentException("Invalid face", nameof(face));
            }

            return _materials[materialIndex];
        }

        public void Dispose()
        {
            // Unity's overloaded bool is false once the object is destroyed, so a second Dispose,
            // or one after destruction, skips Destroy.
            if (this)
            {
                Destroy(gameObject);
            }
        }
    }
}
