/*
 * Rebuilds a Slider from text tokens or a binary stream. The base class reads the shared header,
 * then the two cap flags, the length and the cylindrical flag follow in that order, and the object
 * is marked ReadOnly last. Only the binary path reads the trailing file name.
 */
using System;
using System.Globalization;
using Studio.Common;
using Zenject;

namespace Studio.Connectivity
{
    public class SliderReader : ConnectivityReader
    {
        /// <summary>
        /// The factory supplies a fresh Slider for every read.
        /// </summary>
        private readonly IFactory<Slider> _factory;

        private static readonly Type[] s_ReadableTypes = { typeof(Slider) };
        private static readonly ConnectivityType[] s_ReadableConnectivityTypes = { ConnectivityType.Slider };
        private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Slider };

        public SliderReader(IFactory<Slider> factory)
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
            var tokens = readerData.Tokens;
            // Tokens are taken from the shared CurrentIndex, which is written back after the four
            // fields so the next reader continues from there. A missing or malformed token throws
            // instead of the method returning false.
            var index = readerData.CurrentIndex;
            connectivity.IsStartCapped = BoolUtility.Parse(tokens[index++]);
            connectivity.IsEndCapped = BoolUtility.Parse(tokens[index++]);
            // Text stores the length divided by 25, so a token of 2 gives Length 50. The binary
            // path reads Length unscaled.
            connectivity.Length = float.Parse(tokens[index++], CultureInfo.InvariantCulture) * 25f;
            connectivity.IsCylindrical = BoolUtility.Parse(tokens[index++]);

            readerData.CurrentIndex = index;
            // ReadOnly is set last because the cap and cylindrical setters ignore assignments once
            // it is true, which would drop the values read above.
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
            var br = readerData.BinaryReader;
            connectivity.IsStartCapped = br.ReadBoolean();
            connectivity.IsEndCapped = br.ReadBoolean();
            connectivity.Length = br.ReadSingle();
            connectivity.IsCylindrical = br.ReadBoolean();

            // The file name follows the type fields, which is the order ConnectivityBaseWriter
            // writes them in.
            TryReadFileNameFromBinary(readerData, connectivity);
            connectivity.ReadOnly = true;
            return true;
        }
    }
}
