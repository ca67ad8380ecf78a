/*
 * Builds a catalogue of installed OS fonts by splitting each name into family and style by its
 * suffix. It then resolves a family, style and size to a Font, first from a "Font/" resource and
 * otherwise from a dynamic OS font, caching both kinds. Zenject's Initialize fills the catalogue,
 * and lookups depend on it: the getters index the dictionaries directly and throw
 * KeyNotFoundException for unknown families. ChangeFontForLabel and GetFont share the same two
 * caches, and GetTextWidth measures text through GetFont.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Script.InstructionMaker;

public class Ins_FontManager : Zenject.IInitializable, IFontManager
{
    private List<string> m_fontFamilyList = new List<string>();
    private Dictionary<string, List<FontStyle>> m_fontStylesPerFamily = new Dictionary<string, List<FontStyle>>();
    /// <summary>
    /// Maps a (family, style) pair back to the full OS name, e.g. ("Arial", Bold) to "Arial Bold",
    /// which CreateDynamicFontFromOSFont needs.
    /// </summary>
    private Dictionary<KeyValuePair<string, FontStyle>, string> m_fontNamePerFamilyAndStyle = new Dictionary<KeyValuePair<string, FontStyle>, string>();
    
    public void Initialize()
    {
        LoadFontLists();
    }

    /// <summary>
    /// If PointsPerInch were 72 and PaperSize_PPI 96, a 12 pt size would give 12 * 96 / 72 = 16
    /// pixels, rounded to the nearest integer.
    /// </summary>
    public static int ConvertFontSizePointsToPixels(float points)
    {
        float pointsPerInch = Ins_StyleHelper.LengthUnit.PointsPerInch;
        float pixelsPerInch = Ins_StyleHelper.LengthUnit.PaperSize_PPI;

        return Mathf.RoundToInt(points * pixelsPerInch / pointsPerInch);
    }

    public List<string> FontFamilyList
    {
        get { return m_fontFamilyList; }
    }

    public List<FontStyle> GetFontStyles(string fontFamily)
    {
        return m_fontStylesPerFamily[fontFamily];
    }

    public FontStyle GetFirstFontStyle(string fontFamily)
    {
        // Lists made by LoadFontLists always start with one style, so index 0 exists for any
        // loaded family.
        return m_fontStylesPerFamily[fontFamily][0];
    }

    public string GetFontName(string fontFamily, FontStyle fontStyle)
    {
        return m_fontNamePerFamilyAndStyle[new KeyValuePair<string, FontStyle>(fontFamily, fontStyle)];
    }
    
    /// <summary>
    /// Keyed by family name; a failed Resources.Load is stored as null so it is not retried. The
    /// dynamic cache is keyed by "&lt;OS font name&gt;_&lt;size&gt;".
    /// </summary>
    Dictionary<string, Font> cachedFontdic;
    Dictionary<string, Font> cachedDynamicFontdic;
    /// <summary>
    /// When a bundled resource font exists, only ambigiousFont is set and the method returns,
    /// leaving fontSize and fontStyle as they were.
    /// </summary>
    public void ChangeFontForLabel(UILabel label, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        if (string.IsNullOrEmpty(fontFamily)) return;

        if (cachedFontdic == null)
        {
            cachedFontdic = new Dictionary<string, Font>();
        }
        Font cachedFont = null;
        if (!cachedFontdic.TryGetValue(fontFamily, out cachedFont))
        {
            cachedFont = Resources.Load("Font/" + fontFamily) as Font;
            cachedFontdic.Add(fontFamily, cachedFont);
        }

        if (cachedFont != null)
        {
            label.ambigiousFont = cachedFont;
            return;
        }
        else
        {
            if (cachedDynamicFontdic == null)
            {
                cachedDynamicFontdic = new Dictionary<string, Font>();
            }

            List<FontStyle> availStyles;
            // An unknown family falls back to "Arial", then to the first catalogued family; with
            // an empty catalogue Keys.First throws InvalidOperationException.
            if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles))
            {
                fontFamily = "Arial";
                if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles))
                {
                    fontFamily = m_fontStylesPerFamily.Keys.First();
                    m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles);
                }
            }
            // A missing style falls back to the family's first listed style: asking Italic of a
            // family with Normal and Bold gives Normal.
            if (!availStyles.Contains(fontStyle))
            {
                if (availStyles.Count > 0)
                {
                    fontStyle = availStyles[0];
                }
                else
                {
                    label.fontSize = fontSize;
                    label.Invalidate(true);
                    return;
                }
            }

            // The size is part of the key because each dynamic font is created for one size, e.g.
            // "Arial Bold_16".
            string fontID = GetFontName(fontFamily, fontStyle) + "_" + fontSize;

            if (!cachedDynamicFontdic.TryGetValue(fontID, out cachedFont))
            {
                cachedFont = Font.CreateDynamicFontFromOSFont(GetFontName(fontFamily, fontStyle), fontSize);
                cachedDynamicFontdic.Add(fontID, cachedFont);
            }
            label.ambigiousFont = cachedFont;

            label.fontStyle = fontStyle;
        }
        label.fontSize = fontSize;

        label.Invalidate(true);
    }

    /// <summary>
    /// Uses the same lookup and fallbacks as ChangeFontForLabel, but returns null rather than
    /// leaving a label unchanged.
    /// </summary>
    public Font GetFont(string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        if (string.IsNullOrEmpty(fontFamily)) { return null; }

        if (cachedFontdic == null)
        {
            cachedFontdic = new Dictionary<string, Font>();
        }
        Font cachedFont = null;
        if (!cachedFontdic.TryGetValue(fontFamily, out cachedFont))
        {
            cachedFont = Resources.Load("Font/" + fontFamily) as Font;
            cachedFontdic.Add(fontFamily, cachedFont);
        }

        if (cachedFont == null)
        {
            if (cachedDynamicFontdic == null)
            {
                cachedDynamicFontdic = new Dictionary<string, Font>();
            }

            List<FontStyle> availStyles;
            if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles))
            {
                fontFamily = "Arial";
                if (!m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles))
                {
                    fontFamily = m_fontStylesPerFamily.Keys.First();
                    m_fontStylesPerFamily.TryGetValue(fontFamily, out availStyles);
                }
            }
            if (!availStyles.Contains(fontStyle))
            {
                if (availStyles.Count > 0)
                {
                    fontStyle = availStyles[0];
                }
                else
                {
                    return null;
                }
            }
            string fontID = GetFontName(fontFamily, fontStyle) + "_" + fontSize;
            if (!cachedDynamicFontdic.TryGetValue(fontID, out cachedFont))
            {
                cachedFont = Font.CreateDynamicFontFromOSFont(GetFontName(fontFamily, fontStyle), fontSize);
                cachedDynamicFontdic.Add(fontID, cachedFont);
            }
        }
        
        return cachedFont;
    }

    /// <summary>
    /// The width is the widest line's summed glyph advances in pixels; for "ab\ncde" it is the
    /// larger of the two lines' sums. An unresolvable font gives 0.
    /// </summary>
    public int GetTextWidth(string text, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        Font font = GetFont(fontFamily, fontStyle, fontSize);

        if (font == null) { return 0; }

        var lines = text.Split('\n');

        int textWidth = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            int lineWidth = 0;
            // Glyphs must be in the font texture before GetCharacterInfo can report their
            // advances.
            font.RequestCharactersInTexture(lines[i], fontSize, fontStyle);
            for (int j = 0; j < lines[i].Length; ++j)
            {
                CharacterInfo temp;
                font.GetCharacterInfo(lines[i][j], out temp, fontSize, fontStyle);
                lineWidth += temp.advance;
            }
            textWidth = Mathf.Max(textWidth, lineWidth);
        }
        return textWidth;
    }

    /// <summary>
    /// Suffix order matters: "Arial Bold Italic" gives family "Arial" with BoldAndItalic. If "
    /// Italic" were tested first it would give family "Arial Bold". Names starting with "." are
    /// skipped.
    /// </summary>
    public void LoadFontLists()
    {
        string[] installedFonts = Font.GetOSInstalledFontNames();
        for (int i = 0; i < installedFonts.Length; i++)
        {
            if (installedFonts[i].StartsWith(".")) { continue; }

            string name = installedFonts[i];
            string family;
            FontStyle style;
            if (name.EndsWith(" Bold Italic"))
            {
                style = FontStyle.BoldAndItalic;
                family = name.Substring(0, name.Length - " Bold Italic".Length);
            }
            else if (name.EndsWith(" Bold"))
            {
                style = FontStyle.Bold;
                family = name.Substring(0, name.Length - " Bold".Length);
            }
            else if (name.EndsWith(" Italic"))
            {
                style = FontStyle.Italic;
                family = name.Substring(0, name.Length - " Italic".Length);
            }
            else
            {
                style = FontStyle.Normal;
                family = name;
            }

            // A repeated name overwrites the entry, and running this method again appends every
            // style a second time to each family's list.
            m_fontNamePerFamilyAndStyle[new KeyValuePair<string, FontStyle>(family, style)] = name;
            // The family list and the dictionary keys are kept in step, with families in
            // first-seen order.
            if (m_fontFamilyList.Contains(family))
            {
                m_fontStylesPerFamily[family].Add(style);
            }
            else
            {
                m_fontFamilyList.Add(family);
                m_fontStylesPerFamily[family] = new List<FontStyle>() { style };
            }
        }
    }
}
