/*
 * Keeps the flat, depth-first list of serialized build steps for the loaded model and links each
 * one to its instruction step data. Rebuild, run on the file-loaded signal or called directly,
 * serializes the main model, indexes the entries by LDrawStep, then walks the instruction pages to
 * attach serialized steps, step numbers and callout roots to the step data. Lookups like
 * GetStepItemData create missing step data on demand, and the callout root set decides which
 * access paths count as inside a callout. The last constructed instance becomes the shared
 * Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

public class Ins_StepItemDataManager
{
	private static Ins_StepItemDataManager _instance;
	readonly SignalBus _signalBus;

	BelleMex _belleMex;
	/// <summary>
	/// Hashed with the serialized step's value equality, so two objects with the same step and
	/// access path count as one root.
	/// </summary>
	readonly HashSet<Ins_SerializedLDrawStep> m_calloutRoots;

	#region member variables
	/// <summary>
	/// One LDrawStep can map to several entries, one per access path through which it is reached.
	/// </summary>
	Dictionary < LDrawStep, List<Ins_SerializedLDrawStep>> m_ldrawStepToSerializedStepListDic;
	Dictionary<LDrawStep, List<Ins_StepItemData>> m_ldrawStepToStepItemDataListDic;

	List<Ins_SerializedLDrawStep> m_serializedStepList;
	public List<Ins_SerializedLDrawStep> SerializedStepList
	{
		get
		{
			return m_serializedStepList;
		}
	}
	#endregion

	#region Constructor
	public Ins_StepItemDataManager(SignalBus signalBus)
	{
		m_ldrawStepToStepItemDataListDic = new Dictionary<LDrawStep, List<Ins_StepItemData>>();
		m_ldrawStepToSerializedStepListDic = new Dictionary<LDrawStep, List<Ins_SerializedLDrawStep>>();

		m_serializedStepList = new List<Ins_SerializedLDrawStep>();
		m_calloutRoots = new HashSet<Ins_SerializedLDrawStep>();

		_belleMex = BelleMex.Instance;
		_signalBus = signalBus;
		// Every fully loaded file rebuilds everything from LoadedFileService's current file,
		// clearing the callout roots.
		_signalBus.Subscribe<FileFullyLoadedSignal>(RebuildOnModelOpen);

		_instance = this;
	}
	public static Ins_StepItemDataManager Instance
	{
		get
		{
			return _instance ?? new Ins_StepItemDataManager(ProjectContext.Instance.Container.Resolve<SignalBus>());
		}
	}
	#endregion

	#region Public methods

	public void Clear()
	{
		m_ldrawStepToSerializedStepListDic.Clear();
		m_ldrawStepToStepItemDataListDic.Clear();

		m_serializedStepList.Clear();
	}

	public void ClearCalloutRoots()
	{
		m_calloutRoots.Clear();
	}

	public void RebuildOnModelOpen()
	{
		RebuildOnModelOpen(LoadedFileService.Instance.LoadedFile);
	}
	public void RebuildOnModelOpen(LDrawFile targetFile)
	{
		m_calloutRoots.Clear();
		Rebuild(targetFile);
	}

	public void CreateSerializedStepList(LDrawFile ldrawFile)
	{
		Clear();
		m_serializedStepList = SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);
		Debug.Log(m_serializedStepList.Count);
	}

	public void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedSteps = null)
	{
		// Every map and the callout root set are emptied first, so a null file leaves the manager
		// empty.
		Clear();
		m_calloutRoots.Clear();

		LDrawFile file = ldrawFile;
		if (file == null)
		{
			return;
		}

		if (serializedSteps == null)
		{
			m_serializedStepList = SerializeSteps2(ldrawFile, file.SubModels[0]);
		}
		else
		{
			// A supplied list is used as-is, so its Index values must already match positions for
			// Prev and Next.
			m_serializedStepList = serializedSteps;
		}
		

		// Groups entries by LDrawStep in list order so GetSerializedStep can find one by step and
		// path.
		foreach (var serializedStep in m_serializedStepList)
		{
			List<Ins_SerializedLDrawStep> targetList;
			if ( m_ldrawStepToSerializedStepListDic.TryGetValue(serializedStep.LDrawStep, out targetList) == false )
			{
				targetList = new List<Ins_SerializedLDrawStep>();
				m_ldrawStepToSerializedStepListDic.Add(serializedStep.LDrawStep, targetList);
			}
			targetList.Add(serializedStep);
		}

		Ins_InsData insData = ldrawFile.InsData;
		if(insData == null)
		{
			return;
		}


		int dominoSnakeIndex = 0;
		int stepNumberIter = 0;

		foreach (Ins_PageItemData pageData in insData.PageDataList)
		{
			foreach (Ins_SlotItemData slotData in pageData.SlotDataList)
			{
				if (slotData.IsForStep)
				{
					Ins_StepItemData stepData = slotData.StepItemData;

					// Callout steps are handled before the step that owns them, and all of them
					// receive the same step number.
					List<Ins_StepItemData> callOutList = new List<Ins_StepItemData>();

					if (stepData.HasCalloutSteps())
					{
						foreach (var callOutData in stepData.GetCallouts())
						{
							callOutList.AddRange(callOutData.GetCalloutSteps());
						}
					}

					callOutList.Add(stepData);

					foreach (var item in callOutList)
					{
						/* restore a step for step data from callout step*/
						Ins_StepItemData itemData = item;
						// With no serialized step attached, a negative SerializedStepIndex takes
						// the next entry from a running cursor and an in-range index takes that
						// entry, while an out-of-range index leaves it null. With one attached, it
						// is reassigned from SerializedStepIndex, or set to null when that is past
						// the end.
						if (itemData.SerializedStep == null)
						{
							if (itemData.SerializedStepIndex < 0)
							{
								if (dominoSnakeIndex < m_serializedStepList.Count)
								{
									itemData.SerializedStep = m_serializedStepList[dominoSnakeIndex++];
								}
							}
							else
							{
								if(itemData.SerializedStepIndex < m_serializedStepList.Count)
								{
									itemData.SerializedStep = m_serializedStepList[itemData.SerializedStepIndex];
								}
							}
						}
						else
						{
							if(m_serializedStepList.Count > itemData.SerializedStepIndex)
							{
								itemData.SerializedStep = m_serializedStepList[itemData.SerializedStepIndex];
							}
							else
							{
								itemData.SerializedStep = null;
							}
							
						}

						if(itemData.SerializedStep != null)
						{
							List<Ins_StepItemData> targetList;

							if (m_ldrawStepToStepItemDataListDic.TryGetValue(itemData.SerializedStep.LDrawStep, out targetList) == false)
							{
								targetList = new List<Ins_StepItemData>();
								m_ldrawStepToStepItemDataListDic.Add(itemData.SerializedStep.LDrawStep, targetList);
							}
							targetList.Add(itemData);

							// Example: a first step slot with two callout steps numbers all three
							// 0, and the next step slot gets 1; stepNumberIter advances once per
							// step slot.
							itemData.StepNumber = stepNumberIter;
							/* Filter out invalid buffer exchange data */
							if (itemData.m_BufferExchanges.Count != 0)
							{
								// After the cache is cleared, GetBufferExchange is called for
								// every part in the step, then entries whose CachedTargetPart is
								// still null are dropped; every entry checked, kept or dropped, is
								// first pointed back at this step data.
								itemData.ClearCachedBufferExchangeData();

								foreach (var item2 in itemData.SerializedStep.LDrawStep.SubPrimitives)
								{
									if (item2 is LDrawPart)
									{
										itemData.GetBufferExchange(item2 as LDrawPart);
									}
								}

								itemData.m_BufferExchanges.RemoveAll(obj =>
								{
									obj.CachedParentStepItemData = itemData;
									return obj.CachedTargetPart == null; 
								});
							}
						}
					}

					if (stepData.HasCalloutSteps())
					{
						foreach (var callOutData in stepData.GetCallouts())
						{
							AddCalloutRoot(callOutData.RootSerializedLDrawStep);
						}
					}
					stepNumberIter++;

				}
			}
		}
	}

	/// <summary>
	/// Returns the step data whose serialized step has the same access path, creating and storing a
	/// new one when none matches, so lookups always return data and can grow the map. The callout
	/// flag is recomputed from the current roots on every call.
	/// </summary>
	public Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serialStep)
	{
		LDrawStep ldrawStep = serialStep.LDrawStep;

		bool IsStepInCallOut = false;
		IsStepInCallOut = IsStepInCallout(serialStep.AccessPath);

		List<Ins_StepItemData> targetList;
		if (m_ldrawStepToStepItemDataListDic.TryGetValue(ldrawStep, out targetList) == false)
		{
			targetList = new List<Ins_StepItemData>();
			m_ldrawStepToStepItemDataListDic.Add(ldrawStep, targetList);

			Ins_StepItemData newStepData = new Ins_StepItemData();
			newStepData.SerializedStep = serialStep;
			newStepData.IsStepInCallOut = IsStepInCallOut;

			targetList.Add(newStepData);

			return newStepData;
		}
		else
		{
			foreach (var item in targetList)
			{
				if (item.SerializedStep.IsAccessPathSame(serialStep))
				{
					item.IsStepInCallOut = IsStepInCallOut;
					return item;
				}
			}

			Ins_StepItemData newStepData = new Ins_StepItemData();
			newStepData.SerializedStep = serialStep;
			newStepData.IsStepInCallOut = IsStepInCallOut;
			targetList.Add(newStepData);

			return targetList[targetList.Count - 1];
		}
	}

	/// <summary>
	/// Returns null for a null step, an unknown step or when no entry has an equal access path.
	/// </summary>
	public Ins_SerializedLDrawStep GetSerializedStep(LDrawStep step, List<LDrawPart> accessPath)
	{
		if(step == null)
		{
			return null;
		}

		List<Ins_SerializedLDrawStep> targetList;
		if (m_ldrawStepToSerializedStepListDic.TryGetValue(step, out targetList) == false)
		{
			return null;
		}
		else
		{
			foreach (var item in targetList)
			{
				if (item.IsAccessPathSame(accessPath))
				{
					return item;
				}
			}

			return null;
		}
	}


	/// <summary>
	/// Builds the list depth-first: within each step, the steps of every user-level submodel it
	/// places come before the step itself. Any model other than the file's first submodel extends
	/// the access path with the placing part in a new list, so the caller's list is not changed.
	/// </summary>
	public List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model, List<LDrawPart> accessPath = null, LDrawPart parentPart = null)
	{
		if(model == null)
		{
			return null;
		}

		List<Ins_SerializedLDrawStep> retArray = new List<Ins_SerializedLDrawStep>();

		if (ldrawFile != null && model != ldrawFile.SubModels[0])
		{
			List<LDrawPart> newAccessPath = new List<LDrawPart>();
			if (accessPath != null)
			{
				newAccessPath.AddRange(accessPath);
			}
			newAccessPath.Add(parentPart);
			accessPath = newAccessPath;
		}

		// Per-step cache: placing the same submodel several times in one step serializes it once
		// and counts the placements. Example: four placements give one preview step with
		// SubModelPreviewMultiplier 4. The cache is cleared for each step, so a later step
		// serializes the submodel again.
		Dictionary<LDrawModel, Ins_SerializedLDrawStep> subModelPreviewCacheDic = new Dictionary<LDrawModel, Ins_SerializedLDrawStep>();

		foreach (LDrawStep step in model.Steps)
		{
			subModelPreviewCacheDic.Clear();

			//serialize submodel recursively
			foreach (var item in step.SubPrimitives)
			{
				if (item is LDrawPart)
				{
					LDrawPart part = item as LDrawPart;

					//to check if model has steps
					if (part.Model != null && part.Model.IsUserLevelSubModel)
					{
						// generate steps for a submodel to get a preview
						if (subModelPreviewCacheDic.ContainsKey(part.Model) == false)
						{
							var subSteps = SerializeSteps2(ldrawFile, part.Model, accessPath, part);
							retArray.AddRange(subSteps);

							if (subSteps.Count > 0)
							{
								for (int i = 0; i < subSteps.Count; i++)
								{
									// The preview is the first returned step that belongs directly
									// to the submodel, not to one nested inside it.
									if (subSteps[i].LDrawStep.ParentModel == part.Model)
									{
										subSteps[i].IsForSubModelPreview = true;
										subSteps[i].SubModelPreviewMultiplier = 1;
										subModelPreviewCacheDic.Add(part.Model, subSteps[i]);
										break;
									}
								}
							}
							else
							{
								subModelPreviewCacheDic.Add(part.Model, null);
							}
						}
						else
						{
							var preview = subModelPreviewCacheDic[part.Model];
							if (preview != null)
							{
								preview.SubModelPreviewMultiplier++;
							}
						}
					}
				}
			}

			// Reuses an entry already in the map for this step and path, otherwise creates one.
			Ins_SerializedLDrawStep newStep = GetSerializedStep(step, accessPath);
			if (newStep == null)
			{
				newStep = new Ins_SerializedLDrawStep(step, accessPath);
			}
			retArray.Add(newStep);
		}

		// Each call renumbers its own list; the outermost call finishes last, so the final list
		// has Index equal to position.
		for (int i =0; i < retArray.Count; i++)
		{
			retArray[i].Index = i;
		}

		return retArray;
	}



	/// <summary>
	/// set default camera control info
	/// </summary>
	public void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep)
	{
		// Clears the default camera info of each following step, notifying it, until the first
		// step that does not use the default; GetStepItemData creates step data for steps that
		// have none.
		int index = serializedStep.Index + 1;
		for (; index < SerializedStepList.Count; index++)
		{
			Ins_StepItemData stepItemData = GetStepItemData(SerializedStepList[index]);

			if (stepItemData.IsUseDefaultCameraControlInfo() == false)
			{
				break;
			}
			stepItemData.DefaultCameraControlInfo = null;
			stepItemData.NotifyStepDataChanged();
		}

	}

	public void PropagateUpdateCameraControlInfoWithInSubModel(Ins_SerializedLDrawStep serializedStep)
	{
		int index = serializedStep.Index + 1;
		for (; index < SerializedStepList.Count; index++)
		{
			Ins_StepItemData stepItemData = GetStepItemData(SerializedStepList[index]);

			// Also stops at the first step whose access path does not start with the given step's
			// path, keeping the change inside that submodel.
			if(SerializedStepList[index].IsAccessPathContain(serializedStep) == false || stepItemData.IsUseDefaultCameraControlInfo() == false)
			{
				break;
			}
			stepItemData.DefaultCameraControlInfo = null;
			stepItemData.NotifyStepDataChanged();
		}
	}

	/// <summary>
	/// True when the path starts with any root's path; a null path matches only a root whose path
	/// is null.
	/// </summary>
	public bool IsStepInCallout(List<LDrawPart> accessPath)
	{
		foreach (var item in m_calloutRoots)
		{
			if (Ins_SerializedLDrawStep.IsAccessPathContain(accessPath, item.AccessPath) == true)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Find its parent callout that contains that callout
	/// </summary>
	public Ins_StepItemData GetCalloutParentStepItemData(Ins_StepItemData calloutStepData)
	{
		// Returns data for the first root whose path is a prefix of the callout step's path; set
		// enumeration order is not specified, so with several matching roots the one chosen is not
		// fixed.
		foreach (var item in m_calloutRoots)
		{
			if (calloutStepData.SerializedStep.IsAccessPathContain(item) == true)
			{
				return GetStepItemData(item);
			}
		}

		return null;
	}

	public void AddCalloutRoot(Ins_SerializedLDrawStep serializedStep)
	{
		if (serializedStep == null)
		{
			return;
		}

		m_calloutRoots.Add(serializedStep);
	}

	public void RemoveCalloutRoot(Ins_SerializedLDrawStep serializedStep)
	{
		m_calloutRoots.Remove(serializedStep);
	}

	#endregion
}
