/*
 * Turns serialized axle records, text tokens or a binary stream, into read-only Axle objects built
 * by an injected factory. Each read first lets ConnectivityReader consume the shared subtype and
 * base fields, then reads five axle fields in a fixed order. It then maps legacy v0 subtypes to
 * current AxleType values and derives IsGrabbing and IsCrossType from the corrected type. The two
 * static maps mirror each other: s_SubTypeMap converts reserved v0 values on read, and
 * s_ReservedV0SubTypeMap lets GetV0AxleType go back the other way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Common;
using Zenject;

namespace Studio.Connectivity
{
	public class AxleReader : ConnectivityReader
	{
		//reserved 02 ~ 17 and mapping
		private const float k_LengthPrecision = 0.0001f;

		/// <summary>
		/// CorrectSubType indexes this map directly, so a type whose value is at or below 17 but
		/// has no entry here throws KeyNotFoundException instead of passing through.
		/// </summary>
		private static readonly Dictionary<AxleType, AxleType> s_SubTypeMap = new Dictionary<AxleType, AxleType>
		{
			{AxleType.ReservedV0AT2, AxleType.TechnicPinSocket},
			{AxleType.ReservedV0AT3, AxleType.TechnicPin},
			{AxleType.ReservedV0AT5, AxleType.TechnicPinWOHole},
			{AxleType.ReservedV0AT6, AxleType.AxleSocket},
			{AxleType.ReservedV0AT7, AxleType.Axle},
			{AxleType.ReservedV0AT9, AxleType.AxleWithGuard},
			{AxleType.ReservedV0AT10, AxleType.RoundHole},
			{AxleType.ReservedV0AT11, AxleType.BarForRoundHole},
			{AxleType.ReservedV0AT12, AxleType.Clip},
			{AxleType.ReservedV0AT13, AxleType.Bar},
			{AxleType.ReservedV0AT14, AxleType.PinSocket},
			{AxleType.ReservedV0AT15, AxleType.BarWithPinSocket},
			{AxleType.ReservedV0AT17, AxleType.Pin},
		};
		
		
		/// <summary>
		/// Entry for entry the reverse of s_SubTypeMap, so a subtype survives a round trip through
		/// both maps.
		/// </summary>
		private static readonly Dictionary<AxleType, AxleType> s_ReservedV0SubTypeMap = new Dictionary<AxleType, AxleType>
		{
			{AxleType.TechnicPinSocket, AxleType.ReservedV0AT2},
			{AxleType.TechnicPin, AxleType.ReservedV0AT3},
			{AxleType.TechnicPinWOHole, AxleType.ReservedV0AT5},
			{AxleType.AxleSocket, AxleType.ReservedV0AT6},
			{AxleType.Axle, AxleType.ReservedV0AT7},
			{AxleType.AxleWithGuard, AxleType.ReservedV0AT9},
			{AxleType.RoundHole, AxleType.ReservedV0AT10},
			{AxleType.BarForRoundHole, AxleType.ReservedV0AT11},
			{AxleType.Clip, AxleType.ReservedV0AT12},
			{AxleType.Bar, AxleType.ReservedV0AT13},
			{AxleType.PinSocket, AxleType.ReservedV0AT14},
			{AxleType.BarWithPinSocket, AxleType.ReservedV0AT15},
			{AxleType.Pin, AxleType.ReservedV0AT17},
		};
		
		private readonly IFactory<Axle> _factory;

		private static readonly Type[] s_ReadableTypes =
		{
			typeof(Axle)
		};
		
		
		private static readonly ConnectivityType[] s_ReadableConnectivityTypes =
		{
			ConnectivityType.Axle
		};
		
		private static readonly V0PhysicalType[] s_OldReadableTypes = new V0PhysicalType[1];
		
		public AxleReader(IFactory<Axle> factory)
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

		/// <summary>
		/// Casts the int straight to AxleType and looks it up. Only the thirteen current types
		/// listed in the reverse map convert; any other value, including the reserved v0 values
		/// themselves, throws.
		/// </summary>
		public static int GetV0AxleType(int connSubType)
		{
			if (!s_ReservedV0SubTypeMap.TryGetValue((AxleType) connSubType, out var result))
				throw new Exception("Invalid axle type.");
			
			return (int) result;
		}
		
		public override bool TryReadString(StringReaderData readerData, out IPhysics physicsObject)
		{
			physicsObject = null;
			
			Axle axle = _factory.Create();

			if (!TryReadBaseDataFromString(readerData, axle))
			{
				return false;
			}
			
			physicsObject = axle;
			
			// Tokens continue at CurrentIndex, which TryReadBaseDataFromString has already
			// advanced past the subtype and base fields.
			var parameters = readerData.Tokens;
			int index = readerData.CurrentIndex;

			axle.IsStartCapped = parameters[index++].ParseBool();
			axle.IsEndCapped = parameters[index++].ParseBool();
			// Text lengths are scaled by 25 on read: a token "2" becomes 50 and "2.5" becomes
			// 62.5. InvariantCulture makes the decimal point parse the same in every locale.
			axle.Length = float.Parse(parameters[index++], System.Globalization.CultureInfo.InvariantCulture) * 25f;
			// The grabbing token is still consumed so later tokens stay aligned, but its value is
			// replaced below.
			axle.IsGrabbing = parameters[index++].ParseBool();
			axle.IsGrabbingRequired = parameters[index++].ParseBool();
			
			// Must run before the next two lines, which test the corrected AxleType rather than
			// the raw v0 value.
			CorrectSubType(axle);
			axle.IsGrabbing = axle.AxleType == AxleType.Clip;
			axle.IsCrossType = IsCrossType(axle);
			
			axle.ReadOnly = true;
			// Writes the cursor back so the caller continues after the five axle tokens.
			readerData.CurrentIndex = index;
			
			return true;
		}

		public override bool TryReadBinary(BinaryReaderData readerData, out IPhysics physicsObject)
		{
			physicsObject = null;
			
			Axle axle = _factory.Create();

			if (!TryReadBaseDataFromBinary(readerData, axle))
			{
				return false;
			}
			
			physicsObject = axle;
			
			BinaryReader reader = readerData.BinaryReader;

			// Binary fields follow the base data in the same order as the text form; each read
			// advances the stream, so the order has to match what was written.
			axle.IsStartCapped = reader.ReadBoolean();
			axle.IsEndCapped = reader.ReadBoolean();
			// Unlike the text path, the binary length is not scaled; it is only rounded using the
			// 0.0001 precision.
			axle.Length = reader.ReadSingle().RoundFloat(k_LengthPrecision);
			axle.IsGrabbing = reader.ReadBoolean();
			axle.IsGrabbingRequired = reader.ReadBoolean();
			
			CorrectSubType(axle);
			axle.IsGrabbing = axle.AxleType == AxleType.Clip;
			axle.IsCrossType = IsCrossType(axle);

			// Comes after the axle fields because the optional file name trails them in the
			// stream; for version 0 data it reads nothing.
			TryReadFileNameFromBinary(readerData, axle);
			
			axle.ReadOnly = true;

			return true;
		}

		/// <summary>
		/// Values above 17 are left unchanged. Everything else is treated as a v0 subtype and
		/// replaced through s_SubTypeMap.
		/// </summary>
		private void CorrectSubType(Axle axle)
		{
			//Subtype of v0 is not available anymore
			if ((int) axle.AxleType > 17)
				return;
			
			axle.AxleType = s_SubTypeMap[axle.AxleType];
		}

		/// <summary>
		/// Bitwise test: true when AxleType shares any flag with AxleSocket, Axle or AxleWithGuard.
		/// </summary>
		private bool IsCrossType(Axle axle)
		{
			return (axle.AxleType & (AxleType.AxleSocket | AxleType.Axle | AxleType.AxleWithGuard)) != 0;
		}
	}
}
