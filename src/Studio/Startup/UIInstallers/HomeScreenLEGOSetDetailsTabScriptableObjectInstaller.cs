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
    [CreateAssetMenu(fileName = "HomeScreenLEGOSetDetailsTabScriptableObjectInstaller", menuName = "Installers/HomeScreenLEGOSetDetailsTabScriptableObjectInstaller")]
    public class HomeScreenLEGOSetDetailsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetItemComponent = default;
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetPartListItemComponent = default;

        /// <summary>
        /// Each of the two item view factories receives its own asset through a WhenInjectedInto
        /// condition, so the two VisualTreeAsset bindings here do not compete. The LEGO set item
        /// presenter factory that pairs with these views is bound in the home tab installer, not
        /// here.
        /// </summary>
        public override void InstallBindings()
        {
            // The asset is handed only to the ViewComponentFactory closed over the LEGO set item
            // types.
            Container.Bind<VisualTreeAsset>().FromInstance(_LEGOSetItemComponent).WhenInjectedInto<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();
            Container.BindFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent, LEGOSetItemViewComponent.Factory>().FromFactory<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();
            
            // This second asset binding differs from the first only by its target factory type.
            // That target is what keeps the two assets apart.
            Container.Bind<VisualTreeAsset>().FromInstance(_LEGOSetPartListItemComponent).WhenInjectedInto<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();
            Container.BindFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent.Factory>().FromFactory<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent, HomeScreenLEGOSetDetailsTabViewComponent.Factory>();
            // IfNotBound skips this binding when the presenter factory contract already has one.
            Container.BindFactory<IHomeScreenPresenter, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabPresenter, IHomeScreenLEGOSetDetailsTabPresenter.Factory>().To<HomeScreenLEGOSetDetailsTabPresenter>().IfNotBound();
        }
    }
}
