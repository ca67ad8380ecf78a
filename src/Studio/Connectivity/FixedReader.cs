/*
 * Reads Fixed connectivity records from text tokens or a binary stream into read-only Fixed
 * objects from an injected factory, after ConnectivityReader has consumed the subtype and base
 * fields. Both paths read an axes count and a tag; the binary path then reads the trailing file
 * name.
 */
using System;
using System.IO;
using Studio.Common;
using Zenject;

namespace Studio.Connectivity
{
	public class FixedReader : ConnectivityReader
	{
		private readonly IFactory<Fixed> _factory;
		
		private static readonly Type[] s_ReadableTypes =
		{
			typeof(Fixed)
		};
		
		private static readonly ConnectivityType[] s_ReadableConnectivityTypes =
		{
			ConnectivityType.Fixed
		};
		
		private static readonly V0PhysicalType[] s_OldReadableTypes = { V0PhysicalType.Fixed };
		
		public FixedReader(IFactory<Fixed> factory)
		{
			_factory = factory;
		}
		
		public override Type[] ReadableTypes
		{
			get { return s_ReadableTypes; }
		}
		
		public override ConnectivityType[] ReadableConnectivityTypes
		{
			get { return s_ReadableConnectivityTypes; }
		}

		public override V0PhysicalType[] OldReadableTypes
		{
			get { return s_OldReadableTypes; }
		}
		
		public override bool TryReadString(StringReaderData readerData, out IPhysics physicsObject)
		{
			physicsObject = null;
			
			Fixed fixedObject = _factory.Create();

			if (!TryReadBaseDataFromString(readerData, fixedObject))
			{
				return false;
			}
			
			physicsObject = fixedObject;
			
			// Axes comes from the current token and the cursor moves past it. Tag takes the next
			// token without advancing, so CurrentIndex ends pointing at the tag.
			fixedObject.Axes = int.Parse(readerData.Tokens[readerData.CurrentIndex++]);
			fixedObject.Tag = readerData.Tokens[readerData.CurrentIndex];
			
			fixedObject.ReadOnly = true;
			
			return true;
		}

		public override bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject)
		{
			physicsObject = null;
			
			Fixed fixedObject = _factory.Create();

			if (!TryReadBaseDataFromBinary(readerData, fixedObject))
			{
				return false;
			}
			
			physicsObject = fixedObject;

			BinaryReader reader = readerData.BinaryReader;
			// Binary stores Axes as a 16-bit value, while the text path parses a full int.
			fixedObject.Axes = reader.ReadInt16();
			// Version 0 data has no tag field at all. Later versions write a boolean flag,
			// followed by the string only when the flag is true; otherwise Tag is not set.
			if (readerData.SerializationVersion > 0 && reader.ReadBoolean())
			{
				fixedObject.Tag = reader.ReadString();
			}
			
			// Must follow the tag because the file name flag comes next in the stream; for version
			// 0 it reads nothing.
			TryReadFileNameFromBinary(readerData, fixedObject);
			
			fixedObject.ReadOnly = true;

			return true;
		}
	}
}
