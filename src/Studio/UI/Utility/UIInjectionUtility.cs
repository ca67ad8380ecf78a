/*
 * Zenject container extensions that register a view or presenter factory only when the factory
 * type has no binding yet, so repeated installer calls keep the first registration. View factories
 * get the UI asset and sorting order as instances scoped to their own ViewFactory type. Presenter
 * factories are created through PresenterFactory with the matching view factory type. Each method
 * returns the binder for further configuration, or null when it skipped the binding.
 */
using System.Diagnostics.CodeAnalysis;
using Studio.UI.Factories;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Utility
{
    public static class UIInjectionUtility
    {
        [return: MaybeNull]
        public static ArgConditionCopyNonLazyBinder BindViewFactoryIfNotBound<TAbstract, TConcrete, TFactory>(
            this DiContainer container, VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView
            where TFactory : PlaceholderFactory<TAbstract>
        {
            // On a repeat call this returns null, and the uiAsset and sortingOrder passed this
            // time are ignored.
            if (container.HasBinding<TFactory>())
            {
                return null;
            }
            
            // WhenInjectedInto limits these two instances to this ViewFactory<TConcrete>, so a
            // float or VisualTreeAsset bound for another view cannot collide with them.
            container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TConcrete>>();
            container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TConcrete>>();
            
            // TFactory creates TAbstract through ViewFactory<TConcrete>; the constraints make
            // TConcrete both a TAbstract and an IView.
            return container.BindFactory<TAbstract, TFactory>().FromFactory<ViewFactory<TConcrete>>();
        }
        
        [return: MaybeNull]
        public static ConditionCopyNonLazyBinder BindViewFactoryIfNotBound<TParam, TAbstract, TConcrete, TFactory>(
            this DiContainer container, VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView where TFactory : PlaceholderFactory<TParam, TAbstract>
        {
            // Same steps as the parameterless version, but the factory takes one TParam argument.
            if (container.HasBinding<TFactory>())
            {
                return null;
            }
            
            container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();
            container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();
            
            return container.BindFactory<TParam, TAbstract, TFactory>().FromFactory<ViewFactory<TParam, TConcrete>>();
        }
        
        [return: MaybeNull]
        public static ArgConditionCopyNonLazyBinder BindPresenterFactoryIfNotBound<TView, TAbstract, TConcrete, TViewFactory, TPresenterFactory>(
            this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TPresenterFactory : PlaceholderFactory<TAbstract>
        {
            // No scoped instances are bound here. TViewFactory appears only as a type argument,
            // and its constraint ties it to a factory for TView.
            if (container.HasBinding<TPresenterFactory>())
            {
                return null;
            }
            
            return container.BindFactory<TAbstract, TPresenterFactory>()
                .FromFactory<PresenterFactory<TView, TConcrete, TViewFactory>>();
        }

        [return: MaybeNull]
        public static ConditionCopyNonLazyBinder BindPresenterFactoryIfNotBound<TParam, TView, TAbstract, TConcrete, TViewFactory, TPresenterFactory>(
            this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TPresenterFactory : PlaceholderFactory<TParam, TAbstract>
        {
            if (container.HasBinding<TPresenterFactory>())
            {
                return null;
            }
            
            return container.BindFactory<TParam, TAbstract, TPresenterFactory>()
                .FromFactory<PresenterFactory<TParam, TView, TConcrete, TViewFactory>>();
        }
    }
}
