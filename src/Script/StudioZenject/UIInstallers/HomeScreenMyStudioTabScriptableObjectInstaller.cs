/*
 * Registers the factories for the combined My Studio and My Likes area of the home screen. One
 * UXML template backs the My Studio item view components. A single view component factory serves
 * the combined tab. Three controller factories cover the combined tab, the My Likes tab and the My
 * Studio tab, and a fourth builds one controller per user item. Both per-tab controllers receive
 * the combined view component alongside their own tab view, so they work on the same shared view.
 */
using Beltarel.Core;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Factories;
using UnityEngine;
using UnityEngine.UIElements;
using IWebCache = Script.Services.IWebCache<UnityEngine.Texture2D>;
using Zenject;
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(
        fileName = "HomeScreenMyStudioTabScriptableObjectInstaller",
        menuName = "Installers/HomeScreenMyStudioTabScriptableObjectInstaller")]
    public class HomeScreenMyStudioTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Template injected only into the ViewComponentFactory for My Studio items.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _myStudioItemComponent;
        public override void InstallBindings()
        {
            Container.Bind<VisualTreeAsset>().FromInstance(_myStudioItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData,
                    MyStudioItemViewComponent>>();
            // Create takes an item's InitializationData and hands it to the ViewComponentFactory,
            // which holds the template bound above.
            Container.BindFactory<IMyStudioItemViewComponent.InitializationData,
                    MyStudioItemViewComponent, MyStudioItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData,
                    MyStudioItemViewComponent>>();

            // One view component type, named for both tabs, serves My Studio and My Likes.
            Container.BindFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent,
                HomeScreenMyStudioAndMyLikesTabViewComponent.Factory>();
            Container
                .BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache,
                    IHomeScreenMyStudioAndMyLikesTabController, IHomeScreenMyStudioAndMyLikesTabController.Factory>()
                .To<HomeScreenMyStudioAndMyLikesTabController>().IfNotBound();
            // My Likes controller: its factory parameters are the combined view component, its own
            // tab view component and the cache, in that order.
            Container
                .BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent,
                    IHomeScreenMyLikesTabViewComponent,
                    IWebCache, IHomeScreenMyLikesTabController, IHomeScreenMyLikesTabController.Factory>()
                .To<HomeScreenMyLikesTabController>().IfNotBound();
            // Item controllers are made one per UserModel, each sharing the cache passed to
            // Create.
            Container
                .BindFactory<UserModel, IWebCache, IMyStudioItemController,
                    IMyStudioItemController.Factory>()
                .To<MyStudioItemController>().IfNotBound();

            // Mirrors the My Likes binding, with the My Studio tab view component in the third
            // position.
            Container
                .BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent,
                    IHomeScreenMyStudioTabViewComponent, IWebCache,
                    IHomeScreenMyStudioTabController, IHomeScreenMyStudioTabController.Factory>()
                .To<HomeScreenMyStudioTabController>().IfNotBound();
        }
    }
}
