/*
 * Base for the typed path wrappers: the constructor stores the path and makes this object the
 * static Instance for its concrete type, Dispose clears it, and Validate throws a ZenjectException
 * naming the concrete type when the path is null or empty.
 */
using System;
using Zenject;

namespace Studio.Application.Configuration.Path
{
    public abstract class StudioPathBase<T> : IDisposable, IValidatable where T : StudioPathBase<T>
    {
        public static T Instance { get; private set; }
        public string Path { get; }

        private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";

        protected StudioPathBase(string path)
        {
            Path  = path;
            Instance = (T) this;
        }
        
        public void Dispose() => Instance = null;
        public void Validate()
        {
            if (string.IsNullOrEmpty(Path))
                throw new ZenjectException($"{k_InjectedPathError}{GetType().Name} is either null or has no specified path.");
        }

        public override string ToString() => Path;
    }
}
