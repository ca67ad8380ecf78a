/*
 * Builds three separate home-screen gallery preference sets, one per tab presenter, from the same
 * seven serialized preference assets. InstallBindings calls CreatePreferencesFor once for each
 * presenter type. Each call clones every asset and resets enum values that no longer name a member
 * to a default. It then wraps the clones in a HomeScreenGalleryPreferences given the presenter's
 * full type name, binds that object so only that presenter has it injected, and binds a non-lazy
 * PreferenceManager for it.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using System;
    using Beltarel.Core;
    using Application.Preferences;
    using DataModel.BackendData;
    using DataModel.Preferences.Data;
    using Presentation.UI.Presenters.HomeScreen;
    using PreferencesFramework;
    using UnityEngine;
    using Zenject;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

    [CreateAssetMenu(fileName = "HomeScreenGalleryPreferencesInstaller", menuName = "Installers/HomeScreenGalleryPreferencesInstaller")]
    public class HomeScreenGalleryPreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        private const string k_AssetSaveLocation = "/Data/PreferencesHomeScreenGalleryPreferences";

        /// <summary>
        /// These assets are templates that are only ever cloned. Each must implement the
        /// IPreference type named in its attribute, or the matching cast in CreatePreferencesFor
        /// throws InvalidCastException at install time.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<string>) })] private ScriptableObject _categoryNameFilter;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<GalleryModelSortType>) })] private ScriptableObject _sortType;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<SortOrder>) })] private ScriptableObject _sortOrder;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<GalleryPublishDateFilter>) })] private ScriptableObject _publishDateFilter;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<GalleryVisibilityFilter>) })] private ScriptableObject _visibilityFilter;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<MyModelPublishStatus>) })] private ScriptableObject _myModelsPublishStatusFilter;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<MyModelsSortType>) })] private ScriptableObject _myModelsSortType;

        public override void InstallBindings()
        {
            // Each call adds a complete set of bindings for one presenter, so a new tab needs its
            // own call with its presenter type.
            CreatePreferencesFor<HomeScreenGalleryTabPresenter>();
            CreatePreferencesFor<HomeScreenMyStudioTabPresenter>();
            CreatePreferencesFor<HomeScreenMyLikesTabPresenter>();
        }

        private void CreatePreferencesFor<T>()
        {
            // Instantiate Preferences
            var categoryNamePreferenceInstance = (IPreference<string>)Instantiate(_categoryNameFilter);
            // Instantiate returns a copy of the asset, so values set here or later change only
            // this tab's copy, not the template or the other tabs' copies.
            var sortTypePreferenceInstance = (IPreference<GalleryModelSortType>)Instantiate(_sortType);
            var sortOrderPreferenceInstance = (IPreference<SortOrder>)Instantiate(_sortOrder);
            var publishDateFilterPreferenceInstance = (IPreference<GalleryPublishDateFilter>)Instantiate(_publishDateFilter);
            var visibilityFilterPreferenceInstance = (IPreference<GalleryVisibilityFilter>)Instantiate(_visibilityFilter);
            var myModelsPublishStatusFilterPreferenceInstance = (IPreference<MyModelPublishStatus>)Instantiate(_myModelsPublishStatusFilter);
            var myModelsSortTypePreferenceInstance = (IPreference<MyModelsSortType>)Instantiate(_myModelsSortType);

            // Validate Preference Values
            if (!Enum.IsDefined(typeof(GalleryModelSortType), sortTypePreferenceInstance.Value))
            {
                // Enum.IsDefined catches a stored number that names no member: a Value of
                // (GalleryModelSortType)99 is reset to MostLiked here. The category name and sort
                // order are not checked.
                sortTypePreferenceInstance.Value = GalleryModelSortType.MostLiked;
            }

            if (!Enum.IsDefined(typeof(GalleryPublishDateFilter), publishDateFilterPreferenceInstance.Value))
            {
                publishDateFilterPreferenceInstance.Value = GalleryPublishDateFilter.AllTime;
            }

            if (!Enum.IsDefined(typeof(GalleryVisibilityFilter), visibilityFilterPreferenceInstance.Value))
            {
                visibilityFilterPreferenceInstance.Value = GalleryVisibilityFilter.Public;
            }

            if (!Enum.IsDefined(typeof(MyModelPublishStatus), myModelsPublishStatusFilterPreferenceInstance.Value))
            {
                myModelsPublishStatusFilterPreferenceInstance.Value = MyModelPublishStatus.Public;
            }

            if (!Enum.IsDefined(typeof(MyModelsSortType), myModelsSortTypePreferenceInstance.Value))
            {
                myModelsSortTypePreferenceInstance.Value = MyModelsSortType.Newest;
            }

            // Install bindings
            var preferenceObject = new HomeScreenGalleryPreferences(
                typeof(T).FullName,
                categoryNamePreferenceInstance,
                sortTypePreferenceInstance,
                sortOrderPreferenceInstance,
                publishDateFilterPreferenceInstance,
                visibilityFilterPreferenceInstance,
                myModelsPublishStatusFilterPreferenceInstance,
                myModelsSortTypePreferenceInstance
            );

            // This runs once per presenter, so every interface of HomeScreenGalleryPreferences
            // ends up with three bindings.
            Container.BindInterfacesTo<HomeScreenGalleryPreferences>().FromInstance(preferenceObject).AsCached();

            // This conditional binding is what gives each presenter its own set: a T receives this
            // instance for IHomeScreenGalleryPreferences, not one of the other two.
            Container.Bind<IHomeScreenGalleryPreferences>()
                .FromInstance(preferenceObject)
                .WhenInjectedInto<T>();

            // NonLazy creates the manager when the container is built, and WithArguments hands it
            // this tab's preference object, so each of the three managers works on a different
            // set.
            Container.BindInterfacesTo<PreferenceManager<HomeScreenGalleryPreferencesData>>()
                .AsCached()
                .WithArguments(preferenceObject)
                .NonLazy();
        }
    }
}
