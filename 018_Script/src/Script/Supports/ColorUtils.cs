using System;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UnityEngine;

namespace Script.Supports
{
	public static class ColorUtils
	{
		/// <summary>
		/// Inputs and outputs are in 0..1; C=0, M=1, Y=1, K=0 gives r=1, g=0, b=0.
		/// </summary>
		public static void ConvertCMYKToRGB(float c, float m, float y, float k, out float r, out float g, out float b)
		{
			r = (1f - c) * (1f - k);
			g = (1f - m) * (1f - k);
			b = (1f - y) * (1f - k);
		}

		public static void ConvertRGBToCMYK(float r, float g, float b, out float c, out float m, out float y, out float k)
		{
			// For pure black, max is 0 and k is 1, so c, m and y are 0 without dividing.
			k = 1 - Mathf.Max(r, g, b);
			if (k == 1f)
			{
				c = m = y = 0f;
				return;
			}
			c = (1 - r - k) / (1 - k);
			m = (1 - g - k) / (1 - k);
			y = (1 - b - k) / (1 - k);
		}

		/// <summary>
		/// Euclidean distance in CIELAB; channels are divided by 255 inside rgbToXyz, so RGBColor
		/// values are expected in 0-255.
		/// </summary>
		public static float GetColorDeltaE(RGBColor c1, RGBColor c2)
		{
			var xyzColor = rgbToXyz(c1);
			var xyzColor2 = rgbToXyz(c2);
			var cIELABColorSpace = xyzToCIELAB(xyzColor);
			var cIELABColorSpace2 = xyzToCIELAB(xyzColor2);
			return Mathf.Sqrt(Mathf.Pow(cIELABColorSpace.l - cIELABColorSpace2.l, 2f) + Mathf.Pow(cIELABColorSpace.a - cIELABColorSpace2.a, 2f) + Mathf.Pow(cIELABColorSpace.b - cIELABColorSpace2.b, 2f));
		}

		public static Color GetColorForPrice(float price)
		{
			if (price < 5f && price > 0f)
			{
				// 1.69897 is log10(50), so the blend runs from white at 0.1 to the full color at
				// 5. Prices at or below 0.1 give a negative factor, which Lerp clamps to white.
				return Color.Lerp(Color.white, new Color(0.83137f, 0.6862745f, 0.215686f), Mathf.Log10(Mathf.Max(price * 10f, 0f)) / 1.69897f);
			}
			return new Color(0.83137f, 0.6862745f, 0.215686f, 1f);
		}

		public static string GetMarksForPrice(float price)
		{
			if (price > 0f)
			{
				// Same scale doubled and rounded, plus one, capped at 4 marks; 5 gives 1+2=3
				// marks, and 0 or less gives "-".
				return new string('$', Mathf.Min(4, 1 + Mathf.Max(Mathf.RoundToInt(Mathf.Log10(Mathf.Max(price * 10f, 0f)) / 1.69897f * 2f), 0)));
			}
			return "-";
		}

		public static ColorType GetColorTypeFromCategoryName(string name)
		{
			if (name.Equals("Solid Colors"))
			{
				return ColorType.Solid;
			}
			if (name.Equals("Transparent Colors"))
			{
				return ColorType.Transparent;
			}
			if (name.Equals("Chrome Colors"))
			{
				return ColorType.Chrome;
			}
			if (name.Equals("Pearl Colors"))
			{
				return ColorType.Pearl;
			}
			if (name.Equals("Metallic Colors"))
			{
				return ColorType.Metallic;
			}
			if (name.Equals("Milky Colors"))
			{
				return ColorType.Milky;
			}
			if (name.Equals("Glitter Colors"))
			{
				return ColorType.Glitter;
			}
			if (name.Equals("Speckle Colors"))
			{
				return ColorType.Speckle;
			}
			if (name.Equals("Rubber Colors"))
			{
				return ColorType.Rubber;
			}
			if (name.Equals("Satin Colors"))
			{
				return ColorType.Satin;
			}
			return ColorType.Unknown;
		}

		/// <summary>
		/// Satin sorts at 4, between Pearl and Metallic, unlike its position in the ColorType
		/// checks.
		/// </summary>
		public static int IndexOfCategoryNameForSort(string name)
		{
			if (name.Equals("Solid Colors"))
			{
				return 0;
			}
			if (name.Equals("Transparent Colors"))
			{
				return 1;
			}
			if (name.Equals("Chrome Colors"))
			{
				return 2;
			}
			if (name.Equals("Pearl Colors"))
			{
				return 3;
			}
			if (name.Equals("Metallic Colors"))
			{
				return 5;
			}
			if (name.Equals("Milky Colors"))
			{
				return 6;
			}
			if (name.Equals("Glitter Colors"))
			{
				return 7;
			}
			if (name.Equals("Speckle Colors"))
			{
				return 8;
			}
			if (name.Equals("Rubber Colors"))
			{
				return 9;
			}
			if (name.Equals("Satin Colors"))
			{
				return 4;
			}
			return 100;
		}

		public static XYZColor rgbToXyz(RGBColor c)
		{
			float z;
			float y;
			var num = c.R / 255f;
			var num2 = c.G / 255f;
			var num3 = c.B / 255f;
			// 0.04045 is the sRGB linear segment boundary; channels below it are divided by 12.92.
			if (num > 0.04045)
			{
				num = Mathf.Pow((num + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				num /= 12.92f;
			}
			if (num2 > 0.04045)
			{
				num2 = Mathf.Pow((num2 + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				num2 /= 12.92f;
			}
			if (num3 > 0.04045)
			{
				num3 = Mathf.Pow((num3 + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				num3 /= 12.92f;
			}
			num *= 100f;
			num2 *= 100f;
			num3 *= 100f;
			float x = num * 0.4124f + num2 * 0.3576f + num3 * 0.1805f;
			y = num * 0.2126f + num2 * 0.7152f + num3 * 0.0722f;
			z = num * 0.0193f + num2 * 0.1192f + num3 * 0.9505f;
			return new XYZColor(x, y, z);
		}

		public static CIELABColorSpace xyzToCIELAB(XYZColor c)
		{
			// Divisors are the D65 white point, so white maps to L=100.
			float num = c.x / 95.047f;
			float num2 = c.y / 100f;
			float num3 = c.z / 108.883f;
			if (num > 0.008856f)
			{
				num = Mathf.Pow(num, 1f / 3f);
			}
			else
			{
				// 0.13793103 is 16/116, which keeps the linear segment continuous with the cube
				// root.
				num = 7.787f * num + 0.13793103f;
			}
			if (num2 > 0.008856f)
			{
				num2 = Mathf.Pow(num2, 1f / 3f);
			}
			else
			{
				num2 = 7.787f * num2 + 0.13793103f;
			}
			if (num3 > 0.008856f)
			{
				num3 = Mathf.Pow(num3, 1f / 3f);
			}
			else
			{
				num3 = 7.787f * num3 + 0.13793103f;
			}
			float l = 116f * num2 - 16f;
			float a = 500f * (num - num2);
			float b = 200f * (num2 - num3);
			return new CIELABColorSpace(l, a, b);
		}

		public static void RGBToHSV(float r, float g, float b, out float h, out float s, out float v)
		{
			float num = Mathf.Max(r, g, b);
			float num2 = Mathf.Min(r, g, b);
			v = num;
			// Grey or black gives s=0 and hue 0.
			s = (!object.Equals(num, 0f)) ? ((num - num2) / num) : 0f;
			if (object.Equals(s, 0f))
			{
				h = 0f;
				return;
			}
			float num3 = num - num2;
			if (r == num)
			{
				h = (g - b) / num3;
			}
			else if (g == num)
			{
				h = 2f + (b - r) / num3;
			}
			else
			{
				h = 4f + (r - g) / num3;
			}
			h *= 60f;
			if (h < 0f)
			{
				h += 360f;
			}
		}

		public static void HSVToRGB(float h, float s, float v, out float r, out float g, out float b)
		{
			r = g = b = 0f;
			if (object.Equals(s, 0f))
			{
				r = (g = (b = v));
				return;
			}
			// A hue of 360 is wrapped to 0 so the sector index stays in 0..5; hues above 360 match
			// no sector and return black.
			if (object.Equals(h, 360f))
			{
				h = 0f;
			}
			h /= 60f;
			int num = 0;
			num = (int)h;
			var num2 = h - num;
			var num3 = v * (1f - s);
			var num4 = v * (1f - s * num2);
			var num5 = v * (1f - s * (1f - num2));
			if (num == 0)
			{
				r = v;
				g = num5;
				b = num3;
			}
			else if (num == 1)
			{
				r = num4;
				g = v;
				b = num3;
			}
			else if (num == 2)
			{
				r = num3;
				g = v;
				b = num5;
			}
			else if (num == 3)
			{
				r = num3;
				g = num4;
				b = v;
			}
			else if (num == 4)
			{
				r = num5;
				g = num3;
				b = v;
			}
			else if (num == 5)
			{
				r = v;
				g = num3;
				b = num4;
			}
		}

		public static int ParseColorCodeFromString(string colorString)
		{
			var num = 16;
			// "0x2..." strips two characters and "#..." one; the remainder becomes a custom color
			// code. Anything else must be a plain integer or int.Parse throws.
			if (colorString.Contains("0x2"))
			{
				num = IColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(2));
			}
			else if (colorString.Contains("#"))
			{
				num = IColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(1));
			}
			else
			{
				num = int.Parse(colorString);
			}
			return num;
		}
	}
}
