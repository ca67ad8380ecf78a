/*
 * Represents a hole connection point that holds a grid of MatrixItem entries and a hole type.
 * Height and Width are one less than the grid's dimensions, or 0 for a null or empty grid.
 * HoleType and SubType mirror each other through their setters. CopyInto copies the base data
 * first and then deep-copies the grid, building each item again for the destination.
 */
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
	public class Hole : Connectivity<Hole>, IMatrixConnectivity
	{
		public int Height => _height;

		public int Width => _width;

		public MatrixItem[,] MatrixItems
		{
			get => _matrixItemArray;
			set
			{
				if (ReadOnly)
				{
					return;
				}

				_matrixItemArray = value;

				_height = _matrixItemArray?.GetLength(0) ?? 0;
				_width = _matrixItemArray?.GetLength(1) ?? 0;

				// Example: a 3×4 grid gives Height 2 and Width 3, while a 0×0 grid leaves both at
				// 0.
				if (_height > 0)
				{
					_height--;
				}

				if (_width > 0)
				{
					_width--;
				}
			}
		}

		public HoleType HoleType
		{
			get => _holeType;
			set
			{
				if (ReadOnly)
				{
					return;
				}

				_holeType = value;
				// Keeps SubType in step with the hole type.
				_subType = (int)_holeType;
			}
		}

		public override int SubType
		{
			get => _subType;
			set
			{
				if (ReadOnly)
				{
					return;
				}

				_subType = value;
				// The enum cast is unchecked, so any int becomes a HoleType value, even one with
				// no named member.
				_holeType = (HoleType)_subType;
			}
		}

		public override ConnectivityType ConnectivityType => ConnectivityType.Hole;

		private int _height;
		private int _width;
		private MatrixItem[,] _matrixItemArray;
		private HoleType _holeType;

		public Hole()
		{
			// Passing through the setter means Height and Width start at 0.
			MatrixItems = new MatrixItem[0, 0];
		}

		public override bool CopyInto(Hole destination)
		{
			if (!base.CopyInto(destination))
			{
				return false;
			}

			var destHeight = _matrixItemArray?.GetLength(0) ?? 0;
			var destWidth = _matrixItemArray?.GetLength(1) ?? 0;
			// The array's own dimensions, so an empty grid copies as empty.
			destination.MatrixItems = new MatrixItem[destHeight, destWidth];
			destination._holeType = this._holeType;

			for (int i = 0; i < destHeight; i++)
			{
				for (int j = 0; j < destWidth; j++)
				{
					// Each item is constructed from the source item together with the destination
					// hole, not this one.
					destination._matrixItemArray[i, j] = new MatrixItem(_matrixItemArray[i, j], destination);
				}
			}

			return true;
		}
	}
}
