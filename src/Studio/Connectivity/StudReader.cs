/*
 * Rebuilds a Stud from text or binary data. The base class reads the shared header,
 * MatrixItemReader reads the optional item grid, and the Stud is then made ReadOnly. Only the
 * binary path also reads the trailing file name.
 */
using System;
using Zenject;

namespace Studio.Connectivity
{
    public class StudReader : ConnectivityReader
    {
        /// <summary>
        /// The factory supplies a fresh Stud for every read.
        /// </summary>
        private readonly IFactory<Stud> _factory;

        private static readonly Type[] s_ReadableTypes = { typeof(Stud) };
        private static readonly ConnectivityType[] s_ReadableConnectivityTypes = { ConnectivityType.Stud };
        private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Stud };

        public StudReader(IFactory<Stud> factory)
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
            physicsObject = connectivity;

            // Read data specific to this type of connectivity
            if (MatrixItemReader.TryParseMatrixItemArrayFromString(readerData, connectivity, out var items))
                connectivity.MatrixItems = items;

            // ReadOnly comes after the grid because Stud's MatrixItems setter ignores assignments
            // once it is true. If the grid failed to parse, the Stud keeps the empty grid from its
            // constructor.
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

            // Read data specific to this type of connectivity
            if (MatrixItemReader.TryParseMatrixItemsFromBinary(readerData, connectivity, out var items))
                connectivity.MatrixItems = items;

            // The file name follows the grid, matching the order in which ConnectivityBaseWriter
            // writes it.
            TryReadFileNameFromBinary(readerData, connectivity);
            connectivity.ReadOnly = true;
            return true;
        }
    }
}
