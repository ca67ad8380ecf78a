/*
 * Describes one connectivity as it appears on screen: its rounded screen position, its depth and
 * three connection flags. Two values are equal when they hold the same connectivity, the same
 * rounded position and approximately equal depths; the flags are ignored. The hash uses only the
 * connectivity, so values that are equal always hash alike.
 */
using System;
using UnityEngine;

namespace Studio.Connectivity
{
	public struct ConnectivityInfo : IEquatable<ConnectivityInfo>
	{
		public IConnectivity Connectivity;
		public Vector2Int ScreenPositionRounded;
		public float Depth;
		public bool IsConnectingToOther;
		public bool IsHollowStudConnectingToBar;
		public bool IsHollowStudConnectingToHole;

		public bool Equals(ConnectivityInfo other)
		{
			if (!object.Equals(Connectivity, other.Connectivity))
			{
				return false;
			}
			return ScreenPositionRounded == other.ScreenPositionRounded && Common.Math.IsApproximate(Depth, other.Depth);
		}

		public override bool Equals(object obj)
		{
			if (obj is ConnectivityInfo)
			{
				var info = (ConnectivityInfo)obj;
				return Equals(info);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A null connectivity hashes to 0.
			return Connectivity?.GetHashCode() ?? 0;
		}
	}
}
