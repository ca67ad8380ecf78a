using Zenject;

namespace Studio.Common.Factory
{
    /// <summary>
    /// Creates a new T through the DI container on every call, so its dependencies are injected.
    /// </summary>
    public abstract class BaseFactory<T> : IFactory<T>
    {
        private readonly DiContainer _container;

        protected BaseFactory(DiContainer container)
        {
            _container = container;
        }

        public virtual T Create()
        {
            return _container.Instantiate<T>();
        }
    }
}
