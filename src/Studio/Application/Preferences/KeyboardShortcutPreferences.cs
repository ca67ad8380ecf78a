/*
 * Reads and writes a comma-separated list of key:shortcut pairs plus one UpdateData:number entry.
 * The pairs fill a dictionary of KeyboardShortcut values, and the number becomes the UpdateDate
 * integer.
 */
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;

namespace Studio.Application.Preferences
{
	public class KeyboardShortcutPreferences
	{
		private readonly Dictionary<string, KeyboardShortcut> _keyStringToShortcutItemDic = new();

		public Dictionary<string, KeyboardShortcut> KeyStringToShortcutItemDic => _keyStringToShortcutItemDic;
		public int UpdateDate { get; set; }

		public KeyboardShortcutPreferences() { }

		/// <summary>
		/// Pieces that do not split on ':' into exactly two parts are skipped, including the empty
		/// piece after a trailing comma. A non-numeric date or an unknown shortcut name throws, and
		/// a repeated key keeps its first value.
		/// </summary>
		public KeyboardShortcutPreferences(string contents) : this()
		{
			if (string.IsNullOrEmpty(contents))
				return;
			
			var kvPairs = contents.Split(',');
			if (kvPairs is null || kvPairs.Length == 0)
				return;
			
			foreach (var kvPair in kvPairs)
			{
				var keyValue = kvPair.Split(':');
				if (keyValue is null || keyValue.Length == 0 || keyValue.Length != 2)
					continue;
				
				if (keyValue[0].Equals("UpdateData"))
				{
					UpdateDate = int.Parse(keyValue[1]);
				}
				else
				{
					var key = keyValue[0];
					var value = (KeyboardShortcut)System.Enum.Parse(typeof(KeyboardShortcut), keyValue[1]);
					_keyStringToShortcutItemDic.TryAdd(key, value);
				}
			}
		}

		public override string ToString()
		{
			// The output always starts with the date and ends with a comma, in the form
			// "UpdateData:3,key:Shortcut,", which the string constructor reads back.
			var str = $"UpdateData:{UpdateDate}" + ",";
			foreach (var keyValue in _keyStringToShortcutItemDic)
			{
				var keyShortcut = keyValue.Value;
				var isStaticShortcut = keyShortcut.IsStaticShortcut();
				
				//static shortcuts should not be persisted
				if (isStaticShortcut)
					continue;
				
				str += $"{keyValue.Key}:{keyValue.Value}" + ",";
			}
			
			return str;
		}
	}
}
