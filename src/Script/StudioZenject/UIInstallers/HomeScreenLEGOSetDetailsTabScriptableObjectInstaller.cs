/*
 * Registers the factories for the home screen's LEGO set details tab. View components for set
 * items and for part-list items are each built from their own serialized UXML template. The tab's
 * view component and the tab's controller are registered as well. Each template reaches only its
 * own ViewComponentFactory through a conditional binding, the same pattern the home tab uses.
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
        fileName = "HomeScreenLEGOSetDetailsTabScriptableObjectInstaller",
        menuName = "Installers/HomeScreenLEGOSetDetailsTabScriptableObjectInstaller")]
    public class HomeScreenLEGOSetDetailsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Template used to build set item view components; it is injected only into that item's
        /// ViewComponentFactory.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetItemComponent;
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetPartListItemComponent;

        public override void InstallBindings()
        {
            // Conditional binding, needed because a second VisualTreeAsset is bound below for the
            // part-list items.
            Container.Bind<VisualTreeAsset>().FromInstance(_LEGOSetItemComponent)
                .WhenInjectedInto<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();
            Container.BindFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent, LEGOSetItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();
            
            // The part-list template gets its own scoped binding so it cannot be resolved by the
            // set item factory.
            Container.Bind<VisualTreeAsset>().FromInstance(_LEGOSetPartListItemComponent)
                .WhenInjectedInto<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();
            Container.BindFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();
            
            // The container builds the details tab view component directly from the VisualElement
            // given to Create.
            Container.BindFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent, HomeScreenLEGOSetDetailsTabViewComponent.Factory>();
            // The controller receives the home screen controller, the tab view component and the
            // texture web cache; IfNotBound leaves an existing registration of this factory
            // contract untouched.
            Container
                .BindFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent, Services.IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController,
                    IHomeScreenLEGOSetDetailsTabController.Factory>()
                .To<HomeScreenLEGOSetDetailsTabController>().IfNotBound();
        }
    }
}
