/*
 * Loads a split table from a CSV file into Splitter objects keyed by source model name and answers
 * SplitMergeManager's queries against it. Each data row gives grid size, source name, options,
 * masks, offset, unit names and cell size; it becomes a PartGrid wrapped in a Splitter, and each
 * unit name's cell size is recorded for grid building. Split and EvaluateSplit break source parts
 * into unit parts, and GetMergeAndSplitter picks entries a set of unit parts could merge into.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Studio.Application.Services.Backend;
using UnityEngine;

namespace PriviNex.PartUtils
{
	[CreateAssetMenu(fileName = "SplitMergeDatabase", menuName = "PriviNex/PartUtils/SplitMergeDatabase")]
	public class SplitMergeDatabase : ScriptableObject
	{
		/// <summary>
		/// A second row with the same source name makes Add throw.
		/// </summary>
		private readonly Dictionary<string, Splitter> _splitEntries = new Dictionary<string, Splitter>();
		/// <summary>
		/// The first row naming a unit part sets its size; LoadFromCsv does not clear this map.
		/// </summary>
		private readonly Dictionary<string, Vector3> _unitPartSizeDict = new Dictionary<string, Vector3>();

		public string csvPath;
		/// <summary>
		/// True when any part has an entry; an empty list gives false.
		/// </summary>
		public bool CanSplit(List<LDrawPart> parts)
		{
			foreach (var part in parts)
			{
				if (_splitEntries.ContainsKey(part.PartName))
				{
					return true;
				}
			}
			return false;
		}

		[SerializeField] private bool matchOrientationOnMerge;

		public Vector3 defaultUnitPartSize;

		public void PrepareModels()
		{
			foreach (var partName in _splitEntries.Keys)
			{
				ModelLibrary.Instance.IsModelLoaded(partName, false, true);
			}
		}

		private bool IsUnitPart(LDrawPart part)
		{
			foreach (var entry in _splitEntries)
			{
				if (entry.Value.UnitPartLDrawModelNames.Contains(part.PartName))
				{
					return true;
				}
			}
			return false;
		}

		private Vector3 ParseOffset(string offsetStr)
		{
			// Expects three ';'-separated numbers; any other count gives zero, and a non-number
			// throws.
			var entries = offsetStr.Split(';');

			if (entries.Length != 3)
			{
				return Vector3.zero;
			}

			Vector3 offset = new Vector3();
			offset.x = float.Parse(entries[0], CultureInfo.InvariantCulture);
			offset.y = float.Parse(entries[1], CultureInfo.InvariantCulture);
			offset.z = float.Parse(entries[2], CultureInfo.InvariantCulture);

			return offset;
		}

		private Vector3 ParseRotationOffset(string offsetStr)
		{
			var entries = offsetStr.Split(';');

			if (entries.Length != 3)
			{
				return Vector3.zero;
			}

			Vector3 offset = new Vector3();
			offset.x = float.Parse(entries[0]);
			offset.y = float.Parse(entries[1]);
			offset.z = float.Parse(entries[2]);

			return offset;
		}

		private Vector3 ParseUnitPartSize(string unitPartSizeStr)
		{
			// Any other count falls back to 20, 24, 20, PartGrid's default sizes.
			var entries = unitPartSizeStr.Split(';');

			if (entries.Length != 3)
			{
				return new Vector3(20f, 24f, 20f);
			}

			return new Vector3(
				float.Parse(entries[0], CultureInfo.InvariantCulture),
				float.Parse(entries[1], CultureInfo.InvariantCulture),
				float.Parse(entries[2], CultureInfo.InvariantCulture)
			);
		}

		private List<string> ParseUnitPartNames(string unitPartNamesStr)
		{
			return new List<string>(unitPartNamesStr.Split(';'));
		}

		private PartGrid GeneratePartGrid(string maskStr, string rotationMaskStr, int x, int y, int z, List<string> unitPartNames, Vector3 unitPartSize)
		{
			return new PartGrid(maskStr, rotationMaskStr, x, y, z, unitPartNames, unitPartSize);
		}

		private const int Index_IntX = 0;
		private const int Index_IntY = 1;
		private const int Index_IntZ = 2;
		private const int Index_SourceModelName = 3;
		private const int Index_Args = 4;
		private const int Index_AllowReverseMerge = 5;
		private const int Index_Mask = 6;
		private const int Index_RotationMask = 7;
		private const int Index_Offset = 8;
		private const int Index_UnitPartNames = 9;
		private const int Index_UnitPartSize = 10;

		/// <summary>
		/// Columns follow the Index_ constants, so a row with fewer than eleven fields throws
		/// IndexOutOfRangeException.
		/// </summary>
		private void ParseEntry(string[] entry)
		{
			int intX = int.Parse(entry[Index_IntX]);
			int intY = int.Parse(entry[Index_IntY]);
			int intZ = int.Parse(entry[Index_IntZ]);
			string sourceModelName = entry[Index_SourceModelName];
			string argsStr = entry[Index_Args];
			string allowMergeStr = entry[Index_AllowReverseMerge];
			string maskStr = entry[Index_Mask];
			string rotationMaskStr = entry[Index_RotationMask];
			string offsetStr = entry[Index_Offset];
			string unitPartNamesStr = entry[Index_UnitPartNames];
			string unitPartSizeStr = entry[Index_UnitPartSize];

			List<string> unitPartNames = ParseUnitPartNames(unitPartNamesStr);
			Vector3 offset = ParseOffset(offsetStr);
			Vector3 unitPartSize = ParseUnitPartSize(unitPartSizeStr);

			PartGrid partGrid = GeneratePartGrid(maskStr, rotationMaskStr, intX, intY, intZ, unitPartNames, unitPartSize);

			var isClip = false;
			if (!string.IsNullOrEmpty(argsStr))
			{
				foreach (var arg in argsStr.Split(';'))
				{
					// Only "bricktoplate", in any case, is acted on; the raw string stays in args
					// for rotation matching.
					switch (arg.ToLower())
					{
						case "bricktoplate":
							isClip = true;
							break;
					}
				}
			}

			var splitter = new Splitter()
			{
				PartGridData = partGrid,
				CanMerge = allowMergeStr.ToLower() != "false", //작성되지 않았을 경우 디폴트로 true.
				SourceLDrawModelName = sourceModelName,
				args = argsStr,
				Offset = offset,
				IsBrickToPlate = isClip,
			};

			foreach (var unitPartName in splitter.UnitPartLDrawModelNames)
			{
				if (!_unitPartSizeDict.ContainsKey(unitPartName))
				{
					// UnitPart의 크기를 저장해둔다. Splitter 입장에서는 0도 회전이라 가정하게 된다.
					_unitPartSizeDict.Add(unitPartName, new Vector3(splitter.XUnitSize, splitter.YUnitSize, splitter.ZUnitSize));
				}
			}

			_splitEntries.Add(sourceModelName, splitter);
		}

		public void LoadFromCsv(string csvFilePath)
		{
			_splitEntries.Clear();
			// Only the first line is skipped, as a header.
			var lines = File.ReadAllLines(csvFilePath);

			// Splits on commas followed by an even number of double quotes to the line end, so
			// commas inside quoted fields stay put; quotes are not stripped.
			Regex csvRegularExpr = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

			int currentLineIndex = 0;
			int startDataRow = 1;

			foreach (var line in lines)
			{
				if (currentLineIndex < startDataRow)
				{
					currentLineIndex++;
					continue;
				}
				var entry = csvRegularExpr.Split(line);
				ParseEntry(entry);
			}
		}

		/// <summary>
		/// A candidate must allow merging, have as many filled cells as parts, and list every
		/// part's name; positions are checked later by CompareTo.
		/// </summary>
		public List<Splitter> GetMergeAndSplitter(List<LDrawPart> partsList)
		{
			List<Splitter> candidates = new List<Splitter>();

			foreach (var splitter in _splitEntries.Values)
			{
				if (splitter.CanMerge && splitter.PartCount == partsList.Count)
				{
					var matched = true;
					foreach (var part in partsList)
					{
						//같아야한다.
						if (!splitter.UnitPartLDrawModelNames.Contains(part.PartName))
						{
							matched = false;
						}

						if (!matched)
						{
							break;
						}
					}

					if (matched)
					{
						candidates.Add(splitter);
					}
				}
			}

			return candidates;
		}

		/// <summary>
		/// On a miss, size is defaultUnitPartSize and false lets the caller try the next database.
		/// </summary>
		public bool GetUnitPartSize(string lDrawPartName, out Vector3 size)
		{
			size = defaultUnitPartSize;
			if (_unitPartSizeDict.TryGetValue(lDrawPartName, out var result))
			{
				size = result;
				return true;
			}
			return false;
		}

		public void Split(LDrawPart part, OneToManyPartSwapUndo undo)
		{
			if (_splitEntries.TryGetValue(part.PartName, out var splitter))
			{
				splitter.Split(part, undo, null);
			}
		}

		/// <summary>
		/// 새 리스트를 반환. 분할 가능한 파트는 분할된 파트로, 그렇지 않은 파트는 그대로 담는다.
		/// </summary>
		public List<LDrawPart> EvaluateSplit(List<LDrawPart> parts)
		{
			// Splits without touching the model or an undo, giving a preview of unit parts;
			// brick-to-plate sources and unknown parts pass through. A part that throws is logged
			// and left out.
			List<LDrawPart> result = new List<LDrawPart>();
			foreach (var part in parts)
			{
				try
				{
					if (_splitEntries.TryGetValue(part.PartName, out var splitter))
					{
						if (!splitter.IsBrickToPlate)
							splitter.Split(part, null, result, false);
						else
							result.Add(part);
					}
					else
					{
						result.Add(part);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(new Exception($"Null reference exception. is Null model={part.Model == null}, partName={part.PartName}", e));
				}
			}

			return result;
		}
	}
}
