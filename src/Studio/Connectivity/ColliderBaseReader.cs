namespace Studio.Connectivity
{
    /// <summary>
    /// Base reader for <see cref="ICollider"/> types.
    /// </summary>
    public abstract class ColliderBaseReader : PhysicsBaseReader
    {
        public abstract ColliderType[] ReadableColliderTypes { get; }

        protected override bool TryReadBaseDataFromBinary(BinaryReaderData readerData, IPhysics physicsObject)
        {
            // Binary collider data is read only for serialization version 1 or later, so legacy
            // .conn data at version 0 is rejected here.
            if (readerData.SerializationVersion < 1)
            {
                return false;
            }

            return base.TryReadBaseDataFromBinary(readerData, physicsObject);
        }

        protected override bool TryReadBaseDataFromString(StringReaderData readerData, IPhysics physicsObject)
        {
            // Increment because we already used the first value to discover collider type
            readerData.CurrentIndex++;
            return base.TryReadBaseDataFromString(readerData, physicsObject);
        }
    }
}
