// Stand-in for Zenject (outside library), written from the program's calls: a dependency looked up on first use.
namespace Zenject
{
    /// <summary>Resolves T from the container the first time Value is read (breaks construction cycles).</summary>
    public class LazyInject<T> : IValidatable
    {
        private readonly DiContainer _container;
        private readonly InjectContext _context;
        private bool _hasValue;
        private T _value;

        public LazyInject(DiContainer container, InjectContext context)
        {
            _container = container;
            _context = context;
        }

        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    _value = (T)_container.Resolve(_context);
                    _hasValue = true;
                }
                return _value;
            }
        }

        void IValidatable.Validate()
        {
        }
    }
}
