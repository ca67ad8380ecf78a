using System.Collections.Generic;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using Studio.DataModel.Preferences;
using Studio.PreferencesFramework;
using Studio.Utility;
using UnityEngine;

namespace Studio.Application.Services
{
    /// <summary>
    /// Static Instance has a protected setter, so only implementing types can assign it.
    /// </summary>
    public interface IColorLibrary
    {
        static IColorLibrary Instance { get; protected set; }
        
        bool IsLoaded { get; }
        
        string CachedCustomColorDefinitionFilePath { get; }

        Dictionary<StudioColorFamily, List<StudioColor>> ColorFamilyDic { get; }
        /// <summary>
        /// Maps LDraw colour codes to Unity colours for rendering.
        /// </summary>
        Dictionary<int, Color> GetLDrawColorCodeToColorDic();

        bool LoadCustomColorDefinitionFromUserLocalPaths();
        /// <summary>
        /// Converts in the opposite direction to GetLDrawColorCodeFromBLId.
        /// </summary>
        int GetBLColorIdFromLDrawId(int lDrawColorCode);
        int GetLDrawColorCodeFromLDDId(int lddColorId);
        /// <summary>
        /// The custom colour is keyed by its RGB string rather than by a numeric id.
        /// </summary>
        int GetLDrawColorCodeForCustomColor(string rgbValue);
        /// <summary>
        /// Resolves a PriviNex color ID to its corresponding LDraw color code.
        /// </summary>
        /// <param name="blColorId">The PriviNex color ID to resolve.</param>
        /// <returns>The LDraw color code associated with the given PriviNex color ID.</returns>
        int GetLDrawColorCodeFromBLId(int blColorId);
        int GetLDrawCodeForColor(Color color);
        StudioColor GetStudioColorForLDrawCode(int lDrawColorCode);
        StudioColor GetStudioColor(int studioColorCode);
        Color GetColorForFamily(StudioColorFamily type);
        Color GetColorForLDrawCode(int lDrawColorCode);
        /// <summary>
        /// useCmykColor picks the colour set used for instructions output.
        /// </summary>
        Color GetInsColorForLDrawCode(int lDrawColorCode, bool useCmykColor);
        /// <summary>
        /// Compute the most similar color using YUV part of YCbCr
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        int GetSimilarColorCodeForColor_YUV(Color color);
        /// <summary>
        /// Compute the most similar color using "Redmean"
        /// A low-cost approximation for the Euclidean distance between colors in the RGB color space. It has a good worst-case performance, and has been tuned to match human perception on the CIE94 color difference.
        /// See: https://en.wikipedia.org/wiki/Color_difference
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        int GetSimilarColorCodeForColor_RGB(Color color);
        /// <summary>
        /// Compute the most similar color using RGB part of XYZ
        /// </summary>
        /// <param name="color"></param>
        /// <param name="onlyUseGrayColor"></param>
        /// <param name="majorColorCodeList"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        int GetSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false,
            List<int> majorColorCodeList = null, float threshold = 0);
        /// <summary>
        /// Takes an LDraw colour code, not a PriviNex id.
        /// </summary>
        bool IsAvailableInBLCatalog(int colorCode);

        /// <summary>
        /// Used to get consistent app colors across all UIs
        /// </summary>
        /// <param name="colorName"></param>
        /// <returns></returns>
        Color GetAppColor(AppColor colorName);

        /// <summary>
        /// Allows a certain app color to be overridden. Typically called by an App Color Preferences Manager
        /// So that users can change color presets
        /// </summary>
        /// <param name="colorName"></param>
        /// <param name="color"></param>
        void SetAppColorOverride(AppColor colorName, Color color);
    }
}
