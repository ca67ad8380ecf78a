/*
 * Supplies ColliderBox instances through the shared BaseFactory, which is built on a Zenject
 * DiContainer.
 */
using Studio.Common.Factory;
using Zenject;

namespace Studio.Connectivity
{
    public class ColliderBoxFactory : BaseFactory<ColliderBox>
    {
        public ColliderBoxFactory(DiContainer container) : base(container)
        {
        }
    }
}
