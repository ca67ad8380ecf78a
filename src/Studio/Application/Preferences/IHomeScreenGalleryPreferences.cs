/*
 * Holds the home screen gallery's filter and sort choices, each as its own typed preference, with
 * a FiltersChanged event for listeners. The using aliases bind MyModelPublishStatus,
 * MyModelsSortType and SortOrder to specific namespaces, so these property types resolve there
 * even where other types share those names.
 */
using System;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Preferences
{
    public interface IHomeScreenGalleryPreferences : IPreferences<HomeScreenGalleryPreferencesData>
    {
        IPreference<string>                   CategoryFilter             { get; }
        IPreference<GalleryModelSortType>     SortType                   { get; }
        IPreference<SortOrder>                SortOrder                  { get; }
        IPreference<GalleryPublishDateFilter> PublishDateFilter          { get; }
        IPreference<GalleryVisibilityFilter>  VisibilityFilter           { get; }
        IPreference<MyModelPublishStatus>     MyModelsPublishStatusFilter { get; }
        IPreference<MyModelsSortType>         MyModelsSortType           { get; }

        event Action FiltersChanged;
    }
}
