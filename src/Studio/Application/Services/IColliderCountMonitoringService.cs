/*
 * Decides whether box colliders may be added, by volume or per collider, and destroys a
 * GameObject's colliders.
 */
using UnityEngine;

namespace Studio.Application.Services
{
    public interface IColliderCountMonitoringService
    {
        bool CanAddCollider(long volume);
        bool TryAddCollider(BoxCollider collider);
        void DestroyCollidersInGameObject(GameObject go);
    }
}
