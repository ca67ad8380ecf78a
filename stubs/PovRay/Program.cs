// Stand-in for the POV-Ray renderer program (pvengine64.exe on Windows, povray on the Mac): it is
// started with "/EXIT <ini>" (or just "<ini>"), reads the scene's .ini (Width, Height,
// Output_File_Type, Output_Alpha, Input_File_Name, Output_File_Name; names relative to the
// working directory) and writes the output image at that size and format. It draws nothing: the
// image is blank (white, or transparent when Output_Alpha is on).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PovRay
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var iniPath = args.LastOrDefault(File.Exists);
            if (iniPath == null || !File.Exists(iniPath))
            {
                Console.Error.WriteLine($"povray stand-in: no .ini file given ({string.Join(" ", args)})");
                return 2;
            }
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(iniPath))
            {
                var equals = line.IndexOf('=');
                if (equals > 0)
                {
                    settings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Trim('"');
                }
            }
            var input = FilePath(settings, "Input_File_Name");
            if (input == null || !File.Exists(input))
            {
                Console.Error.WriteLine($"povray stand-in: scene file not found: {input}");
                return 2;
            }
            var output = FilePath(settings, "Output_File_Name") ?? Path.ChangeExtension(input, ".png");
            var (width, height) = BlankImage.Size(settings, "Width", "Height");
            var alpha = settings.GetValueOrDefault("Output_Alpha", "false").Equals("true", StringComparison.OrdinalIgnoreCase);
            var format = settings.GetValueOrDefault("Output_File_Type", "N8").ToUpperInvariant() switch { "J" => "jpg", "B" => "bmp", _ => "png" };
            BlankImage.Write(output, BlankImage.Pixels(width, height, alpha), width, height, format);
            Console.WriteLine($"povray stand-in: {input} -> {output} ({width}x{height}{(alpha ? ", transparent" : "")})");
            return 0;
        }

        /// <summary>A file named in the .ini, in this machine's separators, relative to the working directory.</summary>
        private static string FilePath(Dictionary<string, string> settings, string key)
        {
            return settings.TryGetValue(key, out var value) && value.Length > 0
                ? Path.GetFullPath(value.Replace('\\', Path.DirectorySeparatorChar))
                : null;
        }
    }
}
