/*
 * Tests that a remote .gif preview is downloaded and that its first frame is cached as a texture.
 * The test builds a two-frame GIF in memory and serves it once from a loopback HttpListener. It
 * then waits on WebTextureCache.GetOrDownload and checks the texture's size and pixel order, the
 * in-memory cache hit and the empty cache directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Common.Client.Default;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    // The back-end preview cache: a .gif preview is downloaded from a local HTTP listener and its
    // first frame becomes the cached texture.
    public class WebTextureCacheTests
    {
        [Fact]
        public void GifPreviewIsDownloadedAndItsFirstFrameCached()
        {
            // A fresh temporary directory per run keeps files from earlier runs out of the final
            // empty-directory check.
            var cacheDirectory = Directory.CreateTempSubdirectory("webtexturecache").FullName;
            try
            {
                // 2x2 picture, rows top-down: red, blue / green, white; a second frame all white.
                var gif = Gif(new byte[] { 0, 1, 2, 3 }, new byte[] { 3, 3, 3, 3 });
                using var server = new GifServer(gif);
                using var requestClient = new DefaultRequestClient();
                var cache = new WebTextureCache(new StudioPath.TemporaryCacheDirectory(cacheDirectory), requestClient, new FileSystemService());
                var url = server.BaseUrl + "/preview.gif";

                // The timed Wait makes a stalled download fail the test instead of hanging it.
                var task = cache.GetOrDownload(url).AsTask();
                Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "The download did not finish.");
                var texture = task.Result;

                Assert.NotNull(texture);
                Assert.Equal(2, texture.width);
                Assert.Equal(2, texture.height);
                // The second frame is all white, so these colours can only come from the first
                // frame.
                var pixels = texture.GetPixels32();
                // The texture keeps rows bottom-up: (0,0) is the lower left pixel.
                Assert.Equal(new Color32(0, 255, 0, 255), pixels[0]);
                Assert.Equal(new Color32(255, 255, 255, 255), pixels[1]);
                Assert.Equal(new Color32(255, 0, 0, 255), pixels[2]);
                Assert.Equal(new Color32(0, 0, 255, 255), pixels[3]);
                // A second lookup must return the same instance from memory, not a freshly decoded
                // copy.
                Assert.True(cache.TryGetFromCache(url, out var cached));
                Assert.Same(texture, cached);
                // Nothing may be left directly in the cache directory once the download has
                // finished.
                Assert.Empty(Directory.GetFiles(cacheDirectory));
            }
            finally
            {
                // The recursive delete runs even when an assertion fails.
                Directory.Delete(cacheDirectory, true);
            }
        }

        // GIF89a with a 4-colour table (red, blue, green, white), a loop-forever block and one full-size
        // frame per index list. The LZW data sends a clear code before every two pixels, so codes stay
        // three bits wide.
        private static byte[] Gif(params byte[][] frames)
        {
            var bytes = new List<byte>();
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
            bytes.AddRange(new byte[] { 2, 0, 2, 0, 0xF1, 0, 0 });
            bytes.AddRange(new byte[] { 255, 0, 0, 0, 0, 255, 0, 255, 0, 255, 255, 255 });
            bytes.AddRange(new byte[] { 0x21, 0xFF, 0x0B });
            bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
            bytes.AddRange(new byte[] { 3, 1, 0, 0, 0 });
            foreach (var frame in frames)
            {
                bytes.AddRange(new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0 });
                bytes.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0 });
                var codes = new List<int>();
                for (var i = 0; i < frame.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        codes.Add(4);
                    }
                    codes.Add(frame[i]);
                }
                // Code 5 is the end-of-information code that closes the frame's stream.
                codes.Add(5);
                var data = new List<byte>();
                int buffer = 0, bits = 0;
                foreach (var code in codes)
                {
                    // Codes are packed least significant bit first. For frame {0,1,2,3} the codes
                    // are 4,0,1,4,2,3,5, which is 21 bits and gives the bytes 68, 168 and 21.
                    buffer |= code << bits;
                    bits += 3;
                    while (bits >= 8)
                    {
                        data.Add((byte)(buffer & 0xFF));
                        buffer >>= 8;
                        bits -= 8;
                    }
                }
                // Leftover bits, 5 in the example above, are flushed as a final partial byte.
                if (bits > 0)
                {
                    data.Add((byte)buffer);
                }
                bytes.Add(2);
                // The data goes out as a single sub-block, so this holds only while a frame packs
                // into 255 bytes or fewer.
                bytes.Add((byte)data.Count);
                bytes.AddRange(data);
                // A zero-length sub-block ends the frame's image data.
                bytes.Add(0);
            }
            bytes.Add(0x3B);
            return bytes.ToArray();
        }

        private sealed class GifServer : IDisposable
        {
            private readonly HttpListener _listener;

            public string BaseUrl { get; }

            /// <summary>
            /// Only one request is ever answered, because the background task accepts a single
            /// context, writes the body with status 200 and closes the response.
            /// </summary>
            public GifServer(byte[] body)
            {
                _listener = Loopback.Listen(out var baseUrl);
                BaseUrl = baseUrl;
                Task.Run(async () =>
                {
                    var context = await _listener.GetContextAsync();
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "image/gif";
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                });
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
