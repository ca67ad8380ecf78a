/*
 * Supplies ColliderFile instances through the shared BaseFactory, which is built on a Zenject
 * DiContainer.
 */
using Studio.Common.Factory;
using Zenject;

namespace Studio.Connectivity
{
    public class ColliderFileFactory : BaseFactory<ColliderFile>
    {
        public ColliderFileFactory(DiContainer container) : base(container)
        {
        }
    }
}
