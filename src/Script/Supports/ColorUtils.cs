/*
 * Static color helpers used by the color library. They cover CMYK/RGB and HSV/RGB conversions, a
 * CIELAB distance computed through XYZ, category ranking, price tints and marks, and parsing of
 * color strings. GetColorDeltaE chains rgbToXyz and xyzToCIELAB, then takes the Euclidean distance
 * between the two Lab points. ParseColorCodeFromString hands hex colors to IColorLibrary.Instance,
 * which registers them as custom codes.
 */
using System;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UnityEngine;

namespace Script.Supports
{
	public static class ColorUtils
	{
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
			// Example: (0.5, 0.25, 0) gives k = 0.5, so c = 0, m = (1-0.25-0.5)/0.5 = 0.5 and y =
			// (1-0-0.5)/0.5 = 1.
			c = (1 - r - k) / (1 - k);
			m = (1 - g - k) / (1 - k);
			y = (1 - b - k) / (1 - k);
		}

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
				// log10(price*10)/1.69897 is 0 at price 0.1 and reaches 1 at price 5. Color.Lerp
				// clamps t, so prices below 0.1 stay white. Zero, negative and larger prices get
				// the fixed tint below.
				return Color.Lerp(Color.white, new Color(0.83137f, 0.6862745f, 0.215686f), Mathf.Log10(Mathf.Max(price * 10f, 0f)) / 1.69897f);
			}
			return new Color(0.83137f, 0.6862745f, 0.215686f, 1f);
		}

		public static string GetMarksForPrice(float price)
		{
			if (price > 0f)
			{
				// Example: price 1 gives round(1/1.69897*2) = 1, so "$$". Price 5 gives "$$$", and
				// price 50 gives round(3.18) = 3, so four marks, the cap.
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
		/// Satin ranks 4, between Pearl and Metallic, unlike its place in the checks. Unknown names
		/// rank 100 and sort last.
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
			var red = c.R / 255f;
			var green = c.G / 255f;
			var blue = c.B / 255f;
			// Each channel is linearized with the sRGB curve: a power above 0.04045 and a straight
			// division below it.
			if (red > 0.04045)
			{
				red = Mathf.Pow((red + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				red /= 12.92f;
			}
			if (green > 0.04045)
			{
				green = Mathf.Pow((green + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				green /= 12.92f;
			}
			if (blue > 0.04045)
			{
				blue = Mathf.Pow((blue + 0.055f) / 1.055f, 2.4f);
			}
			else
			{
				blue /= 12.92f;
			}
			// Channels are scaled to 0-100 so that Y matches the 100 reference used in
			// xyzToCIELAB.
			red *= 100f;
			green *= 100f;
			blue *= 100f;
			float x = red * 0.4124f + green * 0.3576f + blue * 0.1805f;
			y = red * 0.2126f + green * 0.7152f + blue * 0.0722f;
			z = red * 0.0193f + green * 0.1192f + blue * 0.9505f;
			return new XYZColor(x, y, z);
		}

		public static CIELABColorSpace xyzToCIELAB(XYZColor c)
		{
			// Each component is normalized by its reference white value. The linear branch below
			// uses 0.13793103, which is 16/116.
			float fx = c.x / 95.047f;
			float fy = c.y / 100f;
			float fz = c.z / 108.883f;
			if (fx > 0.008856f)
			{
				fx = Mathf.Pow(fx, 1f / 3f);
			}
			else
			{
				fx = 7.787f * fx + 0.13793103f;
			}
			if (fy > 0.008856f)
			{
				fy = Mathf.Pow(fy, 1f / 3f);
			}
			else
			{
				fy = 7.787f * fy + 0.13793103f;
			}
			if (fz > 0.008856f)
			{
				fz = Mathf.Pow(fz, 1f / 3f);
			}
			else
			{
				fz = 7.787f * fz + 0.13793103f;
			}
			float l = 116f * fy - 16f;
			float a = 500f * (fx - fy);
			float b = 200f * (fy - fz);
			return new CIELABColorSpace(l, a, b);
		}

		public static void RGBToHSV(float r, float g, float b, out float h, out float s, out float v)
		{
			float max = Mathf.Max(r, g, b);
			float min = Mathf.Min(r, g, b);
			v = max;
			s = (!object.Equals(max, 0f)) ? ((max - min) / max) : 0f;
			if (object.Equals(s, 0f))
			{
				h = 0f;
				return;
			}
			// Example: (1, 0.5, 0) gives delta 1, and the red branch gives 0.5 * 60 = 30 degrees.
			float delta = max - min;
			if (r == max)
			{
				h = (g - b) / delta;
			}
			else if (g == max)
			{
				h = 2f + (b - r) / delta;
			}
			else
			{
				h = 4f + (r - g) / delta;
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
			// 360 wraps to 0 so it lands in sector 0. A larger h yields a sector above 5, and
			// every channel stays 0.
			if (object.Equals(h, 360f))
			{
				h = 0f;
			}
			h /= 60f;
			int sector = 0;
			sector = (int)h;
			var fraction = h - sector;
			var p = v * (1f - s);
			var q = v * (1f - s * fraction);
			var t = v * (1f - s * (1f - fraction));
			// Example: h = 30, s = 1, v = 1 gives sector 0 with fraction 0.5, so p = 0 and t =
			// 0.5. The result is (1, 0.5, 0), the inverse of the RGBToHSV example.
			if (sector == 0)
			{
				r = v;
				g = t;
				b = p;
			}
			else if (sector == 1)
			{
				r = q;
				g = v;
				b = p;
			}
			else if (sector == 2)
			{
				r = p;
				g = v;
				b = t;
			}
			else if (sector == 3)
			{
				r = p;
				g = q;
				b = v;
			}
			else if (sector == 4)
			{
				r = t;
				g = p;
				b = v;
			}
			else if (sector == 5)
			{
				r = v;
				g = p;
				b = q;
			}
		}

		public static int ParseColorCodeFromString(string colorString)
		{
			var colorCode = 16;
			// Hex forms drop their first two or first one characters and get a custom code.
			// Anything else goes through int.Parse, which throws on non-numeric text.
			if (colorString.Contains("0x2"))
			{
				colorCode = IColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(2));
			}
			else if (colorString.Contains("#"))
			{
				colorCode = IColorLibrary.Instance.GetLDrawColorCodeForCustomColor(colorString.Substring(1));
			}
			else
			{
				colorCode = int.Parse(colorString);
			}
			return colorCode;
		}
	}
}
