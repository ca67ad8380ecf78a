/*
 * Wraps one boolean preference asset that decides whether the home screen tutorial banner is
 * shown. It exposes the value through ITutorialBannerPreferences as a
 * TutorialBannerPreferencesData snapshot under a fixed Key.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
	[CreateAssetMenu(
		fileName = nameof(HomeScreenTutorialBannerPreferences),
		menuName = "Studio/Preferences/" + nameof(HomeScreenTutorialBannerPreferences))]
	public class HomeScreenTutorialBannerPreferences : ScriptableObject, ITutorialBannerPreferences
	{
		private const string k_AssetSaveLocation = "/Data/Preferences/" + nameof(HomeScreenTutorialBannerPreferences);
		
		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<bool>))]
		private ScriptableObject _showBanner;

		public IPreference<bool> ShowBanner => (IPreference<bool>)_showBanner;

		public TutorialBannerPreferencesData Data
		{
			get => new TutorialBannerPreferencesData
			{ 
				ShowBanner = ShowBanner.Value, 
			};
			// Writes the single field straight through. The getter and DefaultData each build a
			// new snapshot, so changing a returned snapshot does not alter the preference.
			set => ShowBanner.Value = value.ShowBanner;
		}
		
		public TutorialBannerPreferencesData DefaultData => new TutorialBannerPreferencesData
		{ 
			ShowBanner = ShowBanner.DefaultValue, 
		};

		public string Key => "Script.Preference.HomeScreenTutorialBannerPreferences";
	}
}
