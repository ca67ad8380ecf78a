/*
 * Wires the My Studio and My Likes home screen tabs. One item view factory uses the asset set on
 * this installer, and a single combined view factory serves both tabs. The combined presenter and
 * each tab's presenter take that combined view, and the per-tab presenters also take their own tab
 * view component.
 */
using Beltarel.Core;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.UI.Factories;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenMyStudioTabScriptableObjectInstaller", menuName = "Installers/HomeScreenMyStudioTabScriptableObjectInstaller")]
    public class HomeScreenMyStudioTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable] private VisualTreeAsset _myStudioItemComponent = default;

        public override void InstallBindings()
        {
            // The condition limits this asset to the My Studio item ViewComponentFactory.
            Container.Bind<VisualTreeAsset>().FromInstance(_myStudioItemComponent).WhenInjectedInto<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>>();
            Container.BindFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent, MyStudioItemViewComponent.Factory>().FromFactory<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent, HomeScreenMyStudioAndMyLikesTabViewComponent.Factory>();
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabPresenter, IHomeScreenMyStudioAndMyLikesTabPresenter.Factory>().To<HomeScreenMyStudioAndMyLikesTabPresenter>().IfNotBound();
            // The My Likes presenter is created from both the shared combined view and its own tab
            // view. The My Studio presenter factory below follows the same shape.
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabPresenter, IHomeScreenMyLikesTabPresenter.Factory>().To<HomeScreenMyLikesTabPresenter>().IfNotBound();
            // Item presenters are built per GalleryModel, together with the shared Texture2D web
            // cache.
            Container.BindFactory<GalleryModel, IWebCache<Texture2D>, IMyStudioItemPresenter, IMyStudioItemPresenter.Factory>().To<MyStudioItemPresenter>().IfNotBound();
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabPresenter, IHomeScreenMyStudioTabPresenter.Factory>().To<HomeScreenMyStudioTabPresenter>().IfNotBound();
        }
    }
}
