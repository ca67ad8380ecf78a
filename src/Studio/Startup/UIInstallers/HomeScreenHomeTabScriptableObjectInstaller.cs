/*
 * Wires the home screen home tab in the container. It binds view factories for recent-file and
 * featured items, each fed its own UI asset. It also binds the tab view factory and presenter
 * factories for LEGO set items, recent files, featured items and the tab itself.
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
    [CreateAssetMenu(fileName = "HomeScreenHomeTabScriptableObjectInstaller", menuName = "Installers/HomeScreenHomeTabScriptableObjectInstaller")]
    public class HomeScreenHomeTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable] private VisualTreeAsset _recentItemComponent = default;
        [SerializeField, Expandable] private VisualTreeAsset _featuredItemComponent = default;

        public override void InstallBindings()
        {
            // WhenInjectedInto scopes this asset to one closed ViewComponentFactory type, so each
            // factory gets its own asset. Without the condition, this binding and the
            // featured-item one below would both match a VisualTreeAsset request.
            Container.Bind<VisualTreeAsset>().FromInstance(_recentItemComponent).WhenInjectedInto<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();
            // FromFactory sends Factory.Create(data) calls to the ViewComponentFactory, which
            // receives the asset bound just above.
            Container.BindFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent, RecentFileItemViewComponent.Factory>().FromFactory<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();
            
            Container.Bind<VisualTreeAsset>().FromInstance(_featuredItemComponent).WhenInjectedInto<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();
            Container.BindFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent, FeaturedItemViewComponent.Factory>().FromFactory<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenHomeTabViewComponent, HomeScreenHomeTabViewComponent.Factory>();
            // Each presenter factory binding uses IfNotBound, so a factory contract bound earlier
            // elsewhere is left alone. The view factory bindings in this method have no such
            // check.
            Container.BindFactory<LEGOSetInfo, IWebCache<Texture2D>, ILEGOSetItemPresenter, ILEGOSetItemPresenter.Factory>().To<LEGOSetItemPresenter>().IfNotBound();
            Container.BindFactory<IRecentFileItemViewComponent, IRecentFileItemPresenter.InitializationData, IHomeScreenFileOpener, IRecentFileItemPresenter, IRecentFileItemPresenter.Factory>().To<RecentFileItemPresenter>().IfNotBound();
            Container.BindFactory<FeaturedItem, IWebCache<Texture2D>, IFeaturedItemPresenter, IFeaturedItemPresenter.Factory>().To<FeaturedItemPresenter>().IfNotBound();
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabPresenter, IHomeScreenHomeTabPresenter.Factory>().To<HomeScreenHomeTabPresenter>().IfNotBound();
        }
    }
}
