/*
 * Exposes one preference asset that holds the LXFMLVersion used for model export. It converts that
 * value to and from a ModelExportPreferencesData snapshot stored under a fixed Key.
 */
using Beltarel.Core;
using Studio.DataModel.Export;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
	[CreateAssetMenu(
		fileName = nameof(ModelExportPreferences),
		menuName = "Studio/Preferences/" + nameof(ModelExportPreferences))]
	public class ModelExportPreferences : ScriptableObject, IModelExportPreferences
	{
		private const string k_AssetSaveLocation = "/Data/Preferences/" + nameof(ModelExportPreferences);

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<LXFMLVersion>))]
		private ScriptableObject _lxfmlExportVersion;

		public ModelExportPreferencesData Data
		{
			get => new ModelExportPreferencesData
				{ LXFMLExportVersion = LXFMLExportVersion.Value, };
			set => LXFMLExportVersion.Value = value.LXFMLExportVersion;
		}

		public ModelExportPreferencesData DefaultData => new ModelExportPreferencesData
			{ LXFMLExportVersion = LXFMLExportVersion.DefaultValue, };

		public string Key => "Script.Preference.ModelExportPreferences";

		/// <summary>
		/// Casts the serialized asset on every access, so Data, DefaultData and any caller throw
		/// InvalidCastException if the asset is not an IPreference&lt;LXFMLVersion&gt;.
		/// </summary>
		public IPreference<LXFMLVersion> LXFMLExportVersion => (IPreference<LXFMLVersion>)_lxfmlExportVersion;
	}
}
