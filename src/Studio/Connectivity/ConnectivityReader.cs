using System.IO;
using Studio.Common;

namespace Studio.Connectivity
{
	public abstract class ConnectivityReader : PhysicsBaseReader
	{
		public abstract ConnectivityType[] ReadableConnectivityTypes { get;}

		protected override bool TryReadBaseDataFromString(StringReaderData readerData, IPhysics physicsObject)
		{
			if (!(physicsObject is Connectivity connectivity))
			{
				return false;
			}

			// Skips the token that names the type before the subtype is read.
			readerData.CurrentIndex++;
			var parameters = readerData.Tokens;
			int index = readerData.CurrentIndex;
			
			connectivity.SubType = int.Parse(parameters[index++]);

			readerData.CurrentIndex = index;

			if (!base.TryReadBaseDataFromString(readerData, physicsObject))
			{
				return false;
			}
			
			// The last token is always taken as the file name, whatever the type.
			connectivity.FileName = parameters[parameters.Length - 1];
			
			return true;
		}

		/// <summary>
		/// This is called by each connectivity reader, that means any changes to how the connectivity type is deserialized
		/// this method will need to be updated. We explicitly check for older formats to support them, but newly deserialized
		/// structures should use the latest serialization method.
		///
		///Currently we're using an int to store enum subtypes, but originally we were storing them as shorts. For now,
		/// we don't check for the new int deserialization format specifier so until we need to, only the short version
		/// will exist in code.
		/// </summary>
		protected override bool TryReadBaseDataFromBinary(BinaryReaderData readerData, IPhysics physicsObject)
		{
			if (!(physicsObject is Connectivity connectivity))
			{
				return false;
			}

			BinaryReader reader = readerData.BinaryReader;
			// Version 0 stored the subtype as a 16-bit value, and later versions use 32 bits.
			connectivity.SubType = readerData.SerializationVersion > 0 ? reader.ReadInt32() : reader.ReadInt16();
			
			if (!base.TryReadBaseDataFromBinary(readerData, physicsObject))
			{
				return false;
			}
			
			return true;
		}

		//should be called even if(readerData.SerializationVersion == 0)
		protected void TryReadFileNameFromBinary(BinaryReaderData readerData, Connectivity connectivity)
		{
			// Version 0 files have no file-name block, so callers can call this without checking
			// the version.
			if(readerData.SerializationVersion < 1)
				return;
			
			var containsFileName = readerData.BinaryReader.ReadBoolean();
			if (!containsFileName)
				return;

			connectivity.FileName = readerData.BinaryReader.ReadString();
		}
	}
}
