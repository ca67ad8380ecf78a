/*
 * Font lookup by family name and FontStyle: it lists families, finds a family's first style and
 * font name, builds a Font, applies one to a UILabel and measures text width.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.InstructionMaker
{
    public interface IFontManager
    {
        List<string> FontFamilyList { get; }

        FontStyle GetFirstFontStyle(string fontFamily);
        
        string GetFontName(string fontFamily, FontStyle fontStyle);
        
        /// <summary>
        /// Style defaults to Normal and size to 16, the same defaults used by GetFont and
        /// GetTextWidth.
        /// </summary>
        void ChangeFontForLabel(UILabel label, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);
        
        Font GetFont(string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);
        
        int GetTextWidth(string text, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16);
    }
}
