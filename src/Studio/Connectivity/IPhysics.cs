/*
 * Base contract for physics objects: a kind tag and a settable transform matrix.
 */
using UnityEngine;

namespace Studio.Connectivity
{
    public interface IPhysics
    {
        PhysicsType PhysicsType { get; }
        Matrix4x4 TransformMatrix { get; set; }
    }
}
