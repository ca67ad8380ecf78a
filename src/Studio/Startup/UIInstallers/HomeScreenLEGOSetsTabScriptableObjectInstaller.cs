/*
 * Binds the home screen LEGO sets tab view factory, built from a VisualElement. It also binds,
 * only if not already bound, the tab's presenter factory, which takes the home screen presenter,
 * the tab view and a Texture2D web cache.
 */
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    public class HomeScreenLEGOSetsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public override void InstallBindings()
        {
            Container.BindFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent, HomeScreenLEGOSetsTabViewComponent.Factory>();
            Container
                .BindFactory<
                    IHomeScreenPresenter, IHomeScreenLEGOSetsTabViewComponent, Application.Services.Backend.IWebCache<Texture2D>, IHomeScreenLEGOSetsTabPresenter,
                    IHomeScreenLEGOSetsTabPresenter.Factory>().To<HomeScreenLEGOSetsTabPresenter>().IfNotBound();
        }
    }
}
