/*
 * Holds the loaded LDraw color tables and answers id lookups, conversions and nearest-color
 * searches against them. Derived classes fill the private protected tables and the four mapping
 * dictionaries, can set IsLoaded, and call GenerateColorFamily before anything reads
 * ColorFamilyDic. Id lookups go through a mapping dictionary to an LDraw code and then through
 * m_ldrawColorTableByCode, which falls back to the code 0 entry for unknown codes. Custom hex
 * colors are added to the tables on demand. The instruction color caches and each color's YUV and
 * RGBColor values are filled lazily on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UnityEngine;

namespace Script.Supports
{
	public abstract class BaseColorLibrary : IColorLibrary
	{
		/// <summary>
		/// Main table from LDraw code to StudioColor, including custom colors added at run time.
		/// Entry 0 serves as the fallback for unknown codes.
		/// </summary>
		private protected readonly Dictionary<int, StudioColor> m_ldrawColorTableByCode = new Dictionary<int, StudioColor>();
		/// <summary>
		/// Holds the same codes as plain Unity colors. GetLDrawColorCodeForCustomColor keeps it in
		/// step with the table above.
		/// </summary>
		private protected readonly Dictionary<int, Color> m_colorTableByCode = new Dictionary<int, Color>();
		/// <summary>
		/// Maps a lowercased hex string to the code it was given, so each distinct custom color is
		/// registered only once.
		/// </summary>
		private readonly Dictionary<string, int> m_CustomColorToCode = new Dictionary<string, int>();
		/// <summary>
		/// Caches for GetInsColorForLDrawCode, one per mode. Entries are added on the first request
		/// and never removed.
		/// </summary>
		private protected readonly Dictionary<int, Color> m_insCMYKColorTableByCode = new Dictionary<int, Color>();
		private protected readonly Dictionary<int, Color> m_insColorTableByCode = new Dictionary<int, Color>();

		/// <summary>
		/// These mappings are not created here. Derived classes must assign them before any lookup,
		/// or TryGetValue on a null field throws NullReferenceException.
		/// </summary>
		private protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromBL;
		private protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDD;
		private protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDraw;
		private protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromStudio;

		/// <summary>
		/// Unity's constructor takes columns, so the rows are the Y, U and V weights of R, G and B.
		/// The last row is (0,0,0,1), so the divide inside MultiplyPoint is a division by 1.
		/// </summary>
		private Matrix4x4 yuvTransformMatrix = new Matrix4x4(new Vector4(0.299f, -0.14713f, 0.615f, 0),  new Vector4(0.587f, -0.28886f, -0.51499f, 0), new Vector4(0.114f, 0.436f, -0.10001f, 0), new Vector4(0, 0, 0, 1));
		private DefaultAppColors _appColors = new DefaultAppColors();

		public bool IsLoaded { get; protected set; } = false;

		public Dictionary<StudioColorFamily, List<StudioColor>> ColorFamilyDic { get; } = new Dictionary<StudioColorFamily, List<StudioColor>>();
		public string CachedCustomColorDefinitionFilePath { get; protected set; } = null;

        public abstract bool LoadCustomColorDefinitionFromUserLocalPaths();

		public Dictionary<int, Color> GetLDrawColorCodeToColorDic()
		{
			return m_colorTableByCode;
		}

		public int GetBLColorIdFromLDrawId(int ldrawColorCode)
		{
			// Codes 16 and 24 never reach the mapping and return the sentinels -1 and -2. An
			// unmapped code returns 0.
			if (ldrawColorCode == 16)
				return -1;
			if (ldrawColorCode == 24)
				return -2;
			if (m_colorMappingMapFromLDraw.TryGetValue(ldrawColorCode, out var value))
				return value.blColorId;
			return 0;
		}

		public int GetLDrawColorCodeFromLDDId(int lddColorId)
		{
			if (m_colorMappingMapFromLDD.TryGetValue(lddColorId, out var value))
				return value.ldrawColorCode;
			return -1;
		}

		public int GetLDrawColorCodeForCustomColor(string rgbValue)
		{
			// Keys are lowercased, so "FF0000" and "ff0000" share one code. The first caller's
			// spelling becomes the ColorName.
			var rgbKey = rgbValue.ToLower();
			if (!m_CustomColorToCode.TryGetValue(rgbKey, out var value))
			{
				// This is a post-decrement on a shared static counter. The call takes the current
				// value, and the next new custom color gets one less.
				value = StudioColor.CustomColor--;
				var studioColor = new StudioColor();
				studioColor.SetRGBByHexString(rgbValue, false);
				studioColor.Alpha = 1f;
				studioColor.LDrawColorCode = value;
				studioColor.ColorName = rgbValue;
				studioColor.CategoryName = "Solid Colors";
				studioColor.ColorType = ColorUtils.GetColorTypeFromCategoryName("Solid Colors");
				m_CustomColorToCode.Add(rgbKey, value);
				m_ldrawColorTableByCode.Add(value, studioColor);
				// The code is registered in both tables so that GetColorForLDrawCode and
				// GetStudioColorForLDrawCode both resolve it.
				m_colorTableByCode.Add(studioColor.LDrawColorCode, new Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
			}
			return value;
		}

		public int GetLDrawColorCodeFromBLId(int blColorId)
		{
			if (m_colorMappingMapFromBL.TryGetValue(blColorId, out var value))
				return value.ldrawColorCode;
			return -1;
		}

		public int GetLDrawCodeForColor(Color color)
		{
			// Equality is exact per component, so a color that is off only by float rounding is
			// not found. When several entries are equal, the first in dictionary enumeration order
			// wins.
			foreach (var pair in m_colorTableByCode.Where(pair => pair.Value.Equals(color)))
				return pair.Key;
			return -1;
		}

		public StudioColor GetStudioColorForLDrawCode(int lDrawColorCode)
		{
			if (m_ldrawColorTableByCode.TryGetValue(lDrawColorCode, out var value))
				return value;
			// An unknown code falls back to entry 0. If that entry is also missing, the result is
			// null.
			m_ldrawColorTableByCode.TryGetValue(0, out value);
			return value;
		}

		public Color GetInsColorForLDrawCode(int lDrawColorCode, bool useCmykColor)
		{
			Color value;
			if (useCmykColor && m_insCMYKColorTableByCode.TryGetValue(lDrawColorCode, out value))
			{
				return value;
			}
			if (!useCmykColor && m_insColorTableByCode.TryGetValue(lDrawColorCode, out value))
			{
				return value;
			}
			var studioColorForLDrawCode = GetStudioColorForLDrawCode(lDrawColorCode);
			if (!useCmykColor && studioColorForLDrawCode.InsRGBValue != null)
			{
				value = new Color(studioColorForLDrawCode.InsRGBValue[0], studioColorForLDrawCode.InsRGBValue[1], studioColorForLDrawCode.InsRGBValue[2], studioColorForLDrawCode.Alpha);
			}
			else if (useCmykColor && studioColorForLDrawCode.InsCMYKValue != null)
			{
				// This is the same formula as ColorUtils.ConvertCMYKToRGB. For example, CMYK (0.2,
				// 0, 0, 0.5) gives (0.8*0.5, 0.5, 0.5) = (0.4, 0.5, 0.5).
				var red = (1f - studioColorForLDrawCode.InsCMYKValue[0]) * (1f - studioColorForLDrawCode.InsCMYKValue[3]);
				var green = (1f - studioColorForLDrawCode.InsCMYKValue[1]) * (1f - studioColorForLDrawCode.InsCMYKValue[3]);
				var blue = (1f - studioColorForLDrawCode.InsCMYKValue[2]) * (1f - studioColorForLDrawCode.InsCMYKValue[3]);
				value = new Color(red, green, blue, studioColorForLDrawCode.Alpha);
			}
			else
			{
				// With no instruction-specific value, the ordinary color is used and cached. That
				// color is black for an unknown code.
				value = GetColorForLDrawCode(lDrawColorCode);
			}
			// Add cannot collide here, because the cache checks above already returned for any
			// cached code.
			if (!useCmykColor)
			{
				m_insColorTableByCode.Add(lDrawColorCode, value);
			}
			else
			{
				m_insCMYKColorTableByCode.Add(lDrawColorCode, value);
			}
			return value;
		}

		public ICollection GetLDrawColors()
		{
			// Returns the live value collection, so it also reflects custom colors registered
			// later.
			return m_ldrawColorTableByCode.Values;
		}

		public StudioColor GetStudioColor(int studioColorCode)
		{
			StudioColor studioColor;
			if (m_colorMappingMapFromStudio.TryGetValue(studioColorCode, out var mapping))
			{
				if (m_ldrawColorTableByCode.TryGetValue(mapping.ldrawColorCode, out studioColor))
					return studioColor;
				m_ldrawColorTableByCode.TryGetValue(0, out studioColor);
			}
			else
			{
				// Unmapped Studio codes -10, -11 and -12 are redirected to LDraw codes 256, 80 and
				// 82. Every other unmapped code gets entry 0.
				switch (studioColorCode)
				{
					case -10:
						m_ldrawColorTableByCode.TryGetValue(256, out studioColor);
						break;
					case -11:
						m_ldrawColorTableByCode.TryGetValue(80, out studioColor);
						break;
					case -12:
						m_ldrawColorTableByCode.TryGetValue(82, out studioColor);
						break;
					default:
						m_ldrawColorTableByCode.TryGetValue(0, out studioColor);
						break;
				}
			}
			return studioColor;
		}

		public Color GetColorForLDrawCode(int code)
		{
			if (!m_colorTableByCode.TryGetValue(code, out var value))
				return Color.black;
			return value;
		}

		public Color GetColorForFamily(StudioColorFamily type)
		{
			Color result;
			// Achromatic, ByLDrawColors and any other family not listed here get Color.clear.
			switch (type)
			{
				case StudioColorFamily.White:
					result = GetColorForLDrawCode(15);
					break;
				case StudioColorFamily.Red:
					result = GetColorForLDrawCode(4);
					break;
				case StudioColorFamily.Orange:
					result = GetColorForLDrawCode(25);
					break;
				case StudioColorFamily.Yellow:
					result = GetColorForLDrawCode(14);
					break;
				case StudioColorFamily.Green:
					result = GetColorForLDrawCode(2);
					break;
				case StudioColorFamily.Cyan:
					result = GetColorForLDrawCode(322);
					break;
				case StudioColorFamily.Blue:
					result = GetColorForLDrawCode(1);
					break;
				case StudioColorFamily.Purple:
					result = GetColorForLDrawCode(85);
					break;
				default:
					result = Color.clear;
					break;
			}
			return result;
		}

		protected void GenerateColorFamily()
		{
			var families = new List<StudioColorFamily>();
			families.Add(StudioColorFamily.Achromatic);
			families.Add(StudioColorFamily.White);
			families.Add(StudioColorFamily.Red);
			families.Add(StudioColorFamily.Orange);
			families.Add(StudioColorFamily.Yellow);
			families.Add(StudioColorFamily.Green);
			families.Add(StudioColorFamily.Cyan);
			families.Add(StudioColorFamily.Blue);
			families.Add(StudioColorFamily.Purple);
			// The ByLDrawColors list holds every palette-visible color, ordered by category and
			// then by name, ignoring case.
			List<StudioColor> familyColors = m_ldrawColorTableByCode.Values.Where(c => c.IsShowOnColorPalette).ToList();
			familyColors.Sort((x, y) =>
			{
				int categoryOrder = CompareCategories(x, y);
				if (categoryOrder != 0)
					return categoryOrder;
				return string.Compare(x.ColorName, y.ColorName, StringComparison.OrdinalIgnoreCase);
			});
			// Dictionary.Add throws on a repeated key, so this method can run only once per
			// instance.
			ColorFamilyDic.Add(StudioColorFamily.ByLDrawColors, familyColors);
			foreach (StudioColorFamily family in families)
			{
				familyColors = new List<StudioColor>();
				ColorFamilyDic.Add(family, familyColors);
				foreach (StudioColor studioColor in m_ldrawColorTableByCode.Values)
				{
					// A color may land in several families, depending on IsInColorFamily.
					if (studioColor.IsShowOnColorPalette && studioColor.IsInColorFamily(family))
					{
						familyColors.Add(studioColor);
					}
				}
				// Within a family, category order comes first, then brightness ascending.
				// Brightness values within Mathf.Approximately count as equal.
				familyColors.Sort((x, y) =>
				{
					int categoryOrder = CompareCategories(x, y);
					if (categoryOrder != 0)
						return categoryOrder;
					float xBrightness = x.Brightness;
					float yBrightness = y.Brightness;
					if (Mathf.Approximately(xBrightness, yBrightness))
						return 0;
					if (xBrightness > yBrightness)
						return 1;
					return -1;
				});
			}
		}

		/// <summary>
		/// Colors are ranked first by IndexOfCategoryNameForSort, so Satin sorts before Metallic
		/// and unknown categories sort last. Ties go to colors without a nickname first, then to
		/// nickname order ignoring case, then to ColorType enum order.
		/// </summary>
		public static int CompareCategories(StudioColor x, StudioColor y)
		{
			int comparison = ColorUtils.IndexOfCategoryNameForSort(x.CategoryName) - ColorUtils.IndexOfCategoryNameForSort(y.CategoryName);
			if (comparison < 0)
				return -1;
			if (comparison > 0)
				return 1;
			if (string.IsNullOrEmpty(x.CategoryNickName) && !string.IsNullOrEmpty(y.CategoryNickName))
				return -1;
			if (string.IsNullOrEmpty(y.CategoryNickName) && !string.IsNullOrEmpty(x.CategoryNickName))
				return 1;
			comparison = string.Compare(x.CategoryNickName, y.CategoryNickName, StringComparison.OrdinalIgnoreCase);
			if (comparison != 0)
				return comparison;
			return (int)x.ColorType - (int)y.ColorType;
		}

		public int GetSimilarColorCodeForColor_YUV(Color color)
		{
			// 15, the code GetColorForFamily uses for White, is returned when no Solid Colors
			// entry exists.
			var bestColorCode = 15;
			var bestDistance = float.MaxValue;
			// Both sides are scaled by 255 before the transform, which treats stored RGBValue
			// components as 0-1, like Unity colors.
			var colorYuv = yuvTransformMatrix.MultiplyPoint(new Vector3(color.r, color.g, color.b) * 255f);
			foreach (var value in m_ldrawColorTableByCode.Values)
			{
				if (value.CategoryName != "Solid Colors")
					continue;
				// The YUV triple is computed once and stored on the StudioColor, so later searches
				// reuse it.
				if (value.YUVValue == null)
				{
					value.YUVValue = new float[3];
					var valueYuv = yuvTransformMatrix.MultiplyPoint(new Vector3(value.RGBValue[0], value.RGBValue[1], value.RGBValue[2]) * 255f);
					value.YUVValue[0] = valueYuv.x;
					value.YUVValue[1] = valueYuv.y;
					value.YUVValue[2] = valueYuv.z;
				}
				// Squared distance is enough for ranking. The strict < keeps the first of several
				// equally close colors.
				float distance = Mathf.Pow(value.YUVValue[0] - colorYuv[0], 2f) + Mathf.Pow(value.YUVValue[1] - colorYuv[1], 2f) + Mathf.Pow(value.YUVValue[2] - colorYuv[2], 2f);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestColorCode = value.LDrawColorCode;
				}
			}
			return bestColorCode;
		}

		public int GetSimilarColorCodeForColor_RGB(Color color)
		{
			var bestColorCode = 15;
			var bestDistance = float.MaxValue;
			foreach (var value in m_ldrawColorTableByCode.Values)
			{
				// Unlike the YUV search, this one skips codes 16 and 24 and measures distance in
				// 0-1 RGB space.
				if (value.LDrawColorCode != 16 && value.LDrawColorCode != 24 && value.CategoryName == "Solid Colors")
				{
					float distance = Mathf.Pow(value.RGBValue[0] - color[0], 2f) + Mathf.Pow(value.RGBValue[1] - color[1], 2f) + Mathf.Pow(value.RGBValue[2] - color[2], 2f);
					if (distance < bestDistance)
					{
						bestDistance = distance;
						bestColorCode = value.LDrawColorCode;
					}
				}
			}
			return bestColorCode;
		}

		public int GetSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0f)
		{
			var bestColorCode = 15;
			var bestDeltaE = float.MaxValue;
			var c = new RGBColor(color.r, color.g, color.b);
			// With a major list and a positive threshold, those codes are tried first and accepted
			// only below threshold*100. For example, a threshold of 0.05 accepts delta E under 5.
			if (majorColorCodeList != null && threshold > 0f)
			{
				foreach (var majorColorCode in majorColorCodeList)
				{
					var studioColorForLDrawCode = GetStudioColorForLDrawCode(majorColorCode);
					if (studioColorForLDrawCode.RGBColor == null)
						studioColorForLDrawCode.RGBColor = new RGBColor(studioColorForLDrawCode.RGBValue[0], studioColorForLDrawCode.RGBValue[1], studioColorForLDrawCode.RGBValue[2]);
					float colorDeltaE = ColorUtils.GetColorDeltaE(c, studioColorForLDrawCode.RGBColor);
					if (colorDeltaE < threshold * 100f && colorDeltaE < bestDeltaE)
					{
						bestDeltaE = colorDeltaE;
						bestColorCode = studioColorForLDrawCode.LDrawColorCode;
					}
				}
				// If bestDeltaE is still float.MaxValue, no major color passed, and the search
				// widens to the whole table.
				if (!Mathf.Approximately(bestDeltaE, float.MaxValue))
					return bestColorCode;
			}
			ICollection<StudioColor> collection = m_ldrawColorTableByCode.Values;
			if (onlyUseGrayColor)
				collection = ColorFamilyDic[StudioColorFamily.Achromatic];
			foreach (var studioColor in collection)
			{
				if (studioColor.CategoryName != "Solid Colors")
					continue;
				if (studioColor.RGBColor == null)
					studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
				float colorDeltaE = ColorUtils.GetColorDeltaE(c, studioColor.RGBColor);
				if (colorDeltaE < bestDeltaE)
				{
					bestDeltaE = colorDeltaE;
					bestColorCode = studioColor.LDrawColorCode;
				}
			}
			return bestColorCode;
		}

		public bool IsAvailableInBLCatalog(int ldrawColorCode)
		{
			var blColorId = GetBLColorIdFromLDrawId(ldrawColorCode);
			// Round trip from LDraw to BL and back. If two LDraw codes share one BL id, at most
			// one of them passes.
			return GetLDrawColorCodeFromBLId(blColorId) == ldrawColorCode;
		}

		public Color GetAppColor(AppColor colorName)
		{
			return _appColors.GetColor(colorName);
		}

		public void SetAppColorOverride(AppColor colorName, Color color)
		{
			_appColors.SetColorOverride(colorName, color);
		}
	}
}
