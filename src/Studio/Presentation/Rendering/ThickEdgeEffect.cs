/*
 * A post-process that draws thick edge lines over a camera's image. On each OnRenderImage it
 * reuses a second camera twice, each time into a temporary texture the size of the source. First
 * it renders everything the source camera sees with a depth+normal shader, then only the edge
 * layer with an edge shader. It then passes both textures, the thickness, the sensitivity and a
 * clip-range-scaled depth tolerance to a private material copy and blits the source through it. A
 * debug flag dumps the intermediate and final images for a single frame.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Pool;

namespace Studio.Presentation.Rendering
{
    public class ThickEdgeEffect : MonoBehaviour
    {
        public float LineThickness
        {
            get => _lineThickness;
            // The setters enforce the same limits as the inspector attributes: thickness is
            // floored at 0 and sensitivity is clamped to 0..1.
            set => _lineThickness = Mathf.Max(0, value);
        }

        public float EdgeSensitivity
        {
            get => _edgeSensitivity;
            set => _edgeSensitivity = Mathf.Clamp01(value);
        }

        [SerializeField]
        private UnityEngine.Camera _sourceCamera;

        [SerializeField]
        private UnityEngine.Camera _edgeCamera;

        [SerializeField]
        private Material _thickEdgeMaterial;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Thickness of the edge lines in screen space pixels. Fractional values will produce semi-transparent edges.")]
        private float _lineThickness = 0.5f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Sensitivity for edge detection based on surface normals. Higher values detect more subtle changes in surface angle.")]
        private float _edgeSensitivity = 0.75f;

        [SerializeField]
        [Tooltip("Depth tolerance value for edge depth - scene depth in order to show edge. This value is divided by the clip range to get the final tolerance.")]
        private float _depthToleranceBase = 0.4f;

        [SerializeField]
        [Tooltip("Enable this flag to save the next frame's intermediate render textures to the desktop for debugging.")]
        private bool _saveDebugImages;

        [SerializeField]
        [Tooltip("Shader used for rendering the custom depth+normal pass. It is expected to write screen normal to the RG channels and depth to the BA channels.")]
        private Shader _depthNormalShader;

        [SerializeField]
        [Tooltip("Shader used for rendering edge geometry into the edge color buffer. It is expected to write depth to the RG channels and alpha to the A channel.")]
        private Shader _edgeShader;

        /// <summary>
        /// Debug images go to an EdgeDebug folder on the desktop and overwrite the previous files
        /// of the same name.
        /// </summary>
        private static readonly string s_SaveDebugPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "EdgeDebug");
        private static readonly int s_EdgeSource = Shader.PropertyToID("_EdgeSource");
        private static readonly int s_DepthNormalSource = Shader.PropertyToID("_DepthNormalSource");
        private static readonly int s_Thickness = Shader.PropertyToID("_Thickness");
        private static readonly int s_EdgeSensitivity = Shader.PropertyToID("_EdgeSensitivity");
        private static readonly int s_EdgeDepthTolerance = Shader.PropertyToID("_EdgeDepthTolerance");

        private int _edgeLayerMask;
        private Material _materialInstance;

        private void Awake()
        {
            // An unknown layer name adds no bits, which leaves a mask of 0, so the edge pass
            // renders nothing.
            _edgeLayerMask = LayerMask.GetMask("GameWorldForStepPreview_Edge");
        }

        private void Start()
        {
            // A per-component copy, so the per-frame SetTexture and SetFloat calls do not change
            // the shared material asset; OnDestroy destroys it.
            _materialInstance = Instantiate(_thickEdgeMaterial);
        }

        private void OnDestroy()
        {
            DestroyImmediate(_materialInstance);
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Temporary textures with a 24-bit depth buffer, released after the blit at the end of
            // the method.
            RenderTexture normalTexture = RenderTexture.GetTemporary(source.width, source.height, 24);
            UpdateEdgeCameraForNormalRender(normalTexture);
            // An empty replacement tag renders every object with the given shader, not only
            // objects carrying a matching tag.
            _edgeCamera.RenderWithShader(_depthNormalShader, string.Empty);

            if (_saveDebugImages)
            {
                SaveColorBufferDebugImage(source, "MainColorBuffer.png");
                SaveColorBufferDebugImage(normalTexture, "DepthNormal.png");
            }

            RenderTexture edgeTexture = RenderTexture.GetTemporary(source.width, source.height, 24);
            UpdateEdgeCameraForEdgeRender(edgeTexture);
            _edgeCamera.RenderWithShader(_edgeShader, string.Empty);
            // Untargeting the edge camera after the second pass keeps it from holding a texture
            // that is about to be released.
            _edgeCamera.targetTexture = null;

            if (_saveDebugImages)
            {
                SaveColorBufferDebugImage(edgeTexture, "EdgeColorBuffer.png");
            }

            float clipRange = _sourceCamera.farClipPlane - _sourceCamera.nearClipPlane;

            // We divide by clip range to get the final tolerance.
            float graphicsDepthTolerance = clipRange > 0 ? _depthToleranceBase / clipRange : 0;

            _materialInstance.SetTexture(s_EdgeSource, edgeTexture);
            _materialInstance.SetTexture(s_DepthNormalSource, normalTexture);

            _materialInstance.SetFloat(s_Thickness, LineThickness);
            _materialInstance.SetFloat(s_EdgeSensitivity, EdgeSensitivity);
            _materialInstance.SetFloat(s_EdgeDepthTolerance, graphicsDepthTolerance);

            Graphics.Blit(source, destination, _materialInstance);

            // A null destination means the output goes to the screen, which has no texture to read
            // back.
            if (_saveDebugImages && destination != null)
            {
                SaveColorBufferDebugImage(destination, "FinalOutput.png");
            }

            RenderTexture.ReleaseTemporary(edgeTexture);
            RenderTexture.ReleaseTemporary(normalTexture);

            if (_saveDebugImages)
            {
                // Clearing the flag after one frame keeps the effect from writing files on every
                // frame.
                _saveDebugImages = false;
            }
        }

        private void UpdateEdgeCameraForNormalRender(RenderTexture normalTexture)
        {
            // CopyFrom copies every camera setting, including the target, so the overrides must
            // come after it.
            _edgeCamera.CopyFrom(_sourceCamera);
            _edgeCamera.cullingMask = _sourceCamera.cullingMask;
            _edgeCamera.clearFlags = CameraClearFlags.SolidColor;
            // The opaque white clear gives pixels with no geometry a fixed background value in the
            // depth+normal texture.
            _edgeCamera.backgroundColor = new Color(1f, 1f, 1f, 1f);
            // Full rect, so the pass fills the whole temporary texture whatever viewport the
            // source camera uses.
            _edgeCamera.rect = new Rect(0f, 0f, 1f, 1f);
            _edgeCamera.depth = 0f;
            _edgeCamera.targetTexture = normalTexture;
        }

        private void UpdateEdgeCameraForEdgeRender(RenderTexture edgeTexture)
        {
            _edgeCamera.CopyFrom(_sourceCamera);
            _edgeCamera.cullingMask = _edgeLayerMask; // only render meshes with the edge layer
            _edgeCamera.clearFlags = CameraClearFlags.SolidColor;
            // The alpha 0 clear leaves pixels without edge geometry transparent in the edge
            // texture.
            _edgeCamera.backgroundColor = new Color(1f, 1f, 1f, 0f);
            _edgeCamera.rect = new Rect(0f, 0f, 1f, 1f);
            _edgeCamera.depth = 0f;
            _edgeCamera.targetTexture = edgeTexture;
        }

        private void SaveColorBufferDebugImage(RenderTexture colorTexture, string fileName)
        {
            Directory.CreateDirectory(s_SaveDebugPath);

            RenderTexture oldRt = RenderTexture.active;
            // ReadPixels reads from the active render texture, so it is swapped in here and the
            // previous one is restored afterward.
            RenderTexture.active = colorTexture;
            // RGBA32 without mipmaps and the same size as the source; pixels are read from the
            // origin.
            Texture2D ret = new(colorTexture.width, colorTexture.height, TextureFormat.RGBA32, false);
            ret.ReadPixels(new Rect(0, 0, colorTexture.width, colorTexture.height), 0, 0);

            RenderTexture.active = oldRt;

            byte[] imageBytes = ret.EncodeToPNG();
            File.WriteAllBytes(Path.Combine(s_SaveDebugPath, fileName), imageBytes);

            DestroyImmediate(ret); // We have our PNG, so we don't need this texture
        }
    }
}
