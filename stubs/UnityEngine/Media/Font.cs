// Stand-in for the game engine (UnityEngine): fonts. OS fonts are listed from the machine's font
// folders; glyph metrics are estimated from the font size (no rasterizer runs).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;

        public int advance { get; set; }

        public int glyphWidth { get; set; }

        public int glyphHeight { get; set; }

        public int bearing { get; set; }

        public int minX => bearing;

        public int maxX => bearing + glyphWidth;

        public int minY { get; set; }

        public int maxY { get; set; }
    }

    public sealed class Font : Object
    {
        private readonly HashSet<char> _requested = new HashSet<char>();

        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public string[] fontNames { get; set; } = new string[0];

        public bool dynamic { get; private set; } = true;

        public int fontSize { get; private set; } = 16;

        public Material material { get; set; }

        public int lineHeight => (int)Math.Ceiling(fontSize * 1.15f);

        public int ascent => (int)Math.Ceiling(fontSize * 0.8f);

        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

        public static event Action<Font> textureRebuilt;

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return CreateDynamicFontFromOSFont(new[] { fontname }, size);
        }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : string.Empty)
            {
                fontNames = fontnames ?? new string[0],
                fontSize = size,
                dynamic = true,
            };
        }

        // Names of the font files in the system font folders, written as "Family Style"
        // (e.g. DejaVuSans-BoldOblique.ttf -> "DejaVuSans Bold Italic").
        public static string[] GetOSInstalledFontNames()
        {
            var names = new SortedSet<string>(StringComparer.Ordinal);
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var dirs = new[]
            {
                "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"),
                "/Library/Fonts", "/System/Library/Fonts", Path.Combine(home, "Library/Fonts"),
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
            };
            foreach (var dir in dirs)
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                {
                    continue;
                }
                IEnumerable<string> files;
                try
                {
                    files = Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var file in files)
                {
                    var ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == ".ttf" || ext == ".otf" || ext == ".ttc")
                    {
                        names.Add(NameFromFile(Path.GetFileNameWithoutExtension(file)));
                    }
                }
            }
            var result = new string[names.Count];
            names.CopyTo(result);
            return result;
        }

        private static string NameFromFile(string file)
        {
            var dash = file.LastIndexOf('-');
            if (dash <= 0)
            {
                return file;
            }
            var family = file.Substring(0, dash);
            var style = file.Substring(dash + 1);
            switch (style)
            {
                case "Regular":
                case "Book":
                case "Roman":
                    return family;
                case "BoldItalic":
                case "BoldOblique":
                    return family + " Bold Italic";
                case "Oblique":
                case "Italic":
                    return family + " Italic";
                default:
                    return family + " " + style;
            }
        }

        public bool HasCharacter(char c)
        {
            return !char.IsControl(c);
        }

        public void RequestCharactersInTexture(string characters)
        {
            RequestCharactersInTexture(characters, 0, FontStyle.Normal);
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
            RequestCharactersInTexture(characters, size, FontStyle.Normal);
        }

        /// <summary>
        /// Only the characters are recorded here: size and style are ignored and nothing is
        /// rasterized, so textureRebuilt is never raised, whereas Unity renders each character into
        /// the font texture at that size and style.
        /// </summary>
        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            if (characters == null)
            {
                return;
            }
            foreach (var c in characters)
            {
                _requested.Add(c);
            }
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            return GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            return GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        }

        // Advance widths are estimated from the character class and the size (bold is wider).
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            var s = size > 0 ? size : fontSize;
            info = new CharacterInfo { index = ch, size = s, style = style };
            if (!_requested.Contains(ch) || char.IsControl(ch))
            {
                return false;
            }
            float em;
            if (ch == ' ')
            {
                em = 0.28f;
            }
            else if ("il.,:;'|!`".IndexOf(ch) >= 0)
            {
                em = 0.28f;
            }
            else if ("fjtrI()[]{}".IndexOf(ch) >= 0)
            {
                em = 0.36f;
            }
            else if ("mwMW@".IndexOf(ch) >= 0)
            {
                em = 0.85f;
            }
            else if (ch > 0x2E80)
            {
                em = 1f;
            }
            else if (char.IsUpper(ch))
            {
                em = 0.66f;
            }
            else
            {
                em = 0.55f;
            }
            if (style == FontStyle.Bold || style == FontStyle.BoldAndItalic)
            {
                em *= 1.07f;
            }
            var advance = (int)Math.Round(em * s);
            info.advance = advance;
            info.glyphWidth = ch == ' ' ? 0 : Math.Max(1, advance - 1);
            info.glyphHeight = (int)Math.Round(s * 0.72f);
            info.maxY = info.glyphHeight;
            return true;
        }
    }
}
