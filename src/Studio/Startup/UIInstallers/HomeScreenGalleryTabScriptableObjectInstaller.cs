/*
 * Binds the two factories the home screen gallery tab needs. One builds the tab's view component
 * from a VisualElement. The other builds its presenter from the home screen presenter, that tab
 * view and a Texture2D web cache.
 */
namespace Studio.Startup.UIInstallers
{
    using Presentation.UI.Presenters.HomeScreen;
    using Studio.View.SubComponents.HomeScreen.Tabs;
    using UnityEngine;
    using UnityEngine.UIElements;
    using Zenject;

    public class HomeScreenGalleryTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public override void InstallBindings()
        {
            Container.BindFactory<VisualElement, HomeScreenGalleryTabViewComponent, HomeScreenGalleryTabViewComponent.Factory>();
            
            // IfNotBound leaves any existing binding of this presenter factory contract in place.
            Container
                .BindFactory<IHomeScreenPresenter, IHomeScreenGalleryTabViewComponent, Studio.Application.Services.Backend.IWebCache<Texture2D>, IHomeScreenGalleryTabPresenter, IHomeScreenGalleryTabPresenter.Factory>()
                .To<HomeScreenGalleryTabPresenter>().IfNotBound();
        }
    }
}
