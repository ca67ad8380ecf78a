/*
 * Marks a physics object as a collider and exposes which collider shape it is.
 */
namespace Studio.Connectivity
{
    public interface ICollider : IPhysics
    {
        ColliderType ColliderType { get; }
    }
}
