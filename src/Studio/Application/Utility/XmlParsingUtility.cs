/*
 * Extension methods that read one attribute of an XmlElement as an int, float, bool, string, enum,
 * colour, Rect or list, falling back to a caller-supplied default. GetAttribute returns an empty
 * string for a missing attribute, so a missing value fails parsing and yields the default just
 * like a malformed one. Numbers parse with the current culture.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;


namespace Studio.Application.Utility
{
	public static class XmlParsingUtility
	{
		public static int GetIntAttribute(this XmlElement element, string name, int defaultValue = 0)
		{
			if (!int.TryParse(element.GetAttribute(name), out var value))
			{
				return defaultValue;
			}

			return value;
		}

		public static float GetFloatAttribute(this XmlElement element, string name, float defaultValue = 0)
		{
			if(!float.TryParse(element.GetAttribute(name), out var value))
			{
				return defaultValue;
			}

			return value;
		}

		public static bool GetBoolAttribute(this XmlElement element, string name, bool defaultValue = false)
		{
			if(!bool.TryParse(element.GetAttribute(name), out var value))
			{
				return defaultValue;
			}

			return value;
		}

		public static string GetStringAttribute(this XmlElement element, string name, string defaultValue = "")
		{
			string value = element.GetAttribute(name);

			// An empty attribute is treated the same as a missing one.
			if(string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			return value;
		}

		public static T GetEnumAttribute<T>(this XmlElement element, string name, T defaultValue) where T : struct
		{
			// Enum.TryParse here is case-sensitive and also accepts numeric text, e.g. "7", even
			// when no member has that value.
			if (!Enum.TryParse(element.GetAttribute(name), out T value))
			{
				return defaultValue;
			}

			return value;
		}

		public static Color GetColorAttribute(this XmlElement element, string name, Color defaultValue)
		{
			Color value = defaultValue;
			// TryParseStringToColor sets white on failure, so the default must be returned
			// explicitly.
			if(!StudioColorUtility.TryParseStringToColor(element.GetAttribute(name), ref value))
			{
				return defaultValue;
			}

			return value;
		}

		public static Rect GetRectAttribute(this XmlElement element, string name, Rect defaultValue)
		{
			var valueString = element.GetAttribute(name);
			var valueStringList = valueString.Split(' ');

			// Expects "x y width height" separated by single spaces, e.g. "0 0 100 50".
			if (valueStringList.Length != 4)
			{
				return defaultValue;
			}

			try
			{
				float x = float.Parse(valueStringList[0]);
				float y = float.Parse(valueStringList[1]);
				float w = float.Parse(valueStringList[2]);
				float h = float.Parse(valueStringList[3]);

				return new Rect(x, y, w, h);
			}
			catch
			{
				return defaultValue;
			}
		}

		public static List<T> GetListAttribute<T>(this XmlElement element, string name, string delimiter, Func<string, T> parseFunc)
		{
			var valueString = element.GetAttribute(name);
			var valueStringList = valueString.Split(delimiter);
			var list = new List<T>();

			foreach(var subValueString in valueStringList)
			{
				try
				{
					// Each item is trimmed, and items whose parse throws are dropped: "1, x, 3"
					// with int.Parse and "," gives [1, 3]. A missing attribute passes a single
					// empty item to parseFunc.
					var value = parseFunc(subValueString.Trim());
					list.Add(value);
				}
				catch
				{
				}
			}

			return list;
		}
	}
}
