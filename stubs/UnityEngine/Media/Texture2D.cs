// Stand-in for the game engine (UnityEngine): Texture2D keeps its pixels in memory (rows bottom-up).
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D s_whiteTexture;
        private static Texture2D s_blackTexture;
        private static Texture2D s_grayTexture;
        private static Texture2D s_redTexture;

        private TextureFormat _format;
        private bool _mipChain;
        private bool _readable = true;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _format = textureFormat;
            _mipChain = mipChain;
            linearSpace = linear;
            AllocatePixels(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
            : this(width, height, textureFormat, mipCount != 1, linear)
        {
        }

        public Texture2D(int width, int height, DefaultFormat format, TextureCreationFlags flags)
            : this(width, height, format == DefaultFormat.HDR ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0, false)
        {
        }

        /// <summary>
        /// The GraphicsFormat argument is ignored here and the texture is always RGBA32, unlike
        /// Unity, which uses the given format.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0, false)
        {
        }

        public TextureFormat format => _format;

        public bool linearSpace { get; private set; }

        public override int mipmapCount
        {
            get
            {
                if (!_mipChain)
                {
                    return 1;
                }
                var count = 1;
                var size = Math.Max(width, height);
                while (size > 1)
                {
                    size >>= 1;
                    count++;
                }
                return count;
            }
        }

        public override bool isReadable => _readable;

        public bool alphaIsTransparency { get; set; }

        public static Texture2D whiteTexture => s_whiteTexture ?? (s_whiteTexture = MakeSolid("white", new Color32(255, 255, 255, 255)));

        public static Texture2D blackTexture => s_blackTexture ?? (s_blackTexture = MakeSolid("black", new Color32(0, 0, 0, 255)));

        public static Texture2D grayTexture => s_grayTexture ?? (s_grayTexture = MakeSolid("gray", new Color32(128, 128, 128, 255)));

        public static Texture2D redTexture => s_redTexture ?? (s_redTexture = MakeSolid("red", new Color32(255, 0, 0, 255)));

        private static Texture2D MakeSolid(string name, Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.name = name;
            var pixels = t.EnsurePixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = c;
            }
            return t;
        }

        private bool HasAlpha
        {
            get
            {
                switch (_format)
                {
                    case TextureFormat.RGB24:
                    case TextureFormat.RGB565:
                    case TextureFormat.DXT1:
                    case TextureFormat.R8:
                    case TextureFormat.R16:
                    case TextureFormat.RHalf:
                    case TextureFormat.RGHalf:
                    case TextureFormat.RFloat:
                    case TextureFormat.RGFloat:
                        return false;
                    default:
                        return true;
                }
            }
        }

        private Color32 Store(Color32 c)
        {
            if (_format == TextureFormat.Alpha8)
            {
                return new Color32(0, 0, 0, c.a);
            }
            if (!HasAlpha)
            {
                c.a = 255;
            }
            return c;
        }

        private void CheckReadable()
        {
            if (!_readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable.");
            }
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return ReadTexel(x, y);
        }

        /// <summary>
        /// Only one level is stored in this stub, so the mip level is ignored and level 0 is read;
        /// Unity reads the given mip level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel)
        {
            return GetPixel(x, y);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            return SampleBilinear(u, v);
        }

        public Color GetPixelBilinear(float u, float v, int mipLevel)
        {
            return GetPixelBilinear(u, v);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, width, height);
        }

        /// <summary>
        /// As with GetPixel, the mip level is ignored and the whole of level 0 is returned.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            var pixels = EnsurePixels();
            var result = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = ToColor(pixels[(y + j) * width + x + i]);
                }
            }
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            return GetPixels(x, y, blockWidth, blockHeight);
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            return (Color32[])EnsurePixels().Clone();
        }

        public Color32[] GetPixels32(int miplevel)
        {
            return GetPixels32();
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }
            EnsurePixels()[y * width + x] = Store(ToColor32(color));
        }

        public void SetPixel(int x, int y, Color color, int mipLevel)
        {
            // Writes to mip levels above 0 are dropped here, since only level 0 is stored; Unity
            // writes that level.
            if (mipLevel == 0)
            {
                SetPixel(x, y, color);
            }
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, width, height, colors);
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                SetPixels(colors);
            }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            var pixels = EnsurePixels();
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    pixels[(y + j) * width + x + i] = Store(ToColor32(colors[j * blockWidth + i]));
                }
            }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                SetPixels(x, y, blockWidth, blockHeight, colors);
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels32(0, 0, width, height, colors);
        }

        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                SetPixels32(colors);
            }
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            var pixels = EnsurePixels();
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    pixels[(y + j) * width + x + i] = Store(colors[j * blockWidth + i]);
                }
            }
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight + ") for a " + width + "x" + height + " texture");
            }
        }

        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps)
        {
            Apply(updateMipmaps, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // Apply only handles the non-readable flag here, with no GPU upload or mipmap rebuild
            // as Unity does, because reads use the in-memory pixels directly.
            if (makeNoLongerReadable)
            {
                _readable = false;
            }
        }

        public bool Reinitialize(int width, int height)
        {
            return Reinitialize(width, height, _format, _mipChain);
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            _format = format;
            _mipChain = hasMipMap;
            AllocatePixels(width, height);
            return true;
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            return Reinitialize(width, height, format, hasMipMap);
        }

        // Copies pixels of the active render texture (what the engine drew there; blank when nothing was).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            var rt = RenderTexture.active;
            var srcX = (int)source.x;
            var srcY = (int)source.y;
            var w = (int)source.width;
            var h = (int)source.height;
            var dst = EnsurePixels();
            Color32[] src = null;
            int srcW = 0, srcH = 0;
            if (rt != null)
            {
                src = rt.EnsurePixels();
                srcW = rt.width;
                srcH = rt.height;
            }
            else
            {
                srcW = Screen.width;
                srcH = Screen.height;
            }
            for (var j = 0; j < h; j++)
            {
                var sy = srcY + j;
                var dy = destY + j;
                if (dy < 0 || dy >= height || sy < 0 || sy >= srcH)
                {
                    continue;
                }
                for (var i = 0; i < w; i++)
                {
                    var sx = srcX + i;
                    var dx = destX + i;
                    if (dx < 0 || dx >= width || sx < 0 || sx >= srcW)
                    {
                        continue;
                    }
                    // With no active render texture Unity reads the screen back buffer; this stub
                    // has none and writes opaque black instead. recalculateMipMaps is ignored.
                    dst[dy * width + dx] = Store(src != null ? src[sy * srcW + sx] : new Color32(0, 0, 0, 255));
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            return ImageConversion.LoadImage(this, data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            return ImageConversion.LoadImage(this, data, markNonReadable);
        }

        public byte[] EncodeToPNG()
        {
            return ImageConversion.EncodeToPNG(this);
        }

        public byte[] EncodeToJPG()
        {
            return ImageConversion.EncodeToJPG(this);
        }

        public byte[] EncodeToJPG(int quality)
        {
            return ImageConversion.EncodeToJPG(this, quality);
        }

        public byte[] EncodeToTGA()
        {
            return ImageConversion.EncodeToTGA(this);
        }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            var pixels = EnsurePixels();
            // Always 4 bytes per pixel in RGBA order for level 0 here; Unity returns the data in
            // the texture's own format, including its mip levels.
            var bytes = new byte[pixels.Length * 4];
            for (var i = 0; i < pixels.Length; i++)
            {
                bytes[i * 4] = pixels[i].r;
                bytes[i * 4 + 1] = pixels[i].g;
                bytes[i * 4 + 2] = pixels[i].b;
                bytes[i * 4 + 3] = pixels[i].a;
            }
            return bytes;
        }

        public void LoadRawTextureData(byte[] data)
        {
            var pixels = EnsurePixels();
            // This stub expects 4 RGBA bytes per pixel whatever the format, while Unity reads the
            // data in the texture's own format.
            if (data == null || data.Length < pixels.Length * 4)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Store(new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]));
            }
        }

        /// <summary>
        /// An empty body here; Unity compresses the texture and changes its format.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        internal void SetLoadedImage(int w, int h, TextureFormat format, Color32[] pixels)
        {
            _format = format;
            AllocatePixels(w, h);
            for (var i = 0; i < pixels.Length && i < _pixels.Length; i++)
            {
                _pixels[i] = Store(pixels[i]);
            }
        }

        internal void MarkNonReadable()
        {
            _readable = false;
        }

        internal bool FormatHasAlpha => HasAlpha;
    }
}
