/*
 * Stores a string-to-string map of set part replacements and raises change events around each
 * single-entry write made through SetValue.
 */
using System.Collections.Generic;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
	public class LEGOSetPartReplacementPreferences : ILEGOSetPartReplacementPreferences, IPreferences<Dictionary<string, string>>
	{
		public Dictionary<string, string> Data
		{
			get;
			set;
		}

		public Dictionary<string, string> DefaultData => new Dictionary<string, string>();

		public string Key => "Script.Preference.LEGOSetPartReplacementPreferences";

		public event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanging;
		public event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanged;
		
		public bool TryGetValue(string key, out string value)
		{
			if (Data != null)
			{
				return Data.TryGetValue(key, out value);
			}

			value = null;
			return false;
		}

		/// <summary>
		/// Creates the map on first write. A missing key reads as null, so setting null for it, or
		/// repeating the current value, returns without events. Otherwise ValueChanging fires
		/// before the write and ValueChanged after it.
		/// </summary>
		public void SetValue(string key, string value)
		{
			if (Data == null)
			{
				Data = new Dictionary<string, string>();
			}

			Data.TryGetValue(key, out var oldValue);
			if (oldValue == value)
			{
				return;
			}

			ValueChanging?.Invoke(key, oldValue, value);
			Data[key] = value;
			ValueChanged?.Invoke(key, oldValue, value);
		}
	}
}
