// Stand-in for UniGif (global class UniGif): decodes every frame of a GIF into a texture, as a coroutine
// that hands the frames, the loop count and the picture size to a callback. The decoding is done by the
// StbImageSharp package; each frame comes out whole (earlier frames composed under it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StbImageSharp;
using UnityEngine;

public static class UniGif
{
    // One decoded frame.
    public class GifTexture
    {
        public Texture2D m_texture2d;

        public GifTexture(Texture2D texture2d)
        {
            m_texture2d = texture2d;
        }
    }

    // callback(frames, loopCount, width, height): loopCount is the GIF's repeat count (0 = forever),
    // or -1 when the file names none (it plays once). Not a GIF, or broken: an error is logged and the
    // callback is not called.
    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback)
    {
        if (bytes == null || bytes.Length < 13 || Encoding.ASCII.GetString(bytes, 0, 3) != "GIF")
        {
            Debug.LogError("UniGif: the data is not a GIF image.");
            yield break;
        }
        var width = bytes[6] | (bytes[7] << 8);
        var height = bytes[8] | (bytes[9] << 8);
        var loopCount = ReadLoopCount(bytes);

        var frames = new List<GifTexture>();
        using (var stream = new MemoryStream(bytes, false))
        {
            IEnumerator<AnimatedFrameResult> decoder;
            try
            {
                decoder = ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha).GetEnumerator();
            }
            catch (Exception e)
            {
                Debug.LogError("UniGif: the GIF cannot be decoded: " + e.Message);
                yield break;
            }
            while (true)
            {
                AnimatedFrameResult frame;
                try
                {
                    if (!decoder.MoveNext())
                    {
                        break;
                    }
                    frame = decoder.Current;
                }
                catch (Exception e)
                {
                    Debug.LogError("UniGif: the GIF cannot be decoded: " + e.Message);
                    yield break;
                }
                frames.Add(new GifTexture(ToTexture(frame)));
                // One frame is decoded per step, so a long animation is spread over frames.
                yield return null;
            }
        }
        if (frames.Count == 0)
        {
            Debug.LogError("UniGif: the GIF holds no frame.");
            yield break;
        }
        callback?.Invoke(frames, loopCount, width, height);
    }

    // The decoded rows run top-down; a texture keeps them bottom-up.
    private static Texture2D ToTexture(ImageResult frame)
    {
        var w = frame.Width;
        var h = frame.Height;
        var src = frame.Data;
        var pixels = new Color32[w * h];
        for (var y = 0; y < h; y++)
        {
            var row = (h - 1 - y) * w * 4;
            for (var x = 0; x < w; x++)
            {
                var s = row + x * 4;
                pixels[y * w + x] = new Color32(src[s], src[s + 1], src[s + 2], src[s + 3]);
            }
        }
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }

    // The repeat count sits in the "NETSCAPE2.0" application extension: 21 FF 0B "NETSCAPE2.0" 03 01 lo hi.
    private static int ReadLoopCount(byte[] bytes)
    {
        var signature = Encoding.ASCII.GetBytes("NETSCAPE2.0");
        for (var i = 13; i + 3 + signature.Length + 4 < bytes.Length; i++)
        {
            if (bytes[i] != 0x21 || bytes[i + 1] != 0xFF || bytes[i + 2] != 0x0B)
            {
                continue;
            }
            var match = true;
            for (var k = 0; k < signature.Length && match; k++)
            {
                match = bytes[i + 3 + k] == signature[k];
            }
            var sub = i + 3 + signature.Length;
            if (match && bytes[sub] == 0x03 && bytes[sub + 1] == 0x01)
            {
                return bytes[sub + 2] | (bytes[sub + 3] << 8);
            }
        }
        return -1;
    }
}
