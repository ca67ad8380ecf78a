// Stand-in for the game engine (UnityEngine): cameras. Projection math (screen, viewport and world
// points, rays) is real and comes from the camera's transform, field of view or orthographic size;
// Render draws nothing but clears the target and calls the render callbacks.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }

    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4,
        VR = 8,
        Reflection = 16,
    }

    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2,
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3,
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        private float? _aspect;
        private Matrix4x4? _projection;
        private Matrix4x4? _worldToCamera;
        [NonSerialized]
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> _commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public static Camera current { get; private set; }

        public static Camera main
        {
            get
            {
                foreach (var cam in Object.FindObjectsOfType<Camera>())
                {
                    if (cam.IsLive && cam.gameObject.tag == "MainCamera")
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var result = new List<Camera>();
                foreach (var cam in Object.FindObjectsOfType<Camera>())
                {
                    if (cam.IsLive)
                    {
                        result.Add(cam);
                    }
                }
                result.Sort((a, b) => a.depth.CompareTo(b.depth));
                return result.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public static int GetAllCameras(Camera[] cameras)
        {
            var all = allCameras;
            var n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        private bool IsLive => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public int cullingMask { get; set; } = -1;

        public int eventMask { get; set; } = -1;

        public int targetDisplay { get; set; }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public bool allowDynamicResolution { get; set; }

        public bool useOcclusionCulling { get; set; } = true;

        public bool forceIntoRenderTexture { get; set; }

        public DepthTextureMode depthTextureMode { get; set; }

        public CameraType cameraType { get; set; } = CameraType.Game;

        public OpaqueSortMode opaqueSortMode { get; set; }

        public TransparencySortMode transparencySortMode { get; set; }

        public float[] layerCullDistances { get; set; } = new float[32];

        public bool layerCullSpherical { get; set; }

        public RenderTexture targetTexture { get; set; }

        public RenderTexture activeTexture => targetTexture;

        // Normalized viewport rectangle on the target.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get
            {
                var r = rect;
                var w = TargetWidth;
                var h = TargetHeight;
                var x0 = Math.Max(0f, Math.Min(1f, r.x)) * w;
                var y0 = Math.Max(0f, Math.Min(1f, r.y)) * h;
                var x1 = Math.Max(0f, Math.Min(1f, r.x + r.width)) * w;
                var y1 = Math.Max(0f, Math.Min(1f, r.y + r.height)) * h;
                return new Rect(x0, y0, x1 - x0, y1 - y0);
            }
            set
            {
                var w = TargetWidth;
                var h = TargetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => (int)Math.Round(pixelRect.width);

        public int pixelHeight => (int)Math.Round(pixelRect.height);

        /// <summary>
        /// Same as pixelWidth here; the engine scales it by the dynamic resolution factor.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;

        public int scaledPixelHeight => pixelHeight;

        public float aspect
        {
            get
            {
                if (_aspect.HasValue)
                {
                    return _aspect.Value;
                }
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspect = value; }
        }

        public void ResetAspect()
        {
            _aspect = null;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projection.HasValue)
                {
                    return _projection.Value;
                }
                return orthographic
                    ? OrthoMatrix(orthographicSize * aspect, orthographicSize, nearClipPlane, farClipPlane)
                    : PerspectiveMatrix(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { _projection = value; }
        }

        public Matrix4x4 nonJitteredProjectionMatrix
        {
            get { return projectionMatrix; }
            // Writes projectionMatrix here, so setting this also replaces the jittered matrix; the
            // engine keeps the two apart.
            set { projectionMatrix = value; }
        }

        public void ResetProjectionMatrix()
        {
            _projection = null;
        }

        // View space looks down -z (the camera's forward flipped), as in the engine.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (_worldToCamera.HasValue)
                {
                    return _worldToCamera.Value;
                }
                var flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, 1f)).inverse;
            }
            set { _worldToCamera = value; }
        }

        public void ResetWorldToCameraMatrix()
        {
            _worldToCamera = null;
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 cullingMatrix => projectionMatrix * worldToCameraMatrix;

        /// <summary>
        /// Always zero here; the engine derives it from the camera's motion between frames.
        /// </summary>
        public Vector3 velocity => new Vector3(0f, 0f, 0f);

        private static Matrix4x4 PerspectiveMatrix(float fov, float aspect, float near, float far)
        {
            var f = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            var m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = -(far + near) / (far - near);
            m.m23 = -2f * far * near / (far - near);
            m.m32 = -1f;
            return m;
        }

        private static Matrix4x4 OrthoMatrix(float halfWidth, float halfHeight, float near, float far)
        {
            var m = new Matrix4x4();
            m.m00 = 1f / halfWidth;
            m.m11 = 1f / halfHeight;
            m.m22 = -2f / (far - near);
            m.m23 = -(far + near) / (far - near);
            m.m33 = 1f;
            return m;
        }

        private static Vector4 Mul(Matrix4x4 m, float x, float y, float z, float w)
        {
            return new Vector4(
                m.m00 * x + m.m01 * y + m.m02 * z + m.m03 * w,
                m.m10 * x + m.m11 * y + m.m12 * z + m.m13 * w,
                m.m20 * x + m.m21 * y + m.m22 * z + m.m23 * w,
                m.m30 * x + m.m31 * y + m.m32 * z + m.m33 * w);
        }

        private static Vector3 Project(Vector4 v)
        {
            var w = Math.Abs(v.w) < 1e-20f ? 1e-20f : v.w;
            return new Vector3(v.x / w, v.y / w, v.z / w);
        }

        // World point -> (normalized x, y in 0..1 of the viewport, depth in world units along the view).
        private Vector3 WorldToViewportCore(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var ndc = Project(Mul(projectionMatrix, v.x, v.y, v.z, 1f));
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -v.z);
        }

        // Viewport x, y and view depth -> world point, along the view ray through that viewport point.
        private Vector3 ViewportToWorldCore(float vx, float vy, float depth, out Vector3 nearPoint, out Vector3 farPoint)
        {
            var invP = projectionMatrix.inverse;
            var nx = vx * 2f - 1f;
            var ny = vy * 2f - 1f;
            var vNear = Project(Mul(invP, nx, ny, -1f, 1f));
            var vFar = Project(Mul(invP, nx, ny, 1f, 1f));
            var dz = vFar.z - vNear.z;
            var t = Math.Abs(dz) < 1e-20f ? 0f : (-depth - vNear.z) / dz;
            var view = vNear + (vFar - vNear) * t;
            var c2w = cameraToWorldMatrix;
            nearPoint = c2w.MultiplyPoint3x4(vNear);
            farPoint = c2w.MultiplyPoint3x4(vFar);
            return c2w.MultiplyPoint3x4(view);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return WorldToViewportCore(position);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportCore(position);
            return ViewportToScreenPoint(vp);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ViewportToWorldCore(position.x, position.y, position.z, out _, out _);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var vp = ScreenToViewportPoint(position);
            return ViewportToWorldCore(vp.x, vp.y, vp.z, out _, out _);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        // The ray starts on the near plane and runs through the given point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            ViewportToWorldCore(position.x, position.y, nearClipPlane, out var nearPoint, out var farPoint);
            return new Ray(nearPoint, MediaGeometry.Normalize(farPoint - nearPoint));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>
        /// The eye is ignored in these overloads, so a stereo camera projects as one mono camera,
        /// unlike the engine, which uses that eye's matrices.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            return WorldToScreenPoint(position);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            return ScreenToWorldPoint(position);
        }

        public Ray ScreenPointToRay(Vector3 pos, MonoOrStereoscopicEye eye)
        {
            return ScreenPointToRay(pos);
        }

        // Draws nothing: calls the render callbacks and clears the target as the clear flags say.
        public void Render()
        {
            var previous = current;
            current = this;
            try
            {
                onPreCull?.Invoke(this);
                onPreRender?.Invoke(this);
                // With Skybox the target is filled with backgroundColor, as no skybox is drawn,
                // and a camera without a target texture clears nothing at all.
                if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
                {
                    targetTexture.Fill(backgroundColor);
                }
                onPostRender?.Invoke(this);
            }
            finally
            {
                current = previous;
            }
        }

        /// <summary>
        /// The replacement shader and tag are ignored; this does exactly what Render does.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
            Render();
        }

        /// <summary>
        /// Empty here; the engine keeps the replacement shader for the camera's later renders until
        /// ResetReplacementShader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        public void ResetReplacementShader()
        {
        }

        /// <summary>
        /// The engine also copies the other camera's layer, which this stub leaves as it was.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null)
            {
                return;
            }
            fieldOfView = other.fieldOfView;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            eventMask = other.eventMask;
            rect = other.rect;
            targetTexture = other.targetTexture;
            targetDisplay = other.targetDisplay;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            useOcclusionCulling = other.useOcclusionCulling;
            depthTextureMode = other.depthTextureMode;
            _aspect = other._aspect;
            _projection = other._projection;
            _worldToCamera = other._worldToCamera;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// Buffers are only stored here; Render never runs them, while the engine executes them at
        /// the given camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!_commandBuffers.TryGetValue(evt, out var list))
            {
                list = new List<CommandBuffer>();
                _commandBuffers[evt] = list;
            }
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (_commandBuffers.TryGetValue(evt, out var list))
            {
                list.Remove(buffer);
            }
        }

        public void RemoveCommandBuffers(CameraEvent evt)
        {
            _commandBuffers.Remove(evt);
        }

        public void RemoveAllCommandBuffers()
        {
            _commandBuffers.Clear();
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return _commandBuffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
        }

        public int commandBufferCount
        {
            get
            {
                var n = 0;
                foreach (var list in _commandBuffers.Values)
                {
                    n += list.Count;
                }
                return n;
            }
        }

        public enum MonoOrStereoscopicEye
        {
            Left = 0,
            Right = 1,
            Mono = 2,
        }
    }
}
