/*
 * Unity component that runs split and merge on the current selection across a list of split
 * tables. Start publishes the instance and loads every table once, from paths under the app
 * directory set by the injected Init, so Init must run first. Merge turns the selection into unit
 * parts, builds a PartGrid and replaces the originals with the first candidate whose grid matches;
 * Split swaps each selected part for its unit parts. Both record one undo action and reselect the
 * new parts.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Studio.Application.Configuration.Path;
using UndoRedo;

namespace PriviNex.PartUtils
{
	public class SplitMergeManager : MonoBehaviour
	{
		public static SplitMergeManager Instance;

		[SerializeField] List<SplitMergeDatabase> _splitMergeDatabases;

		StudioPath.AppDirectory _studioAppDirectory;
		IActionTrackingService _actionTrackingService;
		/// <summary>
		/// Static, so tables load once per process even if another instance starts; Instance still
		/// points at the newest.
		/// </summary>
		static bool _initialized;

		void Start()
		{
			Instance = this;

			if (!_initialized)
			{
				_initialized = true;

				foreach (var splitMergeDatabase in _splitMergeDatabases)
				{
					var path = _studioAppDirectory.Path + "/" + splitMergeDatabase.csvPath;
					splitMergeDatabase.LoadFromCsv(path);
					splitMergeDatabase.PrepareModels();
				}
			}
		}

		SelectionManager _selectionManager;

		[Inject]
		public void Init(
			SelectionManager selectionManager,
			StudioPath.AppDirectory studioAppDirectory,
			IActionTrackingService actionTrackingService
		)
		{
			_studioAppDirectory = studioAppDirectory;
			_selectionManager = selectionManager;
			_actionTrackingService = actionTrackingService;
		}

		public bool CanSplit()
		{
			foreach (var splitMergeDb in _splitMergeDatabases)
			{
				if (splitMergeDb.CanSplit(_selectionManager.SelectingList))
				{
					return true;
				}
			}

			return false;
		}

		public bool CanMerge()
		{
			// Runs every merge check without changing the model.
			return Merge(true);
		}

		public void Split()
		{
			Split(_selectionManager.SelectingList);
		}

		public void Split(List<LDrawPart> parts)
		{
			OneToManyPartSwapUndo undo = new OneToManyPartSwapUndo();

			// Parts are swapped during the loop, so iterating a copy keeps changes to the given
			// list out of it.
			List<LDrawPart> tempParts = new List<LDrawPart>();
			foreach (var part in parts)
			{
				tempParts.Add(part);
			}

			foreach (var part in tempParts)
			{
				foreach (var splitMergeDb in _splitMergeDatabases)
				{
					splitMergeDb.Split(part, undo);
				}
			}

			_actionTrackingService.AddAction(undo);
			_selectionManager.addToSelection(undo.toParts, false);
		}

		//isSimulation Merge만.
		public bool Merge(bool isSimulation = false)
		{
			// Fewer than two parts can never merge.
			if (_selectionManager.SelectingCount < 2)
			{
				return false;
			}

			List<LDrawPart> selectedParts = new List<LDrawPart>(_selectionManager.SortedSelectingList);
			// Every part must share the first part's up direction within 0.001 degrees.
			var refDirection = selectedParts[0].Rotation * Vector3.up;
			for (int i = 1; i < selectedParts.Count; i++)
			{
				//모든 브릭은 연속된 y축을 가지고 있어야한다.
				var direction = selectedParts[i].Rotation * Vector3.up;
				if (Vector3.Angle(refDirection, direction) > 0.001f)
				{
					return false;
				}
			}

			var partsList = selectedParts;
			foreach (var splitMergeDb in _splitMergeDatabases)
			{
				// Each database splits what the previous one returned.
				partsList = splitMergeDb.EvaluateSplit(partsList);
			}

			//각 database 에서 가능한 split + merge 테이블 목록을 뽑아온다.
			List<Splitter> mergeSplitterCandidates = new List<Splitter>();
			foreach (var splitMergeDb in _splitMergeDatabases)
			{
				mergeSplitterCandidates.AddRange(splitMergeDb.GetMergeAndSplitter(partsList));
			}

			var partGrid = new PartGrid();
			bool success = partGrid.InitWithPartsList(partsList);
			if (!success)
				return false;

			foreach (var splitter in mergeSplitterCandidates)
			{
				int degree;
				// The first candidate matching at any quarter turn wins; selectedParts, not the
				// preview parts, are replaced.
				if (splitter.PartGridData.CompareTo(partGrid, out degree, splitter.args))
				{
					if (!isSimulation)
					{
						OneToManyPartSwapUndo undo = new OneToManyPartSwapUndo();
						splitter.Merge(selectedParts, partsList, partGrid, degree, undo);
						_actionTrackingService.AddAction(undo);
						_selectionManager.clearSelection();
						_selectionManager.addToSelection(undo.toParts, false);
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// LDraw 원본 데이터 EXAMPLE
		/// center-x : 0 
		/// center-y : 12 (health-y)
		/// center-z : 0
		/// 
		/// pattern-x : 20
		/// pattern-y : 12
		/// pattern-z : 20
		/// 
		/// pattern-base-size > 즉, 20x12x20 / 2 // 10x6x10 to extend
		///      min or max -> [-10,-6,-10] to [10,6,10]
		///      
		/// Calculated by LDraw
		/// 20x24x20 size dat
		///      min or max -> [-10,-12,-10] to [10,12,10]
		///      
		/// Each part's center should be min + pattern-base-size*index + (pattern-base-size/2).       
		/// </summary>
		public Vector3 GetUnitPartSize(string lDrawPartName)
		{
			foreach (var splitMergeDatabase in _splitMergeDatabases)
			{
				if (splitMergeDatabase.GetUnitPartSize(lDrawPartName,out var size))
				{
					return size;
				}
			}

			//BL 입장에서는 20,20,20이 잘못된 트랜스폼.
			return Vector3.one * 20f;
		}
	}
}
