/*
 * Registers a factory for the gallery tab view component, built from a VisualElement. It also
 * registers a factory for the gallery tab controller, built from the home screen controller, that
 * view component and a texture web cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    /// <summary>
    /// Bind HomeScreenGalleryTabViewComponent and its factory <br />
    /// Bind HomeScreenGalleryTabController and its factory IHomeScreenGalleryTabController.Factory
    /// </summary>
    public class HomeScreenGalleryTabScriptableObjectInstaller : ScriptableObjectInstaller 
    {
        public override void InstallBindings()
        {
            Container.BindFactory<VisualElement, HomeScreenGalleryTabViewComponent, HomeScreenGalleryTabViewComponent.Factory>();
            // The controller factory creates HomeScreenGalleryTabController behind its interface
            // and is skipped when already bound; the view factory has no such check.
            Container
                .BindFactory<IHomeScreenController, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>, IHomeScreenGalleryTabController, IHomeScreenGalleryTabController.Factory>()
                .To<HomeScreenGalleryTabController>()
                .IfNotBound();
        }
    }
}
