/*
 * Places UI Toolkit views on top of NGUI widgets. For the selection sets panel, it feeds the
 * visual tree asset, the NGUI widget to cover and a sorting order into a private factory, then
 * binds the presenter and view behind the SelectionSetPanel feature flag. The factory creates a
 * view root, attaches an overlay manipulator tied to the widget and builds the view inside it.
 * Start then resolves the presenter so that it is created eagerly.
 */
namespace Studio.Startup.UIInstallers
{
    using JetBrains.Annotations;
    using Studio.Application.Configuration;
    using Studio.Startup.Utility;  
    using Studio.UI;
    using Studio.UI.Factories;  
    using UI_Script.Toolkit.Utility;
    using UnityEngine;
    using UnityEngine.UIElements;
    using Zenject;

    public class UIToolkitToNGuiElementInstaller : MonoInstaller
    {
        
        [SerializeField]
        private UIWidget _selectionSetsPanelOverlayOn;        
        
        [SerializeField]
        private VisualTreeAsset _selectionSetsPanelUI;        
        

        public override void InstallBindings()
        {
            BindViewOverlaidOnNgui<PartnerTool.UI.SelectionSets.SelectionSetsPanelView, PartnerTool.UI.SelectionSets.SelectionSetsPanelPresenter>(_selectionSetsPanelUI, _selectionSetsPanelOverlayOn, OptionalFeature.SelectionSetPanel);            

        }

        public override void Start()
        {  
            base.Start();
            // TryResolve returns null instead of throwing when no binding applies, for example
            // when the conditional binding does not match; the result is discarded.
            Container.TryResolve<PartnerTool.UI.SelectionSets.SelectionSetsPanelPresenter>();
        }

        private void BindViewOverlaidOnNgui<TViewConcrete, TController>(VisualTreeAsset asset, UIWidget uiWidget, OptionalFeature? optionalFeature = null, int sortingOrder = 0)
            where TViewConcrete : class, IView
            where TController : class
        {
            // These three instances reach only the constructor of the factory for this view type.
            // Each view type therefore gets its own sorting order, widget and asset, and the
            // values do not leak to other consumers of int, UIWidget or VisualTreeAsset.
            Container
                .BindInstance(sortingOrder)
                .WhenInjectedInto<ViewOverNguiFactory<TViewConcrete>>();

            Container
                .BindInstance(uiWidget)
                .WhenInjectedInto<ViewOverNguiFactory<TViewConcrete>>();
            Container
                .BindInstance(asset)
                .WhenInjectedInto<ViewOverNguiFactory<TViewConcrete>>();

            if (optionalFeature.HasValue)
            {
                Container.BindInterfacesAndSelfTo<TController>()
                    .AsSingle()
                    .WhenFeatureFlag(optionalFeature.Value);
                // No scope is set on the view, so every resolution of it runs the factory's Create
                // again.
                Container.BindInterfacesAndSelfTo<TViewConcrete>()
                    .FromFactory<TViewConcrete, ViewOverNguiFactory<TViewConcrete>>()
                    .WhenFeatureFlag(optionalFeature.Value);
            }
            else
            {
                Container.BindInterfacesAndSelfTo<TController>()
                    .AsSingle();
                Container.BindInterfacesAndSelfTo<TViewConcrete>()
                    .FromFactory<TViewConcrete, ViewOverNguiFactory<TViewConcrete>>();
            }
        }

        
        private class ViewOverNguiFactory<TView> : ViewFactoryBase<TView>, IFactory<TView> where TView : IView
        {
            private readonly UIWidget _uiWidget;

            public ViewOverNguiFactory(DiContainer container, VisualTreeAsset asset, IViewRoot.Factory viewRootFactory, IViewStack viewStack, UIWidget uiWidget, int sortingOrder) : base(container, asset, viewRootFactory, viewStack, sortingOrder)
            {
                _uiWidget = uiWidget;
            }

            /// <summary>
            /// The manipulator is attached to the root before the view is built inside it.
            /// </summary>
            public virtual TView Create()
            {
                IViewRoot viewRoot = CreateViewRoot();
                viewRoot.RootVisualElement.AddManipulator(new NGuiOverlayManipulator(_uiWidget));

                return CreateView(viewRoot);
            }
        }
    }
}
