// Stand-in for the NGUI asset's NGUIText, written from the program's calls: the shared text settings a label
// loads (UILabel.UpdateNGUIText) and text measuring. Every glyph has the same width (half the font size) and a
// line is the font size high, so sizes are computed, not drawn.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
        Justified,
    }

    public static int fontSize = 16;
    public static float fontScale = 1f;
    public static float pixelDensity = 1f;
    public static FontStyle fontStyle = FontStyle.Normal;
    public static Alignment alignment = Alignment.Left;
    public static Color tint = Color.white;
    public static int rectWidth = 1000000;
    public static int rectHeight = 1000000;
    public static int regionWidth = 1000000;
    public static int regionHeight = 1000000;
    public static int maxLines;
    public static bool encoding;
    public static float spacingX;
    public static float spacingY;

    public static int finalSize;
    public static float finalSpacingX;
    public static float finalLineHeight;

    private static readonly Regex s_Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|/url|url=[^\]]*)\]");

    /// <summary>Recomputes the final values from the settings.</summary>
    public static void Update()
    {
        finalSize = Mathf.RoundToInt(fontSize / pixelDensity);
        finalSpacingX = spacingX * fontScale;
        finalLineHeight = (finalSize + spacingY) * fontScale;
    }

    /// <summary>The width of one glyph and the spacing after it.</summary>
    public static float GlyphAdvance => finalSize * 0.5f * fontScale + finalSpacingX;

    /// <summary>The text without its markup ([ff0000], [b], [url=...], ...) when encoding is on.</summary>
    public static string StripSymbols(string text) => text == null ? "" : encoding ? s_Symbols.Replace(text, "") : text;

    /// <summary>The width of one line of (already stripped) text.</summary>
    public static float LineWidth(string line) => line.Length == 0 ? 0f : line.Length * GlyphAdvance - finalSpacingX;

    /// <summary>Width of the widest line and height of all lines of the text as it is (its own line breaks only).</summary>
    public static Vector2 CalculatePrintedSize(string text) => CalculatePrintedSize(text, true);

    /// <summary>As above; with <paramref name="update"/> false the final values from the last Update (UILabel.UpdateNGUIText) are used.</summary>
    public static Vector2 CalculatePrintedSize(string text, bool update)
    {
        if (update) Update();
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        var lines = StripSymbols(text).Split('\n');
        var width = 0f;
        foreach (var line in lines) width = Mathf.Max(width, LineWidth(line));
        var height = lines.Length * finalLineHeight - spacingY * fontScale;
        return new Vector2(width, height);
    }

    /// <summary>How many characters must be dropped from the start of the text so that the rest fits in rectWidth.</summary>
    public static int CalculateOffsetToFit(string text)
    {
        Update();
        if (string.IsNullOrEmpty(text) || rectWidth < 1) return 0;
        var stripped = StripSymbols(text);
        var advance = GlyphAdvance;
        if (advance <= 0f) return 0;
        var fits = Mathf.FloorToInt((rectWidth + finalSpacingX) / advance);
        return Mathf.Max(0, stripped.Length - fits);
    }

    /// <summary>Breaks the text into lines no wider than regionWidth (at spaces where it can), at most maxLines of them
    /// and no more than fit in regionHeight. Returns false when some text did not fit.</summary>
    public static bool WrapText(string text, out string finalText)
    {
        Update();
        var lines = new List<string>();
        var fitsAll = true;
        var advance = GlyphAdvance;
        var perLine = advance > 0f ? Mathf.Max(1, Mathf.FloorToInt((regionWidth + finalSpacingX) / advance)) : int.MaxValue;
        var lineLimit = maxLines > 0 ? maxLines : int.MaxValue;
        if (finalLineHeight > 0f && regionHeight < 1000000)
        {
            lineLimit = Mathf.Min(lineLimit, Mathf.Max(1, Mathf.FloorToInt((regionHeight + spacingY * fontScale) / finalLineHeight)));
        }
        foreach (var paragraph in StripSymbols(text).Split('\n'))
        {
            var rest = paragraph;
            do
            {
                if (rest.Length <= perLine)
                {
                    lines.Add(rest);
                    break;
                }
                var cut = rest.LastIndexOf(' ', perLine);
                if (cut <= 0) cut = perLine;
                lines.Add(rest.Substring(0, cut).TrimEnd());
                rest = rest.Substring(cut).TrimStart(' ');
            }
            while (rest.Length > 0);
        }
        if (lines.Count > lineLimit)
        {
            lines.RemoveRange(lineLimit, lines.Count - lineLimit);
            fitsAll = false;
        }
        var sb = new StringBuilder();
        for (var i = 0; i < lines.Count; i++)
        {
            if (i > 0) sb.Append('\n');
            sb.Append(lines[i]);
        }
        finalText = sb.ToString();
        return fitsAll;
    }
}
