/*
 * Builds three independent sets of home screen gallery preferences, one each for the gallery, my
 * studio and my likes tab controllers. Seven preference assets set in the inspector act as
 * templates. Each set clones all seven and resets out-of-range enum values. It then wraps them in
 * a HomeScreenGalleryPreferences keyed by the controller's full type name and binds it so only the
 * matching controller receives it as IHomeScreenGalleryPreferences. Each set also gets its own
 * PreferenceManager, created at container start.
 */
using Beltarel.Core;
using Script.DataModels;
using Script.Preference;
using Script.Preference.Framework;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Script.StudioZenject.PreferenceInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenGalleryPreferencesInstaller", menuName = "Data/Installers/HomeScreenGalleryPreferencesInstaller")]
    public class HomeScreenGalleryPreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        private const string k_AssetSaveLocation = "Data/Preferences/HomeScreenGalleryPreferences";

        /// <summary>
        /// Each field's type array names the IPreference interface the assigned asset is cast to in
        /// CreatePreferencesFor. That cast throws if the asset does not implement it.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<string>) })]
        private ScriptableObject _categoryNameFilter;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<SortType>) })]
        private ScriptableObject _sortType;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<SortOrder>) })]
        private ScriptableObject _sortOrder;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<PublishedFilter>) })]
        private ScriptableObject _publishDateFilter;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<VisibilityFilter>) })]
        private ScriptableObject _visibilityFilter;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<MyModelPublishStatus>) })]
        private ScriptableObject _myModelsPublishStatusFilter;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new System.Type[] { typeof(IPreference<MyModelsSortType>) })]
        private ScriptableObject _myModelsSortType;

        public override void InstallBindings()
        {
            CreatePreferencesFor<HomeScreenGalleryTabController>();
            CreatePreferencesFor<HomeScreenMyStudioTabController>();
            CreatePreferencesFor<HomeScreenMyLikesTabController>();
        }

        /// <summary>
        /// Runs once per controller type T. Cloning every template gives each controller its own
        /// preference objects, so changing one tab's values does not alter the other tabs or the
        /// template assets.
        /// </summary>
        private void CreatePreferencesFor<T>()
        {
            IPreference<string> categoryNameFilter = (IPreference<string>) Object.Instantiate(_categoryNameFilter);
            IPreference<SortType> sortType = (IPreference<SortType>) Object.Instantiate(_sortType);
            IPreference<SortOrder> sortOrder = (IPreference<SortOrder>) Object.Instantiate(_sortOrder);
            IPreference<PublishedFilter> publishedFilter = (IPreference<PublishedFilter>) Object.Instantiate(_publishDateFilter);
            IPreference<VisibilityFilter> visibilityFilter = (IPreference<VisibilityFilter>) Object.Instantiate(_visibilityFilter);
            IPreference<MyModelPublishStatus> myModelMeModelsPublishStatusFilter = (IPreference<MyModelPublishStatus>) Object.Instantiate(_myModelsPublishStatusFilter);
            IPreference<MyModelsSortType> myModelsSortType = (IPreference<MyModelsSortType>) Object.Instantiate(_myModelsSortType);
            
            // Only the five enum preferences are checked. A stored number that names no enum
            // member is replaced, and default(...) here means the value 0. SortOrder and the
            // category string pass through as loaded.
            if (!System.Enum.IsDefined(typeof(SortType), sortType.Value))
            {
                sortType.Value = default(SortType);
            }
            
            if (!System.Enum.IsDefined(typeof(PublishedFilter), publishedFilter.Value))
            {
                publishedFilter.Value = default(PublishedFilter);
            }
            
            if (!System.Enum.IsDefined(typeof(VisibilityFilter), visibilityFilter.Value))
            {
                visibilityFilter.Value = default(VisibilityFilter);
            }
            
            // These two fall back to named members rather than to the zero value.
            if (!System.Enum.IsDefined(typeof(MyModelPublishStatus), myModelMeModelsPublishStatusFilter.Value))
            {
                myModelMeModelsPublishStatusFilter.Value = MyModelPublishStatus.All;
            }
            
            if (!System.Enum.IsDefined(typeof(MyModelsSortType), myModelsSortType.Value))
            {
                myModelsSortType.Value = MyModelsSortType.CreationDate;
            }

            // The full type name of T, which includes its namespace, is what tells the three
            // instances apart.
            HomeScreenGalleryPreferences homeScreenGalleryPreferences = new HomeScreenGalleryPreferences(typeof(T).FullName, categoryNameFilter, sortType, sortOrder,
                publishedFilter, visibilityFilter, myModelMeModelsPublishStatusFilter, myModelsSortType);
            
            // AsCached is used instead of AsSingle because the same concrete type is bound once
            // per call, three times in all, each time to a different instance.
            Container.BindInterfacesTo<HomeScreenGalleryPreferences>()
                .FromInstance(homeScreenGalleryPreferences)
                .AsCached();
            
            // WhenInjectedInto<T> restricts this binding so that only controller T receives this
            // instance when it asks for IHomeScreenGalleryPreferences.
            Container.Bind<IHomeScreenGalleryPreferences>()
                .FromInstance(homeScreenGalleryPreferences)
                .WhenInjectedInto<T>();
            
            // Each call adds its own manager for its own preferences object, created at container
            // start.
            Container.BindInterfacesTo<PreferenceManager<HomeScreenGalleryPreferencesData>>()
                .AsCached()
                .WithArguments(homeScreenGalleryPreferences)
                .NonLazy();
        }
    }
}
