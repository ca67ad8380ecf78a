// Stand-in for Zenject (outside library), written from the program's calls: BindFactory/BindIFactory on the container.
using System;

namespace Zenject
{
    public partial class DiContainer
    {
        /// <summary>
        /// The factory type is bound once per statement (cached); when built it is handed the
        /// FactoryBindInfo that says how to make its products.
        /// </summary>
        private BindInfo StartFactoryBinding(Type contractType, Type factoryType, Type productType)
        {
            var bindInfo = StartBinding(new[] { contractType });
            var factoryInfo = new FactoryBindInfo { ContractType = productType, ConcreteType = productType };
            bindInfo.Factory = factoryInfo;
            bindInfo.ConcreteType = factoryType;
            bindInfo.Scope = ScopeTypes.Cached;
            var container = this;
            // In this stub the factory is told how to make its products through SetProvider after
            // the container builds it, with the container that made the binding, whereas Zenject's
            // PlaceholderFactory gets its provider through an injected Construct method.
            bindInfo.Creator = (c, t) =>
            {
                var factory = container.InstantiateExplicit(factoryType, new System.Collections.Generic.List<TypeValuePair>(), c);
                ((IPlaceholderFactory)factory).SetProvider(container, factoryInfo);
                return factory;
            };
            return bindInfo;
        }

        public FactoryToChoiceIdBinder<TContract> BindFactory<TContract, TFactory>()
            where TFactory : PlaceholderFactory<TContract>
        {
            return new FactoryToChoiceIdBinder<TContract>(StartFactoryBinding(typeof(TFactory), typeof(TFactory), typeof(TContract)));
        }

        /// <summary>Binds IFactory&lt;...&gt; itself, answered by a plain PlaceholderFactory.</summary>
        public FactoryToChoiceIdBinder<TContract> BindIFactory<TContract>()
        {
            return new FactoryToChoiceIdBinder<TContract>(StartFactoryBinding(typeof(IFactory<TContract>), typeof(PlaceholderFactory<TContract>), typeof(TContract)));
        }

        public FactoryToChoiceIdBinder<TParam1, TContract> BindFactory<TParam1, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TContract>
        {
            return new FactoryToChoiceIdBinder<TParam1, TContract>(StartFactoryBinding(typeof(TFactory), typeof(TFactory), typeof(TContract)));
        }

        /// <summary>Binds IFactory&lt;...&gt; itself, answered by a plain PlaceholderFactory.</summary>
        public FactoryToChoiceIdBinder<TParam1, TContract> BindIFactory<TParam1, TContract>()
        {
            return new FactoryToChoiceIdBinder<TParam1, TContract>(StartFactoryBinding(typeof(IFactory<TParam1, TContract>), typeof(PlaceholderFactory<TParam1, TContract>), typeof(TContract)));
        }

        public FactoryToChoiceIdBinder<TParam1, TParam2, TContract> BindFactory<TParam1, TParam2, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TContract>
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TContract>(StartFactoryBinding(typeof(TFactory), typeof(TFactory), typeof(TContract)));
        }

        /// <summary>Binds IFactory&lt;...&gt; itself, answered by a plain PlaceholderFactory.</summary>
        public FactoryToChoiceIdBinder<TParam1, TParam2, TContract> BindIFactory<TParam1, TParam2, TContract>()
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TContract>(StartFactoryBinding(typeof(IFactory<TParam1, TParam2, TContract>), typeof(PlaceholderFactory<TParam1, TParam2, TContract>), typeof(TContract)));
        }

        public FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TContract> BindFactory<TParam1, TParam2, TParam3, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TContract>
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TContract>(StartFactoryBinding(typeof(TFactory), typeof(TFactory), typeof(TContract)));
        }

        /// <summary>Binds IFactory&lt;...&gt; itself, answered by a plain PlaceholderFactory.</summary>
        public FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TContract> BindIFactory<TParam1, TParam2, TParam3, TContract>()
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TContract>(StartFactoryBinding(typeof(IFactory<TParam1, TParam2, TParam3, TContract>), typeof(PlaceholderFactory<TParam1, TParam2, TParam3, TContract>), typeof(TContract)));
        }

        public FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TParam4, TContract> BindFactory<TParam1, TParam2, TParam3, TParam4, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TContract>
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TParam4, TContract>(StartFactoryBinding(typeof(TFactory), typeof(TFactory), typeof(TContract)));
        }

        /// <summary>Binds IFactory&lt;...&gt; itself, answered by a plain PlaceholderFactory.</summary>
        public FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TParam4, TContract> BindIFactory<TParam1, TParam2, TParam3, TParam4, TContract>()
        {
            return new FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TParam4, TContract>(StartFactoryBinding(typeof(IFactory<TParam1, TParam2, TParam3, TParam4, TContract>), typeof(PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TContract>), typeof(TContract)));
        }

    }
}
