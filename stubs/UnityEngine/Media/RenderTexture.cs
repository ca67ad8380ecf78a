// Stand-in for the game engine (UnityEngine): render textures. They keep their settings and a pixel
// buffer that clears and blits write into; nothing is drawn on a GPU.
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        BGRA32 = 20,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2,
    }

    public enum RenderTextureMemoryless
    {
        None = 0,
        Color = 1,
        Depth = 2,
        MSAA = 4,
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_temporaryFree = new List<RenderTexture>();
        private static RenderTexture s_active;
        private bool _created;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            AllocatePixels(width, height);
            this.depth = depth;
            this.format = format;
            this.readWrite = readWrite;
        }

        public RenderTexture(int width, int height, int depth, DefaultFormat format)
            : this(width, height, depth, format == DefaultFormat.HDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default)
        {
        }

        /// <summary>
        /// The GraphicsFormat argument is ignored in this stub and the texture always gets
        /// RenderTextureFormat.Default, unlike Unity, which creates the texture with the given
        /// graphics format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(RenderTexture textureToCopy)
            : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format, textureToCopy.readWrite)
        {
            antiAliasing = textureToCopy.antiAliasing;
            useMipMap = textureToCopy.useMipMap;
            autoGenerateMips = textureToCopy.autoGenerateMips;
        }

        public static RenderTexture active
        {
            get { return s_active; }
            set { s_active = value; }
        }

        public override int width
        {
            get { return base.width; }
            set
            {
                base.width = value;
                EnsurePixels();
            }
        }

        public override int height
        {
            get { return base.height; }
            set
            {
                base.height = value;
                EnsurePixels();
            }
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public RenderTextureReadWrite readWrite { get; private set; }

        public bool sRGB => readWrite == RenderTextureReadWrite.sRGB;

        public int antiAliasing { get; set; } = 1;

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool enableRandomWrite { get; set; }

        public int volumeDepth { get; set; } = 1;

        public RenderTextureMemoryless memorylessMode { get; set; }

        internal bool IsTemporary { get; set; }

        /// <summary>
        /// Always succeeds in this stub and returns true, unlike Unity, where Create can fail and
        /// return false.
        /// </summary>
        public bool Create()
        {
            EnsurePixels();
            _created = true;
            return true;
        }

        public bool IsCreated()
        {
            return _created;
        }

        public void Release()
        {
            _created = false;
            _pixels = new Color32[width * height];
        }

        /// <summary>
        /// Does nothing in this stub, so the pixel buffer keeps its old contents, unlike Unity,
        /// where discarded contents become undefined.
        /// </summary>
        public void DiscardContents()
        {
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
        }

        public void MarkRestoreExpected()
        {
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        }

        // Reuses a released temporary texture of the same description, as the engine's pool does.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (var i = 0; i < s_temporaryFree.Count; i++)
            {
                var rt = s_temporaryFree[i];
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format
                    && rt.readWrite == readWrite && rt.antiAliasing == antiAliasing)
                {
                    s_temporaryFree.RemoveAt(i);
                    return rt;
                }
            }
            var created = new RenderTexture(width, height, depthBuffer, format, readWrite);
            created.antiAliasing = antiAliasing;
            created.IsTemporary = true;
            created.Create();
            return created;
        }

        /// <summary>
        /// Freed textures stay in the static free list for the life of the program in this stub,
        /// unlike Unity's pool, which destroys temporaries left unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.IsTemporary || s_temporaryFree.Contains(temp))
            {
                return;
            }
            if (s_active == temp)
            {
                s_active = null;
            }
            s_temporaryFree.Add(temp);
        }

        // Fills the buffer with one colour (a clear of the colour target).
        internal void Fill(Color color)
        {
            var c = ToColor32(color);
            var pixels = EnsurePixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = c;
            }
        }
    }
}
