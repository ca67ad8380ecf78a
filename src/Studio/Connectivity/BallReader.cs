/*
 * Builds a Ball from a text token line or a binary stream, using the injected factory for the
 * instance. Base data is read first through ConnectivityReader, which sets the subtype and moves
 * the token index or stream position. Optional flex floats are read next, then the binary file
 * name. The result is then marked read-only.
 */
using System;
using System.Globalization;
using System.IO;
using Studio.Common;
using UnityEngine;
using Zenject;

namespace Studio.Connectivity
{
	public class BallReader : ConnectivityReader
	{
		private static readonly char[] s_Separators = {','};
		
		private readonly IFactory<Ball> _factory;
		
		private static readonly Type[] s_ReadableTypes =
		{
			typeof(Ball)
		};
		
		private static readonly ConnectivityType[] s_ReadableConnectivityTypes =
		{
			ConnectivityType.Ball
		};
		
		private static readonly V0PhysicalType[] s_OldReadableTypes = {V0PhysicalType.Ball};
		
		public BallReader(IFactory<Ball> factory)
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
			
			Ball ball = _factory.Create();

			if (!TryReadBaseDataFromString(readerData, ball))
			{
				return false;
			}
			
			// The out value is set only after base data succeeds, so a failed read returns false
			// with null.
			physicsObject = ball;
			
			var parameters = readerData.Tokens;
			int index = readerData.CurrentIndex;
			
			// NOTE - axis data saved but unused at the moment
			if (parameters.Length > index + 1)
			{
				// The token at the current index holds comma-separated floats; for example,
				// "0,1,0" gives {0, 1, 0}. At least one more token must follow, because the base
				// reader takes the last token as the file name.
				string[] xyz = parameters[index].Split(s_Separators);
				if (xyz.Length != 0)
				{
					float[] axisOn = new float[xyz.Length];
					for (int i = 0; i < xyz.Length; i++)
					{
						axisOn[i] = float.Parse(xyz[i], CultureInfo.InvariantCulture);
					}
					ball.FlexAttributes = axisOn;
				}
			}
			
			ball.ReadOnly = true;
			
			return true;
		}

		public override bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject)
		{
			physicsObject = null;
			
			Ball ball = _factory.Create();

			if (!TryReadBaseDataFromBinary(readerData, ball))
			{
				return false;
			}
			
			physicsObject = ball;
			
			BinaryReader reader = readerData.BinaryReader;
			// NOTE - axis data saved but unused at the moment
			if (readerData.SerializationVersion > 0 &&
			    reader.ReadBoolean())
			{
				// A zero or negative count leaves FlexAttributes unset.
				var axisChars = reader.ReadInt16();
				// Binary layout after the base data is a flag, an Int16 count, then that many
				// floats. Version 0 has none of this.
				if (axisChars > 0)
				{
					float[] axisOn = new float[axisChars];
					for (int i = 0; i < axisChars; i++)
					{
						axisOn[i] = reader.ReadSingle();
					}
					ball.FlexAttributes = axisOn;
				}
			}
			
			// Read after the flex block, because the stream holds the fields in this order.
			TryReadFileNameFromBinary(readerData, ball);
			
			ball.ReadOnly = true;
			
			return true;
		}
	}
}
