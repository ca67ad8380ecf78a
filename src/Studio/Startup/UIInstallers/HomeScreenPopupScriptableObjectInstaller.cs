/*
 * Registers the home screen's UI in the Zenject container. It binds layout assets for the home
 * screen, gallery items and image slides, plus factories for their view components and presenters,
 * and it runs six nested installer assets. Each nested installer is injected first so it can reach
 * the container, and its bindings then go into this same container. The main view and presenter
 * factories are bound after the tab installers, and a tracking service is created eagerly next to
 * them. Presenter factory bindings marked IfNotBound leave in place any binding already made for
 * the same factory.
 */
using Beltarel.Core;
using Script.ActivityTracking.Services;
using Script.UI_Script.Toolkit.Controllers;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.UI.Components;
using Studio.UI.Factories;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    public class HomeScreenPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {

        /// <summary>
        /// Layout for the whole home screen, passed to the main view factory helper near the end of
        /// InstallBindings.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _homeScreenUI;
        /// <summary>
        /// Per-item layout assets; each one reaches only its own generic view component factory,
        /// through the conditions below.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _galleryItemComponent;
        [SerializeField, Expandable] private VisualTreeAsset _imageSlideComponent;
        /// <summary>
        /// Nested installer assets, each injected and then run from InstallBindings, so an
        /// unassigned one stops installation with an exception.
        /// </summary>
        [SerializeField, Expandable] private TutorialBannerControllerScriptableObjectInstaller _tutorialBannerControllerScriptableObjectInstaller;

        [SerializeField, Expandable] private HomeScreenHomeTabScriptableObjectInstaller _homeTabScriptableObjectInstaller;
        [SerializeField, Expandable] private HomeScreenLEGOSetDetailsTabScriptableObjectInstaller legoSetDetailsTabScriptableObjectInstaller;
        [SerializeField, Expandable] private HomeScreenMyStudioTabScriptableObjectInstaller _myStudioTabScriptableObjectInstaller;
        [SerializeField, Expandable] private HomeScreenGalleryTabScriptableObjectInstaller _galleryTabScriptableObjectInstaller;
        [SerializeField, Expandable] private HomeScreenLEGOSetsTabScriptableObjectInstaller _setsTabScriptableObjectInstaller;

        public override void InstallBindings()
        {

            // Several VisualTreeAsset bindings share this container, so WhenInjectedInto limits
            // each one to the single generic view factory that should receive it; without the
            // condition, a VisualTreeAsset request would match more than one binding.
            Container.Bind<VisualTreeAsset>()
               .FromInstance(_galleryItemComponent)
               .WhenInjectedInto<ViewComponentFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>>();
            // Gallery item views are built by the generic view component factory from their
            // initialization data and the asset bound just above.
            Container.BindFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent, GalleryItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>>();
            
            Container.Bind<VisualTreeAsset>()
                .FromInstance(_imageSlideComponent)
                .WhenInjectedInto<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            Container.BindFactory<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            
            // Details tab views are created around an existing VisualElement passed at Create time
            // rather than from an asset.
            Container.BindFactory<VisualElement, HomeScreenModelDetailsTabViewComponent, HomeScreenModelDetailsTabViewComponent.Factory>();
            // IfNotBound keeps a binding for this presenter factory that was registered earlier,
            // so these bindings act as defaults.
            Container.BindFactory<GalleryModel, IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemPresenter, IGalleryItemPresenter.Factory>()
                .To<GalleryItemPresenter>()
                .IfNotBound();
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabPresenter, IHomeScreenModelDetailsTabPresenter.Factory>()
                .To<HomeScreenModelDetailsTabPresenter>()
                .IfNotBound();

            
            // Initialize all subscene installer.
            Container.Inject(_tutorialBannerControllerScriptableObjectInstaller);
            // Injecting first gives the nested installer this container; its InstallBindings then
            // adds bindings directly here, not to a child container.
            _tutorialBannerControllerScriptableObjectInstaller.InstallBindings();
            
            Container.Inject(_homeTabScriptableObjectInstaller);
            _homeTabScriptableObjectInstaller.InstallBindings();

            Container.Inject(legoSetDetailsTabScriptableObjectInstaller);
            legoSetDetailsTabScriptableObjectInstaller.InstallBindings();

            Container.Inject(_myStudioTabScriptableObjectInstaller);
            _myStudioTabScriptableObjectInstaller.InstallBindings();

            Container.Inject(_galleryTabScriptableObjectInstaller);
            _galleryTabScriptableObjectInstaller.InstallBindings();

            Container.Inject(_setsTabScriptableObjectInstaller);
            _setsTabScriptableObjectInstaller.InstallBindings();

            // Bind + Install Main Layout View + Presenter .

            Container.BindViewFactoryIfNotBound<IHomeScreenView, HomeScreenView, IHomeScreenView.Factory>(_homeScreenUI);
            Container.BindPresenterFactoryIfNotBound<IHomeScreenView, IHomeScreenPresenter, HomeScreenPresenter, IHomeScreenView.Factory, IHomeScreenPresenter.Factory>();
            
            // BindInterfacesTo exposes the service under every interface it implements, AsSingle
            // shares one instance, and NonLazy creates it when the container is built instead of
            // on first request.
            Container.BindInterfacesTo<HomeScreenTrackingService>().AsSingle().NonLazy();
        }

    }
}
