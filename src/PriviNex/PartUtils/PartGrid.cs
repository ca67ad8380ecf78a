/*
 * Models a box of X by Y by Z cells, each holding a unit part name (null for a gap) and a Y
 * rotation in degrees, stored in dictionaries under a flat integer key. A grid is built either
 * from a split table row's mask strings, through the constructor, or from real parts, through
 * InitWithPartsList, which snaps part centers onto cells. CompareTo checks a table grid against a
 * parts grid under four quarter turns about Y, reading cells through GetUnitPartName and
 * GetRotation.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PriviNex.PartUtils
{
	public class PartGrid
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Z { get; private set; }
		/// <summary>
		/// Filled cells: X*Y*Z less the mask's blank cells; the parameterless constructor leaves it
		/// 0.
		/// </summary>
		public int Count { get; }
		public LDrawPart RefPart { get; private set; }
		/// <summary>
		/// Cell RefPart landed in; Splitter.Merge uses it to find the grid center from RefPart.
		/// </summary>
		public Vector3Int RefIndex { get; private set; }

		public List<string> UnitPartLDrawModelNames { get; }

		public float XUnitSize = 20f;
		public float YUnitSize = 24f;
		public float ZUnitSize = 20f;

		/// <summary>
		/// A null value marks a blank cell; a null map means every cell reads as the first unit
		/// name.
		/// </summary>
		private Dictionary<int, string> _map;
		private Dictionary<int, LDrawPart> _ldrawPartMap;
		private Dictionary<int, float> _rotationMap;

		public PartGrid()
		{
		}

		public PartGrid(string maskStr, string rotationMast, int x, int y, int z, List<string> unitPartNames, Vector3 unitPartSize)
		{
			XUnitSize = unitPartSize.x;
			YUnitSize = unitPartSize.y;
			ZUnitSize = unitPartSize.z;

			X = x;
			Y = y;
			Z = z;
			Count = X * Y * Z;

			UnitPartLDrawModelNames = unitPartNames;

			// Mask layout: Y*Z rows split by ';', row i*Z+j holding y=i, z=j, each split by ':'
			// into X cells. For X=2, Y=1, Z=2, "a:blank;:b" gives (0,0,0)=a, (1,0,0)=null,
			// (0,0,1)=first unit name, (1,0,1)=b and Count 3.
			if (!string.IsNullOrEmpty(maskStr))
			{
				var masks = maskStr.Split(';');
				// iterate each plane
				if (masks.Length == (Y * Z))
				{
					int blankCount = 0;
					var dic = new Dictionary<int, string>();
					for (int i = 0; i < Y; i++)
					{
						for (int j = 0; j < Z; j++)
						{
							var lineMask = masks[(i * Z) + j].Split(':');
							if (lineMask.Length != X)
							{
								// A row of the wrong width ends the constructor, leaving _map
								// null, Count at X*Y*Z and the rotation mask unread.
								return;
							}

							for (int k = 0; k < X; k++)
							{
								int key = GenerateKey(k, i, j);
								dic[key] = lineMask[k];
								// Matches "blank" in any case; the null entry makes
								// GetUnitPartName return null instead of the default.
								if (lineMask[k].ToLower() == "blank")
								{
									blankCount++;
									dic[key] = null;
								}
								else if (string.IsNullOrEmpty(lineMask[k]))
								{
									dic[key] = unitPartNames[0];
								}
							}
						}
					}

					_map = dic;
					Count = Count - blankCount;
				}
			}

			// Same layout as the mask, each cell an invariant-culture float in degrees.
			if (!string.IsNullOrEmpty(rotationMast))
			{
				var rotations = rotationMast.Split(';');
				if (rotations.Length == (Y * Z))
				{
					var dic = new Dictionary<int, float>();
					for (int i = 0; i < Y; i++)
					{
						for (int j = 0; j < Z; j++)
						{
							var lineRotationArr = rotations[(i * Z) + j].Split(':');
							if (lineRotationArr.Length != X)
							{
								return;
							}

							for (int k = 0; k < X; k++)
							{
								int key = GenerateKey(k, i, j);
								dic[key] = float.Parse(lineRotationArr[k], CultureInfo.InvariantCulture);
							}
						}
					}

					_rotationMap = dic;
				}
			}
		}

		/// <summary>
		/// With no map or an absent key it falls back to the first unit name, or to null for grids
		/// with no unit names, as InitWithPartsList leaves them.
		/// </summary>
		public string GetUnitPartName(int x, int y, int z)
		{
			int key = GenerateKey(x, y, z);
			if (_map != null && _map.ContainsKey(key))
			{
				return _map[key];
			}

			// All spaces are default if no masks
			return UnitPartLDrawModelNames == null ? null : UnitPartLDrawModelNames[0];
		}

		public float GetRotation(int x, int y, int z)
		{
			int key = GenerateKey(x, y, z);
			if (_rotationMap != null && _rotationMap.ContainsKey(key))
			{
				return _rotationMap[key];
			}

			return 0f;
		}

		/// <summary>
		/// Row-major with x fastest, then z, then y, using this grid's X and Z; for X=2, Z=4, cell
		/// (1,2,3) gives 2*4*2 + 3*2 + 1 = 23. Coordinates are not range-checked.
		/// </summary>
		private int GenerateKey(int x, int y, int z)
		{
			return (y * Z * X) + (z * X) + x;
		}

		/// <summary>
		/// 임의의 LDrawPartsList를 통해서 PartGrid 초기화.
		/// 반 brick 단위의 모델로는 동작하지 않는다.
		/// </summary>
		/// <returns>성공 여부</returns>
		public bool InitWithPartsList(List<LDrawPart> splittedPartsList)
		{
			//build의 기준이 되는 partsList.
			RefPart = splittedPartsList[0];

			// Cell size comes from the first part's name; SplitMergeManager gives 20 on every axis
			// for an unknown name.
			Vector3 unitPartSize = SplitMergeManager.Instance.GetUnitPartSize(RefPart.PartName);
			Dictionary<LDrawPart, Matrix4x4> partInverseMatrix = new Dictionary<LDrawPart, Matrix4x4>();
			// A default Bounds has zero size, so seeding its center with the first center makes
			// the extent cover just the spread of centers.
			Bounds bounds = new Bounds();

			Matrix4x4 refTransformMat = RefPart.TransformMatrix;
			Matrix4x4 refTransformInverseMat = refTransformMat.inverse;

			foreach (LDrawPart splittedPart in splittedPartsList)
			{
				Matrix4x4 matrix = refTransformInverseMat * splittedPart.TransformMatrix;
				Vector4 localCenter = refTransformInverseMat * (Vector4)splittedPart.getCenter();

				if (partInverseMatrix.Count == 0)
				{
					bounds.center = localCenter;
				}
				else
				{
					bounds.Encapsulate(localCenter);
				}

				partInverseMatrix.Add(splittedPart, matrix);
			}

			// Tolerance in cell units, one over the x cell size (0.05 for a 20-wide cell), reused
			// for y and z.
			float maxError = (1f / unitPartSize.x);
			// Three centers 20 apart with a cell of 20 give 40/20 + 1 = 3 cells.
			float xRaw = bounds.size.x / unitPartSize.x + 1;
			float yRaw = bounds.size.y / unitPartSize.y + 1;
			float zRaw = bounds.size.z / unitPartSize.z + 1;
			X = Mathf.RoundToInt(xRaw);
			Y = Mathf.RoundToInt(yRaw);
			Z = Mathf.RoundToInt(zRaw);

			// Below check checks grid count isn't return 0 if floating value is close to the integer multiple ranging from 0 to 1
			if (Mathf.Abs(X - xRaw) > maxError)
				return false;
			// A raw value farther than maxError from the rounded value, in either direction,
			// fails here.
			if (Mathf.Abs(Y - yRaw) > maxError)
				return false;
			if (Mathf.Abs(Z - zRaw) > maxError)
				return false;

			_map = new Dictionary<int, string>();
			_ldrawPartMap = new Dictionary<int, LDrawPart>();
			_rotationMap = new Dictionary<int, float>();

			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float minZ = float.MaxValue;

			foreach (var kv in partInverseMatrix)
			{
				Vector3 center = kv.Key.getCenter(kv.Value);
				minX = Mathf.Min(center.x, minX);
				// y is negated here and below, so index 0 goes to the part with the largest local
				// y.
				minY = Mathf.Min(-center.y, minY);
				minZ = Mathf.Min(center.z, minZ);
			}

			foreach (var kv in partInverseMatrix)
			{
				Vector3 localCenter = kv.Key.getCenter(kv.Value);
				float partX = (localCenter.x - minX) / unitPartSize.x;
				float partY = (-localCenter.y - minY) / unitPartSize.y;
				float partZ = (localCenter.z - minZ) / unitPartSize.z;

				// Each center must lie within maxError of a whole cell from the minimum corner, or
				// the method fails.
				int intPartX = Mathf.RoundToInt(partX);
				int intPartY = Mathf.RoundToInt(partY);
				int intPartZ = Mathf.RoundToInt(partZ);

				if (Mathf.Abs(intPartX - partX) > maxError)
					return false;
				if (Mathf.Abs(intPartY - partY) > maxError)
					return false;
				if (Mathf.Abs(intPartZ - partZ) > maxError)
					return false;

				int key = GenerateKey(intPartX, intPartY, intPartZ);

				// Two parts snapping to one cell overwrite each other; the later wins.
				_map[key] = kv.Key.PartName;
				_ldrawPartMap[key] = kv.Key;
				_rotationMap[key] = -kv.Value.rotation.eulerAngles.y;
				if (kv.Key == RefPart)
				{
					RefIndex = new Vector3Int(intPartX, intPartY, intPartZ);
				}
			}

			return true;
		}

		/// <summary>
		/// Tries rotations of 0, 90, 180 and 270 degrees about Y in that order. The first match
		/// wins and degree reports that angle. args must not be null, because IsValidRotation calls
		/// Contains on it; left out, it is empty.
		/// </summary>
		public bool CompareTo(PartGrid other, out int degree, string args = "")
		{
			// Loops stop at the first mismatch; when a turn's dimensions do not fit, match stays
			// false and the next turn is tried.
			bool match = false;
			degree = 0;
			//0도 회전, 일직선.
			if (X == other.X && Y == other.Y && Z == other.Z)
			{
				match = true;
				for (int iy = 0; iy < Y; iy++)
				{
					for (int iz = 0; iz < Z; iz++)
					{
						for (int ix = 0; ix < X; ix++)
						{
							//순서 동일...
							match = IsValidPart(ix, iy, iz, other.GetUnitPartName(ix, iy, iz)) && IsValidRotation(ix, iy, iz, other.GetRotation(ix, iy, iz), args);
							if (!match)
							{
								break;
							}
						}

						if (!match)
							break;
					}

					if (!match)
						break;
				}
			}
			if (match) return match;

			// At 90, this cell (ix, iy, iz) reads other at (Z-iz-1, iy, ix): with this X=3, Z=1
			// and other X=1, Z=3, cell (2,0,0) reads (0,0,2). The other's rotation is reduced by
			// the turn first.
			degree = 90;
			// left to right
			//90도 회전, 일직선
			if (X == other.Z && Y == other.Y && Z == other.X)
			{
				match = true;
				for (int iy = 0; iy < Y; iy++)
				{
					for (int iz = 0; iz < Z; iz++)
					{
						for (int ix = 0; ix < X; ix++)
						{
							match = IsValidPart(ix, iy, iz, other.GetUnitPartName(Z - iz - 1, iy, ix))
									&& IsValidRotation(ix, iy, iz, other.GetRotation(Z - iz - 1, iy, ix) - degree, args);
							if (!match)
							{
								break;
							}
						}
						if (!match)
							break;
					}

					if (!match)
						break;
				}
			}
			if (match) return match;

			// Same dimension test as 0 degrees, with x and z both mirrored.
			degree = 180;
			//180도 회전, 일직선
			if (X == other.X && Y == other.Y && Z == other.Z)
			{
				match = true;
				for (int iy = 0; iy < Y; iy++)
				{
					for (int iz = 0; iz < Z; iz++)
					{
						for (int ix = 0; ix < X; ix++)
						{
							match = IsValidPart(ix, iy, iz, other.GetUnitPartName(X - ix - 1, iy, Z - iz - 1))
									&& IsValidRotation(ix, iy, iz, other.GetRotation(X - ix - 1, iy, Z - iz - 1) - degree, args);
							if (!match)
							{
								break;
							}
						}

						if (!match)
							break;
					}

					if (!match)
						break;
				}
			}
			if (match) return match;

			degree = 270;
			//270도 회전, 일직선
			if (X == other.Z && Y == other.Y && Z == other.X)
			{
				match = true;
				for (int iy = 0; iy < Y; iy++)
				{
					for (int iz = 0; iz < Z; iz++)
					{
						for (int ix = 0; ix < X; ix++)
						{
							match = IsValidPart(ix, iy, iz, other.GetUnitPartName(iz, iy, X - ix - 1))
									&& IsValidRotation(ix, iy, iz, other.GetRotation(iz, iy, X - ix - 1) - degree, args);
							if (!match)
							{
								break;
							}
						}
						if (!match)
							break;
					}

					if (!match)
						break;
				}
			}

			return match;
		}

		/// <summary>
		/// Without a mask any listed unit name passes; with one, a blank cell's null matches an
		/// unfilled parts-grid cell, which also reads null.
		/// </summary>
		private bool IsValidPart(int x, int y, int z, string partName)
		{
			if (_map == null)
			{
				return UnitPartLDrawModelNames.Contains(partName);
			}

			return GetUnitPartName(x, y, z) == partName;
		}

		/// <summary>
		/// Matches within 2 degrees of a multiple of 180 for FORWARD_BACKWARD, 360 for FORWARD, 90
		/// otherwise; FORWARD_BACKWARD is tested first since it contains FORWARD. At 90, a
		/// difference of 179 leaves 1, a match; 178 leaves 2, not.
		/// </summary>
		private bool IsValidRotation(int x, int y, int z, float rotation, string args)
		{
			float diff = Mathf.Abs(GetRotation(x, y, z) - rotation);
			if (!args.Contains("RADIAL"))
			{
				if (args.Contains("FORWARD_BACKWARD"))
				{
					return (diff % 180f < 2f) || ((180f - (diff % 180f)) < 2f);
				}
				else if (args.Contains("FORWARD"))
				{
					return (diff % 360f < 2f) || ((360f - (diff % 360f)) < 2f);
				}
				else
				{
					return (diff % 90f < 2f) || ((90f - (diff % 90f)) < 2f);
				}
			}

			return true; // radial means any rotation
		}
	}
}
