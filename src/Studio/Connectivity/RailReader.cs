/*
 * Builds a Rail connection point from text tokens or a binary stream. A factory-made Rail is
 * filled by the shared base-data read, then gets its single length value, then is locked with
 * ReadOnly.
 */
using System;
using System.Globalization;
using Zenject;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads a rail connection point; its only specific field is the length.
    /// </summary>
    public class RailReader : ConnectivityReader
    {
        private readonly IFactory<Rail> _factory;

        private static readonly Type[] s_ReadableTypes = { typeof(Rail) };
        private static readonly ConnectivityType[] s_ReadableConnectivityTypes = { ConnectivityType.Rail };
        private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Rail };

        public RailReader(IFactory<Rail> factory)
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

            // On a failed base read the out value stays null and no rail field is parsed.
            if (!TryReadBaseDataFromString(readerData, connectivity))
                return false;
            // The length token is used as written, unlike the slider text path, which multiplies
            // by 25, and CurrentIndex moves past it for the next reader.
            physicsObject = connectivity;

            // Read data specific to this type of connectivity
            connectivity.Length = float.Parse(readerData.Tokens[readerData.CurrentIndex++], CultureInfo.InvariantCulture);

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
            connectivity.Length = readerData.BinaryReader.ReadSingle();

            // The file name is read after the length, because the shared writer appends it after
            // the type-specific data.
            TryReadFileNameFromBinary(readerData, connectivity);
            connectivity.ReadOnly = true;
            return true;
        }
    }
}
