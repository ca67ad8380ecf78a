/*
 * Registers the Zenject factories that build the home screen's home tab. Recent-file and featured
 * item view components are built by ViewComponentFactory from two UXML templates set on this
 * asset. The tab's own view component is built by the container, and the controllers for LEGO set,
 * recent-file and featured items and for the tab are registered too. Each template is bound as
 * VisualTreeAsset only for injection into its matching factory, so the two templates share one
 * contract without clashing.
 */
using Beltarel.Core;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Factories;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(
        fileName = "HomeScreenHomeTabScriptableObjectInstaller",
        menuName = "Installers/HomeScreenHomeTabScriptableObjectInstaller")]
    public class HomeScreenHomeTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// UXML template set in the inspector and handed only to the factory that builds
        /// recent-file item view components.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _recentItemComponent;
        [SerializeField, Expandable] private VisualTreeAsset _featuredItemComponent;
        
        public override void InstallBindings()
        {
            // The WhenInjectedInto condition scopes this template to one factory type. Without it,
            // the second VisualTreeAsset binding below would leave the contract ambiguous for its
            // consumers.
            Container.Bind<VisualTreeAsset>().FromInstance(_recentItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();
            // Create takes the item's InitializationData and delegates building to the
            // ViewComponentFactory, which receives the template bound just above.
            Container.BindFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent, RecentFileItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();

            // Same pairing as above: the featured item template reaches only its own
            // ViewComponentFactory.
            Container.Bind<VisualTreeAsset>().FromInstance(_featuredItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();
            Container.BindFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent, FeaturedItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();
            
            // With no FromFactory, the container constructs the tab view component itself and
            // supplies the VisualElement passed to Create as a constructor argument.
            Container.BindFactory<VisualElement, HomeScreenHomeTabViewComponent, HomeScreenHomeTabViewComponent.Factory>();
            // IfNotBound skips this binding when the container already has this factory contract,
            // so a registration made earlier keeps precedence; the same holds for the three
            // controller factories below.
            Container
                .BindFactory<Services.LEGOSetImport.Categories.LEGOSetQueryResultItem, Services.IWebCache<Texture2D>,
                    UI_Script.Toolkit.Controllers.HomeScreen.ILEGOSetItemController, UI_Script.Toolkit.Controllers.HomeScreen.ILEGOSetItemController.Factory>()
                .To<LEGOSetItemController>().IfNotBound();
            Container
                .BindFactory<UI_Script.Toolkit.Views.IRecentFileItemViewComponent, UI_Script.Toolkit.Views.IRecentFileItemController.InitializationData,
                    UI_Script.Toolkit.Controllers.HomeScreen.IFileOpener, UI_Script.Toolkit.Views.IRecentFileItemController, IRecentFileItemController.Factory>()
                .To<RecentFileItemController>().IfNotBound();
            Container
                .BindFactory<Services.FeaturedItems.FeaturedItem, Services.IWebCache<Texture2D>, UI_Script.Toolkit.Controllers.HomeScreen.IFeaturedItemController,
                    UI_Script.Toolkit.Controllers.HomeScreen.IFeaturedItemController.Factory>()
                .To<FeaturedItemController>().IfNotBound();
            Container
                .BindFactory<IHomeScreenController, IHomeScreenHomeTabViewComponent, Services.IWebCache<Texture2D>, IHomeScreenHomeTabController,
                    UI_Script.Toolkit.Controllers.HomeScreen.IHomeScreenHomeTabController.Factory>()
                .To<HomeScreenHomeTabController>().IfNotBound();
        }
    }
}
