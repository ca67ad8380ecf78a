/*
 * Keeps five LEGO set search preferences as ScriptableObject assets: category filter, sort type,
 * sort order, complete-set filter and search text. Through Zenject, Initialize subscribes one
 * handler to every preference's ValueChanged event and Dispose removes it, so each single change
 * raises FiltersChanged. Data reads or writes all five values at once. The setter flags itself so
 * the per-value events it triggers are ignored, and FiltersChanged fires once at the end.
 * DefaultData gathers each preference's default for resetting.
 */
using System;
using Beltarel.Core;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;
using Zenject;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Preferences
{
	[CreateAssetMenu(
		fileName = nameof(LEGOSetSearchPreferences),
		menuName = "Studio/Preferences/" + nameof(LEGOSetSearchPreferences))]
	public class LEGOSetSearchPreferences : ScriptableObject, ILEGOSetSearchPreferences, IInitializable, IDisposable
	{
		private const string k_AssetSaveLocation = "/Data/Preferences/" + nameof(LEGOSetSearchPreferences);
		
		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<string>))]
		private ScriptableObject _categoryFilter;

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<LEGOSetSortType>))]
		private ScriptableObject _sortType;

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<SortOrder>))]
		private ScriptableObject _sortOrder;

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<bool>))]
		private ScriptableObject _completeSetFilter;

		[SerializeField, Expandable(false, k_AssetSaveLocation, createIfMissing: true, includeSubTypes: false, typeof(IPreference<string>))]
		private ScriptableObject _searchText;

		/// <summary>
		/// Set only inside the Data setter. While it is true, Property_ValueChanged drops events,
		/// so a snapshot write does not raise FiltersChanged up to five times.
		/// </summary>
		private bool _changingData;

		/// <summary>
		/// Each accessor casts its serialized asset on every call; an asset of the wrong preference
		/// type throws InvalidCastException on first use.
		/// </summary>
		public IPreference<string> CategoryFilter => (IPreference<string>)_categoryFilter;

		public IPreference<LEGOSetSortType> SortType => (IPreference<LEGOSetSortType>)_sortType;

		public IPreference<SortOrder> SortOrder => (IPreference<SortOrder>)_sortOrder;

		public IPreference<bool> CompleteSetFilter => (IPreference<bool>)_completeSetFilter;

		public IPreference<string> SearchText => (IPreference<string>)_searchText;

		public event Action FiltersChanged;

		public LEGOSetSearchPreferencesData Data
		{
			get => new LEGOSetSearchPreferencesData
			{
				CategoryFilter = CategoryFilter.Value,
				SetSortType = SortType.Value,
				SetSortOrder = SortOrder.Value,
				CompleteSetFilter = CompleteSetFilter.Value,
				SearchText = SearchText.Value
			};
			
			set
			{
				_changingData = true;
				CategoryFilter.Value = value.CategoryFilter;
				SortType.Value = value.SetSortType;
				SortOrder.Value = value.SetSortOrder;
				CompleteSetFilter.Value = value.CompleteSetFilter;
				SearchText.Value = value.SearchText;
				_changingData = false;
				// Fires after all five values are written, even if none of them differed, so
				// listeners see the whole snapshot at once.
				FiltersChanged?.Invoke();
			}
		}

		public LEGOSetSearchPreferencesData DefaultData => new LEGOSetSearchPreferencesData
		{
			CategoryFilter = CategoryFilter.DefaultValue,
			SetSortType = SortType.DefaultValue,
			SetSortOrder = SortOrder.DefaultValue,
			CompleteSetFilter = CompleteSetFilter.DefaultValue,
			SearchText = SearchText.DefaultValue
		};

		public string Key => "Script.Preference.LEGOSetSearchPreferences";

		/// <summary>
		/// Generic so one method can subscribe to the string, enum and bool preferences alike; T
		/// comes from each event's delegate type.
		/// </summary>
		private void Property_ValueChanged<T>(T oldValue, T newValue)
		{
			if (_changingData)
				return;

			FiltersChanged?.Invoke();
		}

		/// <summary>
		/// Must run before single-preference edits can raise FiltersChanged; Dispose has to remove
		/// the same five subscriptions.
		/// </summary>
		public void Initialize()
		{
			CategoryFilter.ValueChanged += Property_ValueChanged;
			SortType.ValueChanged       += Property_ValueChanged;
			SortOrder.ValueChanged      += Property_ValueChanged;
			CompleteSetFilter.ValueChanged += Property_ValueChanged;
			SearchText.ValueChanged += Property_ValueChanged;
		}

		public void Dispose()
		{
			CategoryFilter.ValueChanged -= Property_ValueChanged;
			SortType.ValueChanged       -= Property_ValueChanged;
			SortOrder.ValueChanged      -= Property_ValueChanged;
			CompleteSetFilter.ValueChanged -= Property_ValueChanged;
			SearchText.ValueChanged -= Property_ValueChanged;
		}
	}
}
