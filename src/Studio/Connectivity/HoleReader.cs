/*
 * Rebuilds a Hole from text or binary data. The base class reads the shared header, CorrectSubType
 * replaces legacy reserved hole types with current ones, and MatrixItemReader reads the optional
 * item grid before the Hole is made ReadOnly. Only the binary path also reads the trailing file
 * name.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Studio.Connectivity
{
    public class HoleReader : ConnectivityReader
    {
        /// <summary>
        /// Maps each reserved legacy value to a current hole type, so a Hole read as ReservedV0HT21
        /// becomes Plate.
        /// </summary>
        private static readonly Dictionary<HoleType, HoleType> s_SubTypeMap = new Dictionary<HoleType, HoleType>
        {
            { HoleType.ReservedV0HT20, HoleType.Brick },
            { HoleType.ReservedV0HT21, HoleType.Plate },
            { HoleType.ReservedV0HT22, HoleType.TechPinSocket },
            { HoleType.ReservedV0HT23, HoleType.Bar },
        };

        private readonly IFactory<Hole> _factory;

        private static readonly Type[] s_ReadableTypes = { typeof(Hole) };
        private static readonly ConnectivityType[] s_ReadableConnectivityTypes = { ConnectivityType.Hole };
        private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Hole };

        public HoleReader(IFactory<Hole> factory)
        {
            _factory = factory;
        }

        public override Type[] ReadableTypes => s_ReadableTypes;
        public override ConnectivityType[] ReadableConnectivityTypes => s_ReadableConnectivityTypes;
        public override V0PhysicalType[] OldReadableTypes => s_OldReadableTypes;

        public override bool TryReadString(StringReaderData readerData, out IPhysics physicsObject)
        {
            physicsObject = null;
            var connectivity = _factory.Create();
            if (!TryReadBaseDataFromString(readerData, connectivity))
                return false;
            // The subtype arrives with the header, so it is corrected right after the header is
            // read and before ReadOnly is set.
            CorrectSubType(connectivity);
            physicsObject = connectivity;

            // Read data specific to this type of connectivity
            if (MatrixItemReader.TryParseMatrixItemArrayFromString(readerData, connectivity, out var items))
                connectivity.MatrixItems = items;
            // If the grid is missing or malformed, the Hole keeps the MatrixItems it was created
            // with, and any tokens the parser consumed stay consumed.
            connectivity.ReadOnly = true;
            return true;
        }

        public override bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject)
        {
            physicsObject = null;
            var connectivity = _factory.Create();
            if (!TryReadBaseDataFromBinary(readerData, connectivity))
                return false;
            physicsObject = connectivity;
            CorrectSubType(connectivity);

            // Read data specific to this type of connectivity
            if (MatrixItemReader.TryParseMatrixItemsFromBinary(readerData, connectivity, out var items))
                connectivity.MatrixItems = items;

            TryReadFileNameFromBinary(readerData, connectivity);
            connectivity.ReadOnly = true;
            return true;
        }

        private void CorrectSubType(Hole hole)
        {
            // Values ordered above ReservedV0HT23 are current types and are left as they are.
            // Every value at or below it is looked up in s_SubTypeMap, whose indexer throws
            // KeyNotFoundException for anything other than its four keys.
            if (hole.HoleType > HoleType.ReservedV0HT23)
                return;
            hole.HoleType = s_SubTypeMap[hole.HoleType];
        }
    }
}
