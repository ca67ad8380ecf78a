/*
 * Holds one boolean preference asset that records whether the floating tooltip for a selected
 * flexible sub-part was dismissed. It converts that value to and from a
 * FloatingTooltipForSelectedFlexibleSubPartPreferencesData snapshot, which is stored under a fixed
 * Key.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
	[CreateAssetMenu(
		fileName = nameof(FloatingTooltipForSelectedFlexibleSubPartPreferences),
		menuName = "Studio/Preferences/" + nameof(FloatingTooltipForSelectedFlexibleSubPartPreferences))]
	public class FloatingTooltipForSelectedFlexibleSubPartPreferences :
		ScriptableObject,
		IFloatingTooltipForSelectedFlexibleSubPartPreferences
	{
		private const string k_AssetSaveLocation = "/Data/Preferences/" + nameof(FloatingTooltipForSelectedFlexibleSubPartPreferences);

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<bool>))]
		private ScriptableObject _hasDismissedTooltip;

		/// <summary>
		/// The serialized asset is cast on every access. An asset that does not implement
		/// IPreference&lt;bool&gt; throws InvalidCastException here, and an unassigned field gives
		/// null.
		/// </summary>
		public IPreference<bool> HasDismissedTooltip => (IPreference<bool>)_hasDismissedTooltip;

		public FloatingTooltipForSelectedFlexibleSubPartPreferencesData Data
		{
			get => new FloatingTooltipForSelectedFlexibleSubPartPreferencesData { HasDismissedTooltip = HasDismissedTooltip.Value };
			set => HasDismissedTooltip.Value = value.HasDismissedTooltip;
		}

		public FloatingTooltipForSelectedFlexibleSubPartPreferencesData DefaultData => new FloatingTooltipForSelectedFlexibleSubPartPreferencesData { HasDismissedTooltip = HasDismissedTooltip.DefaultValue };

		public string Key => "Preferences/" + nameof(FloatingTooltipForSelectedFlexibleSubPartPreferences);
	}
}
