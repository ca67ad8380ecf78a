/*
 * Creates a component around a new copy of a UXML asset. Each Create clones the asset's tree,
 * names its root after the asset and lets Zenject instantiate the component with that tree as an
 * extra constructor argument, plus caller data in the first form.
 */
using Zenject;
using UnityEngine.UIElements;

namespace Studio.UI.Factories
{
    public class ViewComponentFactory<TData, TComponent> : IFactory<TData, TComponent>
    {
        readonly DiContainer _container;
        readonly VisualTreeAsset _asset;

        public ViewComponentFactory(DiContainer container, VisualTreeAsset asset)
        {
            _container = container;
            _asset = asset;
        }

        public TComponent Create(TData data)
        {
            var content = _asset.Instantiate();
            content.name = _asset.name;
            // The tree is not attached to any parent here; placing it is left to the component or
            // the caller.
            return _container.Instantiate<TComponent>(new object[] { content, data });
        }
    }
    
    public class ViewComponentFactory<TComponent> : IFactory<TComponent>
    {
        readonly DiContainer _container;
        readonly VisualTreeAsset _asset;
    
        public ViewComponentFactory(DiContainer container, VisualTreeAsset asset)
        {
            _container = container;
            _asset = asset;
        }
    
        public TComponent Create()
        {
            var content = _asset.Instantiate();
            content.name = _asset.name;
            return _container.Instantiate<TComponent>(new object[] { content });
        }
    }
}
