/*
 * Collider form of the physics database contract, with a settable static Instance.
 */
using Studio.Connectivity;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public interface IColliderDatabaseService : IPhysicsDatabaseService<ICollider, ColliderFile>
    {
        static IColliderDatabaseService Instance { get; set; }
    }
}
