/*
 * One split table row: a source model and the PartGrid of unit parts it breaks into. Split lays
 * the grid's filled cells out around a source part along its own axes and swaps them in; Merge
 * places one source part at the center of a matched grid of unit parts. Both go through
 * BelleMexWrapper and record the swap on an optional undo.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Services;

namespace PriviNex.PartUtils
{
	public class Splitter
	{
		public string SourceLDrawModelName;
		public PartGrid PartGridData;
		public bool CanMerge = true; //false면 절대 merge되지 않음. SPLIT이 DIRECT로 연결된 CASE의 단방향 설정시 사용..
		/// <summary>
		/// Subtracted from each cell position in Split; added, rotated, to the merged position in
		/// Merge.
		/// </summary>
		public Vector3 Offset; // final offset
		public bool IsBrickToPlate;

		public List<string> UnitPartLDrawModelNames => PartGridData.UnitPartLDrawModelNames;
		public int X => PartGridData.X;
		public int Y => PartGridData.Y;
		public int Z => PartGridData.Z;

		public float XUnitSize => PartGridData.XUnitSize;
		public float YUnitSize => PartGridData.YUnitSize;
		public float ZUnitSize => PartGridData.ZUnitSize;
		public int PartCount => PartGridData.Count;

		public string args;

		public float Orientation;

		public void Split(LDrawPart part, OneToManyPartSwapUndo undo, List<LDrawPart> splitParts, bool addToModel = true)
		{
			Vector3 right = part.Rotation * Vector3.right;
			Vector3 up = part.Rotation * Vector3.up;
			Vector3 forward = part.Rotation * Vector3.forward;

			List<LDrawPart> newParts = new List<LDrawPart>();

			// Cells sit around the part's position: for X=2 and a 20 cell, x runs -10 then +10; y
			// starts at the top and steps down.
			var y = (YUnitSize / 2) * (Y - 1);
			for (int iy = 0; iy < Y; iy++)
			{
				var z = -(ZUnitSize / 2) * (Z - 1);
				for (int iz = 0; iz < Z; iz++)
				{
					var x = -(XUnitSize / 2) * (X - 1);
					for (int ix = 0; ix < X; ix++)
					{
						var partname = PartGridData.GetUnitPartName(ix, iy, iz);
						// Blank mask cells give null and produce no part.
						if (partname != null)
						{
							var newPart = new LDrawPart(partname);
							newPart.TransformMatrix = part.TransformMatrix;
							newPart.ColorCode = part.ColorCode;

							Vector3 newPosition = part.Position;
							newPosition += right * (x - Offset.x);
							newPosition += up * (y - Offset.y);
							newPosition += forward * (z - Offset.z);
							newPart.Position = newPosition;

							var parentStep = part.ParentStep; //got the index of the old part to be removed next step.
							var index = part.Index;

							// rotate new part alignment (y rotation)
							float newPartRotationY = PartGridData.GetRotation(ix, iy, iz);
							// Spins the new part about its own center around the source's up axis
							// by the negated grid angle.
							if (newPartRotationY != 0)
							{
								var tempParts = new List<LDrawPart> { newPart };
								var center = newPart.getCenter();
								BelleMex.Instance.rotateBricks(tempParts, up, -newPartRotationY, center);
								tempParts.Clear();
							}
							if (addToModel)
								BelleMexWrapper.Instance.insertBrick(parentStep, newPart, index, false, true);

							newParts.Add(newPart);
						}
						x += XUnitSize;
					}

					z += ZUnitSize;
				}

				y -= YUnitSize;
			}

			splitParts?.AddRange(newParts);

			// EvaluateSplit passes a list, no undo and addToModel false, so only the list is
			// filled.
			undo?.AddSwapedPart(part, newParts);

			if (addToModel)
				BelleMexWrapper.Instance.removeBrick(part, false);
		}

		public void Merge(List<LDrawPart> originalParts, List<LDrawPart> splitParts, PartGrid partGridForSplitParts, int degree, OneToManyPartSwapUndo undo)
		{
			var originalFirstPart = partGridForSplitParts.RefPart;
			//find the first transparent part.

			LDrawPart mergePart;
			int color;
			LDrawPart newPart = null;
			int transParentColorCode = -1;

			//제작트립에 모델 bearly,flower는 3004와 비슷하지만 3004를 이용하지 않는 모델이었습니다.
			if (SourceLDrawModelName == "3004.dat")
			{
				transParentColorCode = ContainsTransparentColor(originalParts);
				if (transParentColorCode > -1)
				{
					newPart = new LDrawPart("3065.dat");
				}
			}

			if (newPart != null)
			{
				mergePart = newPart;
				color = transParentColorCode;
			}
			else
			{
				mergePart = new LDrawPart(SourceLDrawModelName);
				color = GetDominantColor(originalParts);
			}

			var originIndex = partGridForSplitParts.RefIndex;

			// Offset from the anchor cell to the grid center with y negated: for X=3 and anchor
			// x=0 it is 20*(1-0)=20 along x; the anchor's transform makes it a world point.
			var pt = originalFirstPart.TransformMatrix.MultiplyPoint(
				new Vector3(
					XUnitSize * ((partGridForSplitParts.X - 1) / 2f - originIndex.x) ,
					-YUnitSize * ((partGridForSplitParts.Y - 1) / 2f - originIndex.y),
					ZUnitSize * ((partGridForSplitParts.Z - 1) / 2f - originIndex.z)));

			// Undoes the matched turn about Y on top of the anchor's transform.
			mergePart.TransformMatrix = originalFirstPart.TransformMatrix * Matrix4x4.Rotate(Quaternion.AngleAxis(-degree, Vector3.up));

			var newPartPosition = pt + mergePart.Rotation * Offset;
			
			mergePart.Position = newPartPosition;
			mergePart.ColorCode = color;

			// Inserted where the first original was, before all originals are removed.
			BelleMexWrapper.Instance.insertBrick(originalParts[0].ParentStep, mergePart, originalParts[0].Index, false, true);

			undo?.AddSwapedPart(originalParts, mergePart);

			BelleMexWrapper.Instance.removeBricks(originalParts, false, true, true);
		}

		/// <summary>
		/// 3004의 경우 비슷한 모델이 많은가 보다.
		/// 투명색상이 있는경우 제작에서는 3065를 사용하더라. 
		/// </summary>
		/// <returns>색상 코드, 없는경우 -1</returns>
		private int ContainsTransparentColor(List<LDrawPart> parts)
		{
			// First code whose color alpha is below 1, else -1.
			foreach (var part in parts)
			{
				var value = IColorLibrary.Instance.GetColorForLDrawCode(part.ColorCode);
				if (value.a < 1f)
				{
					return part.ColorCode;
				}
			}
			return -1;
		}

		/// <summary>
		/// Only a strictly higher count replaces the pick, so ties go to the code enumerated first;
		/// an empty list returns 0.
		/// </summary>
		private int GetDominantColor(List<LDrawPart> parts)
		{
			Dictionary<int, int> dic = new Dictionary<int, int>();
			int finalColorCode = 0;
			//put part's color onto dic.
			foreach (var part in parts)
			{
				if (dic.ContainsKey(part.ColorCode))
				{
					dic[part.ColorCode]++;
				}
				else
				{
					dic.Add(part.ColorCode, 1);
				}
			}

			var count = 0;
			foreach (var kv in dic)
			{
				if (kv.Value > count)
				{
					count = kv.Value;
					finalColorCode = kv.Key;
				}
			}

			return finalColorCode;
		}
	}
}
