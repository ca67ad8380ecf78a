// Stand-in for the game engine (UnityEngine): PNG/JPG/TGA encoding and decoding of textures,
// done by the StbImageSharp (decode) and StbImageWriteSharp (encode) packages.
using System;
using System.IO;
using ReadComponents = StbImageSharp.ColorComponents;
using WriteComponents = StbImageWriteSharp.ColorComponents;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        // Decodes PNG or JPG data into the texture, which takes the image's size (PNG -> RGBA32, JPG -> RGB24).
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
            {
                return false;
            }
            var w = image.Width;
            var h = image.Height;
            var pixels = new Color32[w * h];
            var src = image.Data;
            // The decoded rows run top-down; the texture keeps them bottom-up.
            for (var y = 0; y < h; y++)
            {
                var srcRow = (h - 1 - y) * w * 4;
                for (var x = 0; x < w; x++)
                {
                    var s = srcRow + x * 4;
                    pixels[y * w + x] = new Color32(src[s], src[s + 1], src[s + 2], src[s + 3]);
                }
            }
            // Anything whose first two bytes are not FF D8 is stored as RGBA32. That includes
            // other formats StbImageSharp can decode, such as BMP, TGA or GIF, which Unity's
            // LoadImage does not accept.
            var isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            tex.SetLoadedImage(w, h, isJpg ? TextureFormat.RGB24 : TextureFormat.RGBA32, pixels);
            if (markNonReadable)
            {
                tex.MarkNonReadable();
            }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return Encode(tex, (bytes, w, h, comp, stream) => new StbImageWriteSharp.ImageWriter().WritePng(bytes, w, h, comp, stream));
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToJPG(tex, 75);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            // Passing false for allowAlpha makes JPG output always three channels.
            return Encode(tex, (bytes, w, h, comp, stream) => new StbImageWriteSharp.ImageWriter().WriteJpg(bytes, w, h, comp, stream, quality), false);
        }

        public static byte[] EncodeToTGA(this Texture2D tex)
        {
            return Encode(tex, (bytes, w, h, comp, stream) => new StbImageWriteSharp.ImageWriter().WriteTga(bytes, w, h, comp, stream));
        }

        private static byte[] Encode(Texture2D tex, Action<byte[], int, int, WriteComponents, Stream> write, bool allowAlpha = true)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            var w = tex.width;
            var h = tex.height;
            if (w == 0 || h == 0)
            {
                return null;
            }
            var alpha = allowAlpha && tex.FormatHasAlpha;
            var channels = alpha ? 4 : 3;
            var pixels = tex.EnsurePixels();
            var bytes = new byte[w * h * channels];
            // The texture keeps rows bottom-up; image files store them top-down.
            for (var y = 0; y < h; y++)
            {
                var dstRow = (h - 1 - y) * w * channels;
                for (var x = 0; x < w; x++)
                {
                    var c = pixels[y * w + x];
                    var d = dstRow + x * channels;
                    bytes[d] = c.r;
                    bytes[d + 1] = c.g;
                    bytes[d + 2] = c.b;
                    if (alpha)
                    {
                        bytes[d + 3] = c.a;
                    }
                }
            }
            using (var stream = new MemoryStream())
            {
                write(bytes, w, h, alpha ? WriteComponents.RedGreenBlueAlpha : WriteComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }
}
