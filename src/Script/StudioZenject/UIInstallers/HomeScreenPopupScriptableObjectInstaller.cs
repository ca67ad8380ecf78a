/*
 * Top-level installer for the home screen popup. It first binds the gallery item and image-slide
 * view component factories and the model details tab directly. It then runs six nested installer
 * assets against the same container. Finally it binds the home screen view and controller
 * factories and a tracking service. The nested installers are held as serialized fields, so each
 * must be injected with this container before its InstallBindings runs. Because many bindings here
 * and in the nested installers use IfNotBound, the order of these calls decides which registration
 * of a repeated contract is kept.
 */
using Beltarel.Core;
using Script.ActivityTracking.Services;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using Studio.UI.Factories;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    public class HomeScreenPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Template for the whole home screen, passed to the view factory binding at the end of
        /// InstallBindings.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _homeScreenUI;
        
        [SerializeField, Expandable] private VisualTreeAsset _galleryItemComponent;

        [SerializeField, Expandable]
        private VisualTreeAsset _imageSlideComponent;

        /// <summary>
        /// Nested installer assets; every one must be assigned, since InstallBindings injects and
        /// runs each of them unconditionally.
        /// </summary>
        [SerializeField, Expandable]
        private TutorialBannerControllerScriptableObjectInstaller _tutorialBannerControllerScriptableObjectInstaller;
        [SerializeField, Expandable]
        private HomeScreenHomeTabScriptableObjectInstaller _homeTabScriptableObjectInstaller;
        [SerializeField, Expandable]
        private HomeScreenLEGOSetDetailsTabScriptableObjectInstaller legoSetDetailsTabScriptableObjectInstaller;
        [SerializeField, Expandable]
        private HomeScreenMyStudioTabScriptableObjectInstaller _myStudioTabScriptableObjectInstaller;
        [SerializeField, Expandable]
        private HomeScreenGalleryTabScriptableObjectInstaller _galleryTabScriptableObjectInstaller;
        [SerializeField, Expandable]
        private HomeScreenLEGOSetsTabScriptableObjectInstaller _setsTabScriptableObjectInstaller;

        public override void InstallBindings()
        {
            // Scoped so the gallery item template does not collide with the other VisualTreeAsset
            // bindings that the nested installers add to this container.
            Container.Bind<VisualTreeAsset>().FromInstance(_galleryItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IGalleryItemViewComponent.InitializationData,
                    GalleryItemViewComponent>>();
            Container.BindFactory<IGalleryItemViewComponent.InitializationData,
                    GalleryItemViewComponent, GalleryItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IGalleryItemViewComponent.InitializationData,
                    GalleryItemViewComponent>>();
            
            // Image slides use ImageSlideData directly as the creation parameter rather than a
            // nested InitializationData type.
            Container.Bind<VisualTreeAsset>().FromInstance(_imageSlideComponent)
                .WhenInjectedInto<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            Container.BindFactory<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenModelDetailsTabViewComponent, HomeScreenModelDetailsTabViewComponent.Factory>();
            // Each gallery item controller is built for one UserModel with a like-status updater
            // and the texture cache, all supplied to Create.
            Container.BindFactory<Studio.NorveVik.Models.Gallery.UserModel, IGalleryModelLikeStatusUpdater, 
                    Services.IWebCache<Texture2D>, IGalleryItemController, IGalleryItemController.Factory>()
                .To<GalleryItemController>().IfNotBound();
            Container.BindFactory<IHomeScreenController, IHomeScreenModelDetailsTabViewComponent, Services.IWebCache<Texture2D>, 
                    IHomeScreenModelDetailsTabController, IHomeScreenModelDetailsTabController.Factory>()
                .To<HomeScreenModelDetailsTabController>().IfNotBound();

            // Injecting first gives the nested installer this container, so its InstallBindings
            // adds to the same container the popup uses.
            Container.Inject(_tutorialBannerControllerScriptableObjectInstaller);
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

            // The home screen view factory is registered after all tab factories, using the
            // _homeScreenUI template.
            UIInjectionUtility.BindViewFactoryIfNotBound<IHomeScreenView, HomeScreenView, IHomeScreenView.Factory>(Container, _homeScreenUI);
            // The controller factory is tied to IHomeScreenView; the tab controllers bound above
            // take IHomeScreenController as a Create parameter.
            UIInjectionUtility
                .BindControllerFactoryIfNotBound<IHomeScreenView, IHomeScreenController, HomeScreenController,
                    IHomeScreenView.Factory, IHomeScreenController.Factory>(Container);
            
            // All interfaces of the tracking service resolve to one shared instance, created when
            // the container starts rather than on first request.
            Container.BindInterfacesTo<HomeScreenTrackingService>().AsSingle().NonLazy();
        }
    }
}
