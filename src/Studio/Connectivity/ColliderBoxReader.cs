/*
 * Reads one box collider from either whitespace-separated text tokens or a binary stream. Both
 * paths take a fresh ColliderBox from the injected factory, let the collider base reader consume
 * the shared collider data, and then read three extent values. The type arrays below are the keys
 * under which ColliderReaderMap registers this reader, both for current collider codes and for the
 * legacy physical type.
 */
using System;
using Studio.Common;
using Studio.Common.Factory;
using UnityEngine;
using Zenject;

namespace Studio.Connectivity
{
    public class ColliderBoxReader : ColliderBaseReader
    {
        private readonly IFactory<ColliderBox> _factory;

        protected readonly Type[] s_ReadableTypes = {typeof(ColliderBox)};
        /// <summary>
        /// Both Box and OrientedBox codes resolve to this reader, but a ColliderBox always reports
        /// ColliderType.Box, so a box read under either code reports Box afterwards.
        /// </summary>
        protected readonly ColliderType[] s_ReadableColliderTypes = {ColliderType.Box, ColliderType.OrientedBox};
        protected readonly V0PhysicalType[] s_OldReadableTypes = {V0PhysicalType.ColliderBox};

        public ColliderBoxReader(IFactory<ColliderBox> factory)
        {
            _factory = factory;
        }

        public override Type[] ReadableTypes => s_ReadableTypes;
        public override ColliderType[] ReadableColliderTypes => s_ReadableColliderTypes;
        public override V0PhysicalType[] OldReadableTypes => s_OldReadableTypes;

        public override bool TryReadString(StringReaderData readerData, out IPhysics physicsObject)
        {
            physicsObject = null;
            ColliderBox colliderBox = _factory.Create();
            // The base string reader first steps past the type token and then reads the shared
            // data; on failure physicsObject stays null.
            if (!TryReadBaseDataFromString(readerData, colliderBox))
            {
                return false;
            }

            physicsObject = colliderBox;
            // The extents are the three tokens right after the base data, read as x, y, z.
            // CurrentIndex is advanced past each one, so a caller can continue from the following
            // token.
            colliderBox.Extents = new Vector3
            {
                x = Studio.Common.Math.ParseFloat(readerData.Tokens[readerData.CurrentIndex++], 1e-05f),
                y = Studio.Common.Math.ParseFloat(readerData.Tokens[readerData.CurrentIndex++], 1e-05f),
                z = Studio.Common.Math.ParseFloat(readerData.Tokens[readerData.CurrentIndex++], 1e-05f),
            };
            return true;
        }

        public override bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject)
        {
            physicsObject = null;
            ColliderBox colliderBox = _factory.Create();

            if (!TryReadBaseDataFromBinary(readerData, colliderBox))
            {
                return false;
            }

            // Binary collider data needs serialization version 1 or higher; an older version
            // leaves physicsObject null.
            if (readerData.SerializationVersion < 1)
            {
                return false;
            }

            physicsObject = colliderBox;
            // Three singles in x, y, z order, the same order ColliderBoxWriter writes them.
            colliderBox.Extents = new Vector3
            {
                x = readerData.BinaryReader.ReadSingle(),
                y = readerData.BinaryReader.ReadSingle(),
                z = readerData.BinaryReader.ReadSingle()
            };
            return true;
        }
    }
}
