/*
 * Builds a presenter paired with a newly made view. The view comes from its own Zenject
 * placeholder factory, then the container instantiates the presenter. The view, and in the second
 * form a caller parameter too, are passed as extra constructor arguments, and other dependencies
 * are resolved by injection.
 */
using Zenject;

namespace Studio.UI.Factories
{
    public class PresenterFactory<TView, TPresenter, TViewFactory> : IFactory<TPresenter>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        readonly DiContainer _container;
        readonly TViewFactory _viewFactory;

        public PresenterFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TPresenter Create()
        {
            // The view is created first, so it already exists when the presenter's constructor
            // runs.
            var view = _viewFactory.Create();
            return _container.Instantiate<TPresenter>(new object[] {view});
        }
    }
    
    public class PresenterFactory<TParam, TView, TPresenter, TViewFactory> : IFactory<TParam, TPresenter>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        readonly DiContainer _container;
        readonly TViewFactory _viewFactory;
    
        public PresenterFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }
    
        public TPresenter Create(TParam param)
        {
            var view = _viewFactory.Create();
            return _container.Instantiate<TPresenter>(new object[] {param, view});
        }
    }
}
