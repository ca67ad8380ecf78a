// Stand-in for Zenject (outside library), written from the program's calls: BindFactory and its binder chain (0 to 4 Create parameters).
using System;
using System.Collections.Generic;

namespace Zenject
{
    public partial class FactoryFromBinder<TContract> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FactoryFromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        protected FactoryBindInfo FactoryInfo => BindInfo.Factory;

        /// <summary>Create builds a new TContract, the Create arguments matched to its parameters by type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            FactoryInfo.Creator = null;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TContract> method)
        {
            FactoryInfo.Creator = (c, a) => method(c);
            return this;
        }

        /// <summary>Create is passed on to an IFactory that the container builds once for this binding.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TContract>
        {
            IFactory<TContract> subFactory = null;
            FactoryInfo.Creator = (c, a) =>
            {
                subFactory = subFactory ?? c.Instantiate<TSubFactory>();
                return subFactory.Create();
            };
            return this;
        }

        /// <summary>Create returns what the container resolves for the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.Resolve(concreteType);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            FactoryInfo.Creator = (c, a) => instance;
            return this;
        }
    }

    public class FactoryToChoiceBinder<TContract> : FactoryFromBinder<TContract>
    {
        public FactoryToChoiceBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryFromBinder<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            FactoryInfo.ConcreteType = typeof(TConcrete);
            return new FactoryFromBinder<TConcrete>(BindInfo);
        }
    }

    public class FactoryToChoiceIdBinder<TContract> : FactoryToChoiceBinder<TContract>
    {
        public FactoryToChoiceIdBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryToChoiceBinder<TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TContract> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FactoryFromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        protected FactoryBindInfo FactoryInfo => BindInfo.Factory;

        /// <summary>Create builds a new TContract, the Create arguments matched to its parameters by type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            FactoryInfo.Creator = null;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TParam1, TContract> method)
        {
            FactoryInfo.Creator = (c, a) => method(c, (TParam1)a[0].Value);
            return this;
        }

        /// <summary>Create is passed on to an IFactory that the container builds once for this binding.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TContract>
        {
            IFactory<TParam1, TContract> subFactory = null;
            FactoryInfo.Creator = (c, a) =>
            {
                subFactory = subFactory ?? c.Instantiate<TSubFactory>();
                return subFactory.Create((TParam1)a[0].Value);
            };
            return this;
        }

        /// <summary>Create returns what the container resolves for the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.Resolve(concreteType);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            FactoryInfo.Creator = (c, a) => instance;
            return this;
        }
    }

    public class FactoryToChoiceBinder<TParam1, TContract> : FactoryFromBinder<TParam1, TContract>
    {
        public FactoryToChoiceBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryFromBinder<TParam1, TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            FactoryInfo.ConcreteType = typeof(TConcrete);
            return new FactoryFromBinder<TParam1, TConcrete>(BindInfo);
        }
    }

    public class FactoryToChoiceIdBinder<TParam1, TContract> : FactoryToChoiceBinder<TParam1, TContract>
    {
        public FactoryToChoiceIdBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryToChoiceBinder<TParam1, TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TContract> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FactoryFromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        protected FactoryBindInfo FactoryInfo => BindInfo.Factory;

        /// <summary>Create builds a new TContract, the Create arguments matched to its parameters by type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            FactoryInfo.Creator = null;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TParam1, TParam2, TContract> method)
        {
            FactoryInfo.Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value);
            return this;
        }

        /// <summary>Create is passed on to an IFactory that the container builds once for this binding.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TParam2, TContract>
        {
            IFactory<TParam1, TParam2, TContract> subFactory = null;
            FactoryInfo.Creator = (c, a) =>
            {
                subFactory = subFactory ?? c.Instantiate<TSubFactory>();
                return subFactory.Create((TParam1)a[0].Value, (TParam2)a[1].Value);
            };
            return this;
        }

        /// <summary>Create returns what the container resolves for the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.Resolve(concreteType);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            FactoryInfo.Creator = (c, a) => instance;
            return this;
        }
    }

    public class FactoryToChoiceBinder<TParam1, TParam2, TContract> : FactoryFromBinder<TParam1, TParam2, TContract>
    {
        public FactoryToChoiceBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryFromBinder<TParam1, TParam2, TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            FactoryInfo.ConcreteType = typeof(TConcrete);
            return new FactoryFromBinder<TParam1, TParam2, TConcrete>(BindInfo);
        }
    }

    public class FactoryToChoiceIdBinder<TParam1, TParam2, TContract> : FactoryToChoiceBinder<TParam1, TParam2, TContract>
    {
        public FactoryToChoiceIdBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryToChoiceBinder<TParam1, TParam2, TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TParam3, TContract> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FactoryFromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        protected FactoryBindInfo FactoryInfo => BindInfo.Factory;

        /// <summary>Create builds a new TContract, the Create arguments matched to its parameters by type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            FactoryInfo.Creator = null;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TParam1, TParam2, TParam3, TContract> method)
        {
            FactoryInfo.Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value);
            return this;
        }

        /// <summary>Create is passed on to an IFactory that the container builds once for this binding.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TParam2, TParam3, TContract>
        {
            IFactory<TParam1, TParam2, TParam3, TContract> subFactory = null;
            FactoryInfo.Creator = (c, a) =>
            {
                subFactory = subFactory ?? c.Instantiate<TSubFactory>();
                return subFactory.Create((TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value);
            };
            return this;
        }

        /// <summary>Create returns what the container resolves for the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.Resolve(concreteType);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            FactoryInfo.Creator = (c, a) => instance;
            return this;
        }
    }

    public class FactoryToChoiceBinder<TParam1, TParam2, TParam3, TContract> : FactoryFromBinder<TParam1, TParam2, TParam3, TContract>
    {
        public FactoryToChoiceBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryFromBinder<TParam1, TParam2, TParam3, TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            FactoryInfo.ConcreteType = typeof(TConcrete);
            return new FactoryFromBinder<TParam1, TParam2, TParam3, TConcrete>(BindInfo);
        }
    }

    public class FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TContract> : FactoryToChoiceBinder<TParam1, TParam2, TParam3, TContract>
    {
        public FactoryToChoiceIdBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryToChoiceBinder<TParam1, TParam2, TParam3, TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

    public partial class FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TContract> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        public FactoryFromBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        protected FactoryBindInfo FactoryInfo => BindInfo.Factory;

        /// <summary>Create builds a new TContract, the Create arguments matched to its parameters by type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew()
        {
            FactoryInfo.Creator = null;
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TParam1, TParam2, TParam3, TParam4, TContract> method)
        {
            FactoryInfo.Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value, (TParam4)a[3].Value);
            return this;
        }

        /// <summary>Create is passed on to an IFactory that the container builds once for this binding.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromFactory<TSubFactory>() where TSubFactory : IFactory<TParam1, TParam2, TParam3, TParam4, TContract>
        {
            IFactory<TParam1, TParam2, TParam3, TParam4, TContract> subFactory = null;
            FactoryInfo.Creator = (c, a) =>
            {
                subFactory = subFactory ?? c.Instantiate<TSubFactory>();
                return subFactory.Create((TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value, (TParam4)a[3].Value);
            };
            return this;
        }

        /// <summary>Create returns what the container resolves for the concrete type.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolve()
        {
            var concreteType = FactoryInfo.ConcreteType;
            FactoryInfo.Creator = (c, a) => c.Resolve(concreteType);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            FactoryInfo.Creator = (c, a) => instance;
            return this;
        }
    }

    public class FactoryToChoiceBinder<TParam1, TParam2, TParam3, TParam4, TContract> : FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TContract>
    {
        public FactoryToChoiceBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            FactoryInfo.ConcreteType = typeof(TConcrete);
            return new FactoryFromBinder<TParam1, TParam2, TParam3, TParam4, TConcrete>(BindInfo);
        }
    }

    public class FactoryToChoiceIdBinder<TParam1, TParam2, TParam3, TParam4, TContract> : FactoryToChoiceBinder<TParam1, TParam2, TParam3, TParam4, TContract>
    {
        public FactoryToChoiceIdBinder(BindInfo bindInfo) : base(bindInfo)
        {
        }

        public FactoryToChoiceBinder<TParam1, TParam2, TParam3, TParam4, TContract> WithId(object identifier)
        {
            BindInfo.Identifier = identifier;
            return this;
        }
    }

}
