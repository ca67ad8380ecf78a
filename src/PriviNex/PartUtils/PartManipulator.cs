/*
 * Groups parts under source, destination and suggested color codes, keeping them in a list, which
 * holds order and duplicates, and a set for membership tests.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;

namespace PriviNex.PartUtils
{
	public class PartManipulator
	{
		public List<LDrawPart> _partList;
		public HashSet<LDrawPart> _partSet;
		public LDrawPart FirstPart => _partList.First();
		public bool IsGroup => _partSet.Count > 1;
		public string ModelName => FirstPart.Model.ModelName;
		public bool IsInvalidColor { get; set; }
		public int Count => _partList.Count;
		public int SrcColor;
		public int DstColor;
		public int SuggestedColor;
		public BrickMetaInfo Info;

		public PartManipulator()
		{
			IsInvalidColor = true;
		}

		/// <summary>
		/// Takes the part's color as source and the suggestion as destination; Add, Remove and
		/// Merge need the collections made here, which the parameterless constructor does not
		/// create.
		/// </summary>
		public PartManipulator(LDrawPart part, int suggestedColor) : this()
		{
			_partSet = new HashSet<LDrawPart>();
			_partList = new List<LDrawPart>();
			_partList.Add(part);
			_partSet.Add(part);
			SrcColor = part.ColorCode;
			SuggestedColor = suggestedColor;
			DstColor = suggestedColor;

			if (part.Model.IsBLItem)
			{
				Info = IBrickMetaInfoService.Instance.GetMetaInfo(part.Model.ModelName);
			}
		}

		public void Add(LDrawPart part)
		{
			_partList.Add(part);
			_partSet.Add(part);
		}

		public void Remove(LDrawPart part)
		{
			// Removes every copy from the list.
			_partList.RemoveAll(item => item == part);
			_partSet.Remove(part);
		}

		public bool Contains(LDrawPart part)
		{
			return _partSet.Contains(part);
		}

		public void Merge(PartManipulator other)
		{
			foreach (var part in other._partList)
			{
				_partList.Add(part);
			}

			foreach (var part in other._partSet)
			{
				_partSet.Add(part);
			}
		}
	}
}
