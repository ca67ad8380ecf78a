/*
 * Holds two boolean preference assets, one for showing the home screen on start and one for first
 * launch. It maps them to and from a HomeScreenPreferencesData snapshot stored under a fixed Key.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
	[CreateAssetMenu(
		fileName = nameof(HomeScreenPreferences),
		menuName = "Studio/Preferences/" + nameof(HomeScreenPreferences))]
	public class HomeScreenPreferences : ScriptableObject, IHomeScreenPreferences
	{
		private const string k_AssetSaveLocation = "/Data/Preferences/" + nameof(HomeScreenPreferences);

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<bool>))]
		private ScriptableObject _showOnStart;

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<bool>))]
		private ScriptableObject _isFirstLaunch;

		/// <summary>
		/// Both getters cast the serialized asset on each access, so an asset that does not
		/// implement IPreference&lt;bool&gt; throws InvalidCastException when read.
		/// </summary>
		public IPreference<bool> ShowOnStart => (IPreference<bool>)_showOnStart;
		public IPreference<bool> IsFirstLaunch => (IPreference<bool>)_isFirstLaunch;
		
		public HomeScreenPreferencesData Data
		{
			get => new HomeScreenPreferencesData
			{
				ShowOnStart = ShowOnStart.Value,
				IsFirstLaunch = IsFirstLaunch.Value,
			};

			set
			{
				ShowOnStart.Value = value.ShowOnStart;
				IsFirstLaunch.Value = value.IsFirstLaunch;
			}
		}

		/// <summary>
		/// Reads each preference's DefaultValue without touching the current values, so the result
		/// can be compared with Data or written back to reset.
		/// </summary>
		public HomeScreenPreferencesData DefaultData => new HomeScreenPreferencesData
		{
			ShowOnStart = ShowOnStart.DefaultValue,
			IsFirstLaunch = IsFirstLaunch.DefaultValue,
		};

		public string Key => "Script.Preference.HomeScreenPreferences";
	}
}
