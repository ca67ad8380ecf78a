/*
 * Holds the in-memory collider model: an abstract base that keeps a transform matrix, which starts
 * as identity and is copied by the copy constructor, and a box subclass that adds extents.
 */
using UnityEngine;

namespace Studio.Connectivity
{
    public abstract class ColliderBase : ICollider
    {
        private Matrix4x4 _transformMatrix;

        public abstract ColliderType ColliderType { get; }
        public PhysicsType PhysicsType => PhysicsType.Collider;

        public Matrix4x4 TransformMatrix
        {
            get => _transformMatrix;
            set => _transformMatrix = value;
        }

        protected ColliderBase()
        {
            _transformMatrix = Matrix4x4.identity;
        }

        protected ColliderBase(ColliderBase original)
        {
            // Matrix4x4 is a struct, so this assignment gives the new collider its own matrix
            // value.
            _transformMatrix = original._transformMatrix;
        }
    }

    public class ColliderBox : ColliderBase
    {
        public Vector3 Extents;

        /// <summary>
        /// Each extent is doubled, so the extents are treated as half-sizes; for example, extents
        /// (1, 2, 3) give 2 * 4 * 6 = 48.
        /// </summary>
        public float Volume => 2 * Extents.x * (2 * Extents.y) * (2 * Extents.z);
        public override ColliderType ColliderType => ColliderType.Box;

        public ColliderBox()
        {
            Extents = Vector3.zero;
        }

        public ColliderBox(ColliderBox original) : base(original)
        {
            Extents = original.Extents;
        }
    }
}
