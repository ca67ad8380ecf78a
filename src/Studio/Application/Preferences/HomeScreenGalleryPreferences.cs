/*
 * Groups seven injected gallery filter and sort preferences into one
 * HomeScreenGalleryPreferencesData snapshot and turns their single changes into one FiltersChanged
 * event. Zenject calls Initialize to subscribe one shared handler to every preference's
 * ValueChanged event, and Dispose removes it. Writing Data sets all seven values while a flag is
 * raised, so the per-value events are ignored, then fires FiltersChanged once. Key is built from a
 * sub-key passed to the constructor, so separate instances can be stored apart.
 */
using System;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Zenject;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Preferences
{
	public class HomeScreenGalleryPreferences : IHomeScreenGalleryPreferences, IInitializable, IDisposable
	{
		/// <summary>
		/// True only while the Data setter writes values; Property_ValueChanged checks it to skip
		/// events raised by those writes.
		/// </summary>
		private bool _changingData;

		public IPreference<string> CategoryFilter                 { get; }
		public IPreference<GalleryModelSortType> SortType         { get; }
		public IPreference<SortOrder>            SortOrder        { get; }
		public IPreference<GalleryPublishDateFilter> PublishDateFilter { get; }
		public IPreference<GalleryVisibilityFilter> VisibilityFilter { get; }
		public IPreference<MyModelPublishStatus>    MyModelsPublishStatusFilter        { get; }
		public IPreference<MyModelsSortType>        MyModelsSortType         { get; }
		public event Action FiltersChanged;

		public HomeScreenGalleryPreferencesData Data
		{
			get => new HomeScreenGalleryPreferencesData
			{
				CategoryNameFilter = CategoryFilter.Value, 
				SortType = SortType.Value, 
				SortOrder = SortOrder.Value, 
				PublishDateFilter = PublishDateFilter.Value, 
				VisibilityFilter = VisibilityFilter.Value, 
				MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.Value,
				MyModelsSortType = MyModelsSortType.Value
			};

			set
			{
				// Without the flag, a full restore would raise FiltersChanged once for every
				// ValueChanged these seven writes trigger, before the snapshot is fully applied.
				_changingData = true;
				CategoryFilter.Value = value.CategoryNameFilter;
				SortType.Value = value.SortType;
				SortOrder.Value = value.SortOrder;
				PublishDateFilter.Value = value.PublishDateFilter;
				VisibilityFilter.Value = value.VisibilityFilter;
				MyModelsPublishStatusFilter.Value = value.MyModelsPublishStatusFilter;
				MyModelsSortType.Value = value.MyModelsSortType;
				_changingData = false;
				// Fires even when every written value equals the old one, so listeners refresh
				// exactly once after any restore.
				FiltersChanged?.Invoke();
			}
		}

		public HomeScreenGalleryPreferencesData DefaultData => new HomeScreenGalleryPreferencesData
		{
			CategoryNameFilter = CategoryFilter.DefaultValue,
			SortType = SortType.DefaultValue,
			SortOrder = SortOrder.DefaultValue,
			PublishDateFilter = PublishDateFilter.DefaultValue,
			VisibilityFilter = VisibilityFilter.DefaultValue,
			MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.DefaultValue,
			MyModelsSortType = MyModelsSortType.DefaultValue
		};

		public string Key { get; }

		public HomeScreenGalleryPreferences(
			string subKey,
			IPreference<string> categoryFilter,
			IPreference<GalleryModelSortType> sortType,
			IPreference<SortOrder> sortOrder,
			IPreference<GalleryPublishDateFilter> publishDateFilter,
			IPreference<GalleryVisibilityFilter> visibilityFilter,
			IPreference<MyModelPublishStatus> myModelsPublishStatusFilter,
			IPreference<MyModelsSortType> myModelsSortType
		)
		{
			CategoryFilter = categoryFilter;
			SortType = sortType;
			SortOrder = sortOrder;
			PublishDateFilter = publishDateFilter;
			VisibilityFilter = visibilityFilter;
			MyModelsPublishStatusFilter = myModelsPublishStatusFilter;
			MyModelsSortType = myModelsSortType;
			// For example, a subKey of "Home" gives the key
			// "Script.Preference.HomeScreenGalleryPreferences.Home".
			Key = "Script.Preference.HomeScreenGalleryPreferences." + subKey;
		}

		/// <summary>
		/// Until this runs, edits to single preferences raise no FiltersChanged; only the Data
		/// setter does.
		/// </summary>
		public void Initialize()
		{
			CategoryFilter.ValueChanged                 += Property_ValueChanged;
			SortType.ValueChanged                       += Property_ValueChanged;
			SortOrder.ValueChanged                      += Property_ValueChanged;
			PublishDateFilter.ValueChanged              += Property_ValueChanged;
			VisibilityFilter.ValueChanged               += Property_ValueChanged;
			MyModelsPublishStatusFilter.ValueChanged    += Property_ValueChanged;
			MyModelsSortType.ValueChanged               += Property_ValueChanged;
		}

		/// <summary>
		/// Removes the same handler from each of the seven events subscribed in Initialize.
		/// </summary>
		public void Dispose()
		{
			CategoryFilter.ValueChanged                 -= Property_ValueChanged;
			SortType.ValueChanged                       -= Property_ValueChanged;
			SortOrder.ValueChanged                      -= Property_ValueChanged;
			PublishDateFilter.ValueChanged              -= Property_ValueChanged;
			VisibilityFilter.ValueChanged               -= Property_ValueChanged;
			MyModelsPublishStatusFilter.ValueChanged    -= Property_ValueChanged;
			MyModelsSortType.ValueChanged               -= Property_ValueChanged;
		}

		/// <summary>
		/// One generic handler serves all seven preferences. T is inferred from each event's
		/// delegate type, and the old and new values are not inspected.
		/// </summary>
		private void Property_ValueChanged<T>(T oldValue, T newValue)
		{
			if (_changingData)
				return;

			FiltersChanged?.Invoke();
		}
	}
}
