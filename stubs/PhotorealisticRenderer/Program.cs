// Stand-in for the photorealistic renderer program (eyesight.exe on Windows, eyesight.app on the
// Mac). It reads the options the program passes (--daefile, --output, --width, --height,
// --device, --transparent, --animation, --frame-end, --fps, --anim-format, ...; the settings
// files after them) and writes the output at the asked size: one image in the output's format
// (.png, .jpg, .bmp), for an animation the numbered frames beside the output (PNG), one GIF of
// all frames, or else one image in the output's format. It draws nothing: the images are blank (white, or transparent when asked).
// Exit codes as the program reads them: 0 done, 2 error (no scene file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PhotorealisticRenderer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                {
                    var hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
                    options[args[i].Substring(2)] = hasValue && !IsFlag(args[i]) ? args[++i] : "";
                }
            }
            if (!options.TryGetValue("daefile", out var scene) || !File.Exists(scene) || !options.TryGetValue("output", out var output))
            {
                Console.Error.WriteLine($"renderer stand-in: no scene file or output ({string.Join(" ", args)})");
                return 2;
            }
            var (width, height) = BlankImage.Size(options, "width", "height");
            var transparent = options.ContainsKey("transparent");
            var pixels = BlankImage.Pixels(width, height, transparent);
            var frames = options.ContainsKey("animation") ? int.Parse(options.GetValueOrDefault("frame-end", "1"), CultureInfo.InvariantCulture) : 0;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
            if (frames > 0 && options.ContainsKey("anim-format"))
            {
                var fps = float.Parse(options.GetValueOrDefault("fps", "10"), CultureInfo.InvariantCulture);
                File.WriteAllBytes(output, BlankGif(width, height, frames, (int)Math.Round(100 / Math.Max(fps, 1))));
            }
            else if (frames > 0 && Path.GetExtension(output).Equals(".png", StringComparison.OrdinalIgnoreCase))
            {
                // The frames are numbered after the output's name: model.png gives model1.png, model2.png, ...
                for (var frame = 1; frame <= frames; frame++)
                {
                    var framePath = Path.Combine(Path.GetDirectoryName(output), Path.GetFileNameWithoutExtension(output) + frame + Path.GetExtension(output));
                    WriteImage(framePath, pixels, width, height);
                }
            }
            else
            {
                WriteImage(output, pixels, width, height);
            }
            Console.WriteLine($"renderer stand-in: {scene} -> {output} ({width}x{height}, device {options.GetValueOrDefault("device", "CPU")}" +
                              $"{(transparent ? ", transparent" : "")}{(frames > 0 ? $", {frames} frames" : "")})");
            return 0;
        }

        /// <summary>Options that take no value.</summary>
        private static bool IsFlag(string option)
        {
            return option is "--autoexit" or "--dae-overlap-tolerant" or "--background" or "--animation" or "--shadow-ground" or
                "--transparent" or "--defaultlight" or "--alpha-adjust";
        }

        private static void WriteImage(string path, byte[] pixels, int width, int height)
        {
            BlankImage.Write(path, pixels, width, height, Path.GetExtension(path).ToLowerInvariant().TrimStart('.'));
        }

        /// <summary>
        /// A looping GIF of blank white frames. The pixels are LZW codes of 3 bits (two colours),
        /// with a clear code before every two pixels so the code size never grows.
        /// </summary>
        private static byte[] BlankGif(int width, int height, int frames, int delay)
        {
            var gif = new List<byte>();
            gif.AddRange("GIF89a"u8.ToArray());
            gif.AddRange(new[] { (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), (byte)0x80, (byte)0, (byte)0 });
            gif.AddRange(new byte[] { 255, 255, 255, 0, 0, 0 });
            gif.AddRange(new byte[] { 0x21, 0xFF, 11 });
            gif.AddRange("NETSCAPE2.0"u8.ToArray());
            gif.AddRange(new byte[] { 3, 1, 0, 0, 0 });
            for (var frame = 0; frame < frames; frame++)
            {
                gif.AddRange(new byte[] { 0x21, 0xF9, 4, 0, (byte)delay, (byte)(delay >> 8), 0, 0 });
                gif.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), 0, 2 });
                var data = new List<byte>();
                int bits = 0, bitCount = 0;
                void Code(int code)
                {
                    bits |= code << bitCount;
                    for (bitCount += 3; bitCount >= 8; bitCount -= 8, bits >>= 8)
                    {
                        data.Add((byte)bits);
                    }
                }
                for (var pixel = 0; pixel < width * height; pixel++)
                {
                    if (pixel % 2 == 0)
                    {
                        Code(4);
                    }
                    Code(0);
                }
                Code(5);
                if (bitCount > 0)
                {
                    data.Add((byte)bits);
                }
                for (var start = 0; start < data.Count; start += 255)
                {
                    var length = Math.Min(255, data.Count - start);
                    gif.Add((byte)length);
                    gif.AddRange(data.GetRange(start, length));
                }
                gif.Add(0);
            }
            gif.Add(0x3B);
            return gif.ToArray();
        }
    }
}
