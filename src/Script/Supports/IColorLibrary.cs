/*
 * Gives one place for colors: fixed UI colors, edge and disabled colors, and lookups between
 * LDraw, BL, LDD and studio color codes. IsLoaded reports whether the library is ready, and custom
 * color definitions can be loaded from user paths, with the cached definition file path exposed. A
 * Color can be matched to a similar color code by YUV, RGB or CIE comparison.
 */
using System.Collections;
using System.Collections.Generic;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Supports
{
    public interface IColorLibrary
    {
        bool IsLoaded { get; }
        string CachedCustomColorDefinitionFilePath { get; }
        Color ColorForCollision { get; }
        Color DefaultDisableColor { get; }
        /// <summary>
        /// These edge colors have setters, so callers can change these defaults at run time, unlike
        /// the get-only colors.
        /// </summary>
        Color DefaultEdgeColor { get; set; }
        Color DefaultEdgeColorForBlack { get; set; }
        Color DefaultDisableEdgeColor { get; set; }
        Color DefaultTransparentEdgeColor { get; set; }
        Color DefaultInsTransparentEdgeColor { get; set; }
        Color Cyan { get; }
        Color HyperLink { get; }
        Color LightCyan { get; }
        Color VeryLightCyan { get; }
        Color Green { get; }
        Color Red { get; }
        Color White { get; }
        /// <summary>
        /// Groups studio colors into lists keyed by color family.
        /// </summary>
        Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> ColorFamilyDic { get; }
        Dictionary<int, Color> GetLDrawColorCodeToColorDic();
        bool LoadCustomColorDefinitionFromUserLocalPaths();
        int GetBLColorIdFromLDrawId(int lDrawColorCode);
        int GetLDrawColorCodeFromLDDId(int lddColorId);
        /// <summary>
        /// Takes the custom color as an RGB string rather than a Color.
        /// </summary>
        int GetLDrawColorCodeForCustomColor(string rgbValue);
        int GetLDrawColorCodeFromBLId(int blColorId);
        int GetLDrawCodeForColor(Color color);
        ICollection GetLDrawColors();
        int IndexOfCategoryName(string name);
        int IndexOfCategoryNameForSort(string name);
        StudioColor GetStudioColorForLDrawCode(int lDrawColorCode);
        StudioColor GetStudioColor(int studioColorCode);
        Color GetColorForFamily(StudioColor.ColorFamilyT type);
        Color GetColorForLDrawCode(int lDrawColorCode);
        Color GetColorForPrice(float price);
        int GetSimilarColorCodeForColor_YUV(Color color);
        int GetSimilarColorCodeForColor_RGB(Color color);

        /// <summary>
        /// Optional filters: gray colors only, a list of major color codes, and a threshold that
        /// defaults to 0.
        /// </summary>
        int GetSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false,
            List<int> majorColorCodeList = null, float threshold = 0.0f);
    }
}
