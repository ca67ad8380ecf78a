// Stand-in for Zenject (outside library), written from the program's calls: PlaceholderFactory, the factory type the program declares and the container fills.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal interface IPlaceholderFactory
    {
        void SetProvider(DiContainer container, FactoryBindInfo factoryInfo);
    }

    /// <summary>
    /// Base of every PlaceholderFactory: Create hands its arguments to what the BindFactory
    /// statement chose (new object, method, sub-factory, prefab, ...).
    /// </summary>
    public abstract class PlaceholderFactoryBase<TValue> : IFactory, IPlaceholderFactory
    {
        private DiContainer _container;
        private FactoryBindInfo _factoryInfo;

        void IPlaceholderFactory.SetProvider(DiContainer container, FactoryBindInfo factoryInfo)
        {
            _container = container;
            _factoryInfo = factoryInfo;
        }

        protected TValue CreateInternal(List<TypeValuePair> extraArgs)
        {
            if (_factoryInfo == null)
            {
                throw new ZenjectException($"Factory '{GetType()}' was not bound with BindFactory and cannot create '{typeof(TValue)}'");
            }
            return (TValue)_factoryInfo.Create(_container, extraArgs);
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>, IFactory<TValue>
    {
        public virtual TValue Create()
        {
            return CreateInternal(new List<TypeValuePair> {  });
        }
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param1)
        {
            return CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1) });
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2)
        {
            return CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2) });
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3)
        {
            return CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2), new TypeValuePair(typeof(TParam3), param3) });
        }
    }

    /// <summary>
    /// This stub declares factories with at most four parameters. Zenject declares
    /// PlaceholderFactory with more parameters than that.
    /// </summary>
    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
        {
            return CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2), new TypeValuePair(typeof(TParam3), param3), new TypeValuePair(typeof(TParam4), param4) });
        }
    }

}
