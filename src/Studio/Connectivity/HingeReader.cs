/*
 * Rebuilds a Hinge from the text tokens or binary stream that HingeBaseWriter produces. Each
 * method has the base class read the shared header into a factory-made Hinge, then reads the four
 * limits, the orientation flag and the Tag in writer order, and finally marks the object ReadOnly.
 */
using System;
using System.Globalization;
using Studio.Common;
using Zenject;

namespace Studio.Connectivity
{
    public class HingeReader : ConnectivityReader
    {
        /// <summary>
        /// The factory supplies a fresh Hinge for every read, so each call returns its own object.
        /// </summary>
        private readonly IFactory<Hinge> _factory;

        private static readonly Type[] s_ReadableTypes = { typeof(Hinge) };
        private static readonly ConnectivityType[] s_ReadableConnectivityTypes = { ConnectivityType.Hinge };
        private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Hinge };

        public HingeReader(IFactory<Hinge> factory)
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

            // If the header fails, the out value stays null and the method returns false.
            if (!TryReadBaseDataFromString(readerData, connectivity))
                return false;
            physicsObject = connectivity;

            // Read data specific to this type of connectivity
            var tokens = readerData.Tokens;
            // Tokens are taken from the shared CurrentIndex, which is written back at the end so
            // the next reader starts after the Tag. A missing token throws
            // IndexOutOfRangeException and a malformed number throws FormatException, instead of
            // the method returning false.
            var index = readerData.CurrentIndex;
            connectivity.FlipLimitMax = float.Parse(tokens[index++], CultureInfo.InvariantCulture);
            connectivity.FlipLimitMin = float.Parse(tokens[index++], CultureInfo.InvariantCulture);
            connectivity.LimitMax = float.Parse(tokens[index++], CultureInfo.InvariantCulture);
            connectivity.LimitMin = float.Parse(tokens[index++], CultureInfo.InvariantCulture);
            connectivity.IsOriented = BoolUtility.Parse(tokens[index++]);
            connectivity.Tag = tokens[index++];

            readerData.CurrentIndex = index;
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
            connectivity.FlipLimitMax = br.ReadSingle();
            connectivity.FlipLimitMin = br.ReadSingle();
            connectivity.LimitMax = br.ReadSingle();
            connectivity.LimitMin = br.ReadSingle();
            connectivity.IsOriented = br.ReadBoolean();
            // Version 0 streams carry no Tag flag, so the flag is read only for later versions. A
            // false flag leaves Tag unset.
            if (readerData.SerializationVersion > 0 && br.ReadBoolean())
                connectivity.Tag = br.ReadString();

            // The file name comes last, because ConnectivityBaseWriter writes it after the
            // type-specific fields.
            TryReadFileNameFromBinary(readerData, connectivity);
            connectivity.ReadOnly = true;
            return true;
        }
    }
}
