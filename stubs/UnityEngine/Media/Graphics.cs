// Stand-in for the game engine (UnityEngine): Graphics, GL and Gizmos. Copies between textures are
// real (Blit without a material, CopyTexture); drawing calls draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static RenderTexture activeColorBuffer => RenderTexture.active;

        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, (Material)null, -1);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest, mat, -1);
        }

        // Without a material the source is copied, scaled to the destination (filtered as the
        // source's filter mode says). A material's shader cannot run here, so the copy is plain.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            var target = dest != null ? dest : RenderTexture.active;
            if (target == null || source == null || ReferenceEquals(source, target))
            {
                return;
            }
            target.BlitFrom(source);
        }

        /// <summary>
        /// scale and offset are ignored and a plain scaled copy is made, unlike Unity, which
        /// applies them to the source texture coordinates.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            Blit(source, dest);
        }

        public static void Blit(Texture source, Material mat)
        {
            Blit(source, (RenderTexture)null, mat, -1);
        }

        public static void Blit(Texture source, Material mat, int pass)
        {
            Blit(source, (RenderTexture)null, mat, pass);
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null)
            {
                return;
            }
            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.width + "x" + src.height + " dst " + dst.width + "x" + dst.height + ")");
                return;
            }
            CopyTexture(src, 0, 0, 0, 0, src.width, src.height, dst, 0, 0, 0, 0);
        }

        /// <summary>
        /// The element and mip arguments here and in the region overload are ignored, so mip 0 of
        /// the whole texture is always used. Unity instead copies the named slice and mip level.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            CopyTexture(src, srcElement, srcMip, 0, 0, src.width, src.height, dst, dstElement, dstMip, 0, 0);
        }

        // Copies a region of pixels (rows bottom-up in both textures).
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src == null || dst == null)
            {
                return;
            }
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height
                || dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with a region outside the source or destination texture.");
                return;
            }
            var s = src.EnsurePixels();
            var d = dst.EnsurePixels();
            for (var y = 0; y < srcHeight; y++)
            {
                System.Array.Copy(s, (srcY + y) * src.width + srcX, d, (dstY + y) * dst.width + dstX, srcWidth);
            }
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows = true, bool useLightProbes = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static bool sRGBWrite { get; set; }

        public static bool invertCulling { get; set; }

        public static bool wireframe { get; set; }

        // Clears the active render texture's colour to the given colour.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        /// <summary>
        /// Only the colour is cleared: clearDepth and depth have no effect, and clearColor with no
        /// active render texture does nothing.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null)
            {
                RenderTexture.active.Fill(backgroundColor);
            }
        }

        public static void ClearWithSkybox(bool clearDepth, Camera camera)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void LoadIdentity()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void LoadProjectionMatrix(Matrix4x4 mat)
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }

        public static void Viewport(Rect pixelRect)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Color(Color c)
        {
        }

        public static void TexCoord(Vector3 v)
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void Flush()
        {
        }

        public static void IssuePluginEvent(System.IntPtr callback, int eventID)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawRay(Ray r)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }
    }
}
