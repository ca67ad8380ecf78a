// Stand-in for the game engine (UnityEngine): textures. Pixels are kept in memory; no GPU is used.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public class Texture : Object
    {
        private int _width;
        private int _height;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>
        /// wrapModeU and wrapModeV share one wrapMode in this stub, so setting either changes both
        /// axes; in Unity each sets only its own axis.
        /// </summary>
        public TextureWrapMode wrapModeU { get { return wrapMode; } set { wrapMode = value; } }

        public TextureWrapMode wrapModeV { get { return wrapMode; } set { wrapMode = value; } }

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }

        public virtual int mipmapCount => 1;

        public virtual bool isReadable => true;

        public Vector2 texelSize => new Vector2(_width == 0 ? 0f : 1f / _width, _height == 0 ? 0f : 1f / _height);

        public IntPtr GetNativeTexturePtr()
        {
            // Always a zero pointer in this stub, since no GPU texture exists; in Unity this is
            // the native graphics-API handle.
            return IntPtr.Zero;
        }

        // Pixel store shared by Texture2D and RenderTexture: rows bottom-up, as the engine keeps them.
        internal Color32[] _pixels = new Color32[0];

        // Instantiate gives the copy its own pixels.
        internal override Object CloneObject()
        {
            var copy = (Texture)base.CloneObject();
            copy._pixels = (Color32[])_pixels.Clone();
            return copy;
        }

        internal void AllocatePixels(int w, int h)
        {
            _width = Math.Max(0, w);
            _height = Math.Max(0, h);
            _pixels = new Color32[_width * _height];
        }

        internal Color32[] EnsurePixels()
        {
            if (_pixels.Length != _width * _height)
            {
                _pixels = new Color32[_width * _height];
            }
            return _pixels;
        }

        internal int WrapIndex(int i, int size)
        {
            if (size <= 0)
            {
                return 0;
            }
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat:
                    i %= size;
                    return i < 0 ? i + size : i;
                case TextureWrapMode.Mirror:
                {
                    var period = size * 2;
                    var m = i % period;
                    if (m < 0)
                    {
                        m += period;
                    }
                    return m < size ? m : period - 1 - m;
                }
                default:
                    return i < 0 ? 0 : (i >= size ? size - 1 : i);
            }
        }

        internal Color ReadTexel(int x, int y)
        {
            var pixels = EnsurePixels();
            if (_width == 0 || _height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return ToColor(pixels[WrapIndex(y, _height) * _width + WrapIndex(x, _width)]);
        }

        // Samples with bilinear filtering at normalized coordinates (texel centres at (i + 0.5) / size).
        internal Color SampleBilinear(float u, float v)
        {
            var fx = u * _width - 0.5f;
            var fy = v * _height - 0.5f;
            var x0 = (int)Math.Floor(fx);
            var y0 = (int)Math.Floor(fy);
            var tx = fx - x0;
            var ty = fy - y0;
            var c00 = ReadTexel(x0, y0);
            var c10 = ReadTexel(x0 + 1, y0);
            var c01 = ReadTexel(x0, y0 + 1);
            var c11 = ReadTexel(x0 + 1, y0 + 1);
            return LerpColor(LerpColor(c00, c10, tx), LerpColor(c01, c11, tx), ty);
        }

        internal Color SamplePoint(float u, float v)
        {
            return ReadTexel((int)Math.Floor(u * _width), (int)Math.Floor(v * _height));
        }

        internal static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        internal static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        internal static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        internal static byte ToByte(float f)
        {
            if (f <= 0f || float.IsNaN(f))
            {
                return 0;
            }
            if (f >= 1f)
            {
                return 255;
            }
            return (byte)Math.Round(f * 255f);
        }

        // Copies the source texture into this one, scaled to this size, as a blit would.
        internal void BlitFrom(Texture source)
        {
            var dst = EnsurePixels();
            if (source == null || source._width == 0 || source._height == 0)
            {
                return;
            }
            var point = source.filterMode == FilterMode.Point;
            for (var y = 0; y < _height; y++)
            {
                var v = (y + 0.5f) / _height;
                for (var x = 0; x < _width; x++)
                {
                    var u = (x + 0.5f) / _width;
                    dst[y * _width + x] = ToColor32(point ? source.SamplePoint(u, v) : source.SampleBilinear(u, v));
                }
            }
        }
    }
}
