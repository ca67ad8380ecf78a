/*
 * Creates views on their own roots. Each Create makes a new view root, sets its sorting order and
 * fills it from the UXML asset. Zenject then builds the view with that root, and with a parameter
 * in the second form, and the view is registered with the view stack.
 */
using Zenject;
using UnityEngine.UIElements;

namespace Studio.UI.Factories
{
    public abstract class ViewFactoryBase<TView> where TView : IView
    {
        readonly DiContainer _container;
        readonly VisualTreeAsset _asset;
        readonly IViewRoot.Factory _viewRootFactory;
        readonly IViewStack _viewStack;
        /// <summary>
        /// Every root this factory makes gets this same value, so all its views share one layer
        /// order.
        /// </summary>
        readonly float _sortingOrder;

        protected ViewFactoryBase(DiContainer container, VisualTreeAsset asset, IViewRoot.Factory viewRootFactory, IViewStack viewStack, float sortingOrder)
        {
            _container = container;
            _asset = asset;
            _viewRootFactory = viewRootFactory;
            _viewStack = viewStack;
            _sortingOrder = sortingOrder;
        }

        protected TView CreateView(params object[] args)
        {
            var view = _container.Instantiate<TView>(args);
            // Registration comes only after construction succeeds, so a constructor that throws
            // leaves the stack unchanged.
            _viewStack.AddView(view);
            return view;
        }

        protected IViewRoot CreateViewRoot()
        {
            var viewRoot = _viewRootFactory.Create();
            viewRoot.SortingOrder = _sortingOrder;
            // Filled before the view is built, so the view's constructor gets a root that already
            // holds the asset's elements.
            viewRoot.Populate(_asset);
            return viewRoot;
        }
    }

    public class ViewFactory<TView> : ViewFactoryBase<TView>, IFactory<TView>
        where TView : IView
    {
        public ViewFactory(
            DiContainer container,
            VisualTreeAsset asset,
            IViewRoot.Factory viewRootFactory,
            IViewStack viewStack,
            float sortingOrder) : base(container, asset, viewRootFactory, viewStack, sortingOrder)
        {
        }

        public virtual TView Create()
        {
            return CreateView(CreateViewRoot());
        }
    }
    
    public class ViewFactory<TParam, TView> : ViewFactoryBase<TView>, IFactory<TParam, TView>
        where TView : IView
    {
        public ViewFactory(
            DiContainer container,
            VisualTreeAsset asset,
            IViewRoot.Factory viewRootFactory,
            IViewStack viewStack,
            float sortingOrder) : base(container, asset, viewRootFactory, viewStack, sortingOrder)
        {
        }

        public virtual TView Create(TParam param)
        {
            return CreateView(CreateViewRoot(), param);
        }
    }
}
