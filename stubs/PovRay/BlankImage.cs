// Shared by the two renderer stand-ins (stubs/PovRay, and stubs/PhotorealisticRenderer, which
// compiles this file too): the asked size read from the options they were given, and the blank
// image they write in place of a drawing (white, or transparent), in the asked format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StbImageWriteSharp;

public static class BlankImage
{
    /// <summary>The width and height options (800 x 600 when not given).</summary>
    public static (int Width, int Height) Size(IReadOnlyDictionary<string, string> options, string widthKey, string heightKey)
    {
        return (int.Parse(options.GetValueOrDefault(widthKey, "800"), CultureInfo.InvariantCulture),
            int.Parse(options.GetValueOrDefault(heightKey, "600"), CultureInfo.InvariantCulture));
    }

    public static byte[] Pixels(int width, int height, bool transparent)
    {
        var pixels = new byte[width * height * 4];
        Array.Fill(pixels, transparent ? (byte)0 : (byte)255);
        return pixels;
    }

    /// <summary>Writes the pixels as a JPEG ("jpg"), a BMP ("bmp") or else a PNG.</summary>
    public static void Write(string path, byte[] pixels, int width, int height, string format)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        using var stream = File.Create(path);
        var writer = new ImageWriter();
        switch (format)
        {
            case "jpg":
                writer.WriteJpg(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream, 90);
                break;
            case "bmp":
                writer.WriteBmp(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
                break;
            default:
                writer.WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
                break;
        }
    }
}
