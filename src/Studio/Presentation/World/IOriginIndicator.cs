/*
 * Disposable handle with a settable Enabled flag, created through a parameterless Zenject
 * placeholder factory.
 */
using System;
using Zenject;

namespace Studio.Presentation.World
{
    public interface IOriginIndicator : IDisposable
    {
        bool Enabled
        {
            get;
            set;
        }
        
        public class Factory : PlaceholderFactory<IOriginIndicator> { }
    }
}
