/*
 * Registers Zenject factories for the home screen's sets tab. One builds the view component over a
 * VisualElement; the other builds its controller from the home screen controller, that view and a
 * texture web cache.
 */
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    public class HomeScreenLEGOSetsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public override void InstallBindings()
        {
            Container.BindFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent, 
                HomeScreenLEGOSetsTabViewComponent.Factory>();
            // IfNotBound keeps any other binding of this factory in place.
            Container
                .BindFactory<IHomeScreenController, IHomeScreenLEGOSetsTabViewComponent, Services.IWebCache<Texture2D>, IHomeScreenLEGOSetsTabController, 
                    IHomeScreenLEGOSetsTabController.Factory>()
                .To<HomeScreenLEGOSetsTabController>().IfNotBound();
        }
    }
}
