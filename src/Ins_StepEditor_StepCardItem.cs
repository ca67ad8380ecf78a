/*
 * Draws one card in the step list: a preview of the model built up to this step, the 1-based step
 * number, the description, and buttons to delete, reorder, insert or generate steps. Events from
 * StepItemMeta and the editor's current-step change only set flags, and Update acts on them once
 * Start has run and a meta is set. Delete and move act on the list's sorted selection of steps,
 * not just this card. Editing handlers point the loaded file's active model at the editor's model,
 * call BelleMexWrapper, and then notify the editor. Preview textures are cached on the meta
 * together with the parts they show.
 */
using System;
using System.Collections.Generic;
using Modules.UI;
using UnityEngine;
using Script;
using Script.Services;
using Script.Supports;
using System.Linq;
using Studio.DataModel.Camera;
using Studio.DataModel.Info;


public class Ins_StepEditor_StepCardItem : MonoBehaviour
{

	[SerializeField] private SBButton m_AddStepToNext;
	[SerializeField] private SBButton m_AddStepToBefore;
	[SerializeField] private UILabel m_EmptyStepLabel;
	[SerializeField] private GameObject m_SelectionIndicator;
	[SerializeField] private SBButton m_Delete;
	[SerializeField] private SBButton m_MovePrev;
	[SerializeField] private SBButton m_MoveNext;
	[SerializeField] private SBButton m_MoveTop;
	[SerializeField] private SBButton m_MoveBottom;
	[SerializeField] private SBButton _generateStepsButton;
	[SerializeField] private UIInput m_InputField_Index;
	[SerializeField] private UILabel m_Desc;
	[SerializeField] private UISprite m_DescBG;

	private bool m_isStarted = false;
	private bool m_isNeedUpdateAll = false;
	private bool m_isNeedUpdatePreview = false;
	private bool m_isNeedUpdateSelectionState = false;
	private bool m_isNeedUpdateStepDesc = false;
	public GameObject m_GameObject_PageNumberHighlight;
	private UITexture m_texture;

	public bool IsNeedUpdateAll
	{
		get { return m_isNeedUpdateAll; }
		set { m_isNeedUpdateAll = value; }
	}

	private Ins_StepEditor_StepItemMeta m_stepItemMeta;
	/// <summary>
	/// Moves the three subscriptions from the old meta to the new one, so a reused card stops
	/// reacting to its previous step. OnDestroy assigns null to drop them.
	/// </summary>
	public Ins_StepEditor_StepItemMeta StepItemMeta
	{
		get { return m_stepItemMeta; }
		set
		{
			if (m_stepItemMeta == value)
				return;
			if (m_stepItemMeta != null)
			{
				m_stepItemMeta.onNeedUpdateState -= HandleUpdateSelectionState;
				m_stepItemMeta.onStepContentsChanged -= HandleUpdateTexture;
				m_stepItemMeta.onStepDescChanged -= HandleUpdateDesc;
			}
			m_stepItemMeta = value;
			if (m_stepItemMeta != null)
			{
				m_stepItemMeta.onNeedUpdateState += HandleUpdateSelectionState;
				m_stepItemMeta.onStepContentsChanged += HandleUpdateTexture;
				m_stepItemMeta.onStepDescChanged += HandleUpdateDesc;
				IsNeedUpdateAll = true;
			}
		}
	}

	public delegate void StepCardItemDelegate(Ins_StepEditor_StepCardItem obj);

	public StepCardItemDelegate onClick = null;

	public Action onClickGenerateSteps = null;


	void Start()
	{
		getComponents();
		initEventHandler();
		m_isStarted = true;
	}
	
	/// <summary>
	/// UpdateTexture, UpdateSelectionState and UpdateDescription each clear their own flag.
	/// UpdateTexture leaves its flag set while the step has no parent model, so it retries on every
	/// frame.
	/// </summary>
	void Update()
	{
		if (!m_isStarted)
			return;
		if (StepItemMeta == null)
			return;
		if (IsNeedUpdateAll)
		{
			IsNeedUpdateAll = false;
			UpdateAll();
		}

		if (m_isNeedUpdatePreview)
		{
			UpdateTexture();
		}

		if (m_isNeedUpdateSelectionState)
		{
			UpdateSelectionState();
		}

		if (m_isNeedUpdateStepDesc)
		{
			UpdateDescription();
		}
	}

	private void getComponents()
	{
		m_texture = transform.Find("Texture").GetComponent<UITexture>();
	}

	/// <summary>
	/// Records the first selected step's index, deletes every selected step, then makes the step
	/// before it current. For example, deleting steps 3 and 4 makes step 2 current, and deleting
	/// from step 0 makes the new step 0 current.
	/// </summary>
	private void HandleDeleteStep()
	{
		if (Ins_StepEditor_StepCardList.Current.SortedSelectingSteps.Count == 0)
		{
			return;
		}
		var index = Ins_StepEditor_StepCardList.Current.SortedSelectingSteps[0].Index;
		BelleMexWrapper.Instance.removeSteps(new HashSet<LDrawStep>(Ins_StepEditor_StepCardList.Current.SortedSelectingSteps));
		Ins_StepEditor_StepCardList.Current.ClearSelectingStepCardItems();
		index--;
		if (index < 0)
		{
			index = 0;
		}
		Ins_StepEditor.Current.CurrentStep = LoadedFileService.Instance.LoadedFile.ActiveModel.Steps[index];
	}

	private void HandleMoveStepToPrev()
	{
		// Targets one before the first selected step. A result of -1 is clamped to 0 by the
		// callee.
		HandleMoveSelectingStepsAfter(Ins_StepEditor_StepCardList.Current.SortedSelectingSteps.First().Index - 1);
	}

	private void HandleMoveSelectingStepsAfter(int toIndex)
	{
		// Only the lower bound is clamped here; changeStepsIndex receives any larger value as
		// given.
		if (toIndex <= 0)
		{
			toIndex = 0;
		}
		LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		var list = Ins_StepEditor_StepCardList.Current.SortedSelectingSteps;
		BelleMexWrapper.Instance.changeStepsIndex(list, toIndex);
		Ins_StepEditor.Current.NotifyCurrentStepModified();
	}

	/// <summary>
	/// Clamps into 0..Count-1. For example, index 10 with 5 steps becomes 4, and -2 becomes 0.
	/// </summary>
	public static void HandleMoveStepTo(LDrawStep step, int index)
	{
		if (index < 0)
		{
			index = 0;
		}
		if (index >= step.ParentModel.Steps.Count)
		{
			index = step.ParentModel.Steps.Count - 1;
		}
		LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
		BelleMexWrapper.Instance.changeStepIndex(step, index);
		Ins_StepEditor.Current.NotifyCurrentStepModified();
	}

	/// <summary>
	/// Refreshes step indices, then walks the contiguous run that starts at the first selected
	/// step. For selected 2,3,4, toIndex ends at 4 and the target is 5. For 2,3,7, the mismatch at
	/// i=2 leaves toIndex 4 and the target is 5. A single selected step 2 gives target 3.
	/// </summary>
	private void HandleMoveStepToNext()
	{
		int toIndex = 0;
		var sortedList = Ins_StepEditor_StepCardList.Current.SortedSelectingSteps;
        m_stepItemMeta.Step.ParentModel.UpdateStepIndex();
		int startIndex = sortedList[0].Index;
		toIndex = startIndex;
		for (int i = 1; i < sortedList.Count; i++)
		{
			toIndex = startIndex + i;
			if (sortedList[i].Index != startIndex + i)
				break;
		}
		HandleMoveSelectingStepsAfter(toIndex + 1);
	}

	private void HandleMoveStepToTop()
	{
		HandleMoveSelectingStepsAfter(0);
	}

	private void HandleMoveStepToBottom()
	{
		// Passes Count, one past the last index.
		HandleMoveSelectingStepsAfter(StepItemMeta.Step.ParentModel.Steps.Count);
	}
	
	/// <summary>
	/// The field holds a 1-based number, so typing "3" moves the selection to index 2. Text that
	/// does not parse falls back to this card's own number, which moves the selection to this
	/// card's position.
	/// </summary>
	private void HandleChangeStepIndex()
	{
		var value = -1;
		try
		{
			value = int.Parse(m_InputField_Index.value);
		}
		catch
		{
			value = StepItemMeta.Index + 1;
		}
		HandleMoveSelectingStepsAfter(value - 1);
	}
	
	private void initEventHandler()
	{
		EventDelegate.Add(m_Delete.onClick, HandleDeleteStep);
		EventDelegate.Add(m_MovePrev.onClick, HandleMoveStepToPrev);
		EventDelegate.Add(m_MoveNext.onClick, HandleMoveStepToNext);
		EventDelegate.Add(m_MoveTop.onClick, HandleMoveStepToTop);
		EventDelegate.Add(m_MoveBottom.onClick, HandleMoveStepToBottom);
		EventDelegate.Add(m_InputField_Index.onDeselected, HandleChangeStepIndex);
		// Submit only drops focus; the move itself is bound to onDeselected.
		EventDelegate.Add(m_InputField_Index.onSubmit, () => m_InputField_Index.RemoveFocus());
		// A static event, so it is removed again in OnDestroy.
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleUpdateSelectionState);
		EventDelegate.Add(m_AddStepToNext.onClick, () =>
		{
			LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
			// Inserts an empty step after this card; the next handler inserts one at this card's
			// index, before it.
			BelleMexWrapper.Instance.insertStep(StepItemMeta.Index + 1, new LDrawStep(), true, true);
		});
		EventDelegate.Add(m_AddStepToBefore.onClick, () =>
		{
			LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
			BelleMexWrapper.Instance.insertStep(StepItemMeta.Index, new LDrawStep(), true, true);
		});

		EventDelegate.Add(_generateStepsButton.onClick, () => { onClickGenerateSteps?.Invoke(); });
	}

	private void HandleUpdateTexture()
	{
		m_isNeedUpdatePreview = true;
	}

	private void UpdateControlButtons()
	{
		// A model with a single step hides delete and move and offers step generation instead.
		// Otherwise delete and move show only on the current step's card.
		if (StepItemMeta.Step.ParentModel.Steps.Count == 1)
		{
			m_Delete.gameObject.SetActive(false);
			m_MovePrev.gameObject.SetActive(false);
			m_MoveNext.gameObject.SetActive(false);
			m_MoveTop.gameObject.SetActive(false);
			m_MoveBottom.gameObject.SetActive(false);

			_generateStepsButton.gameObject.SetActive(true);
		}
		else
		{
			if (StepItemMeta.Step == Ins_StepEditor.Current.CurrentStep)
			{
				m_Delete.gameObject.SetActive(true);
				m_MovePrev.gameObject.SetActive(true);
				m_MoveNext.gameObject.SetActive(true);
				m_MoveTop.gameObject.SetActive(true);
				m_MoveBottom.gameObject.SetActive(true);
			}
			else
			{
				m_Delete.gameObject.SetActive(false);
				m_MovePrev.gameObject.SetActive(false);
				m_MoveNext.gameObject.SetActive(false);
				m_MoveTop.gameObject.SetActive(false);
				m_MoveBottom.gameObject.SetActive(false);
			}

			_generateStepsButton.gameObject.SetActive(false);
		}
	}

	private void UpdateSelectionState()
	{
		if (!m_isStarted)
			return;
		m_isNeedUpdateSelectionState = false;
		// Passes false so that setting the number does not fire the field's own change events.
		m_InputField_Index.Set((StepItemMeta.Index + 1).ToString(), false);
		if (StepItemMeta != null)
		{
			m_EmptyStepLabel.gameObject.SetActive(StepItemMeta.Step.SubPrimitives.Count == 0);
		}
		UpdateControlButtons();
		m_GameObject_PageNumberHighlight.SetActive(Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step);
		
		if (Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step)
			m_DescBG.color = new Color(0.2f, 0.21f, 0.258f);
		else
			m_DescBG.color = new Color(0.07f, 0.07f, 0.07f);

		// The indicator is lit for the current step and for any step in the list's selection set.
		m_SelectionIndicator.gameObject.SetActive(Ins_StepEditor.Current.CurrentStep == StepItemMeta.Step
		                                          || Ins_StepEditor_StepCardList.Current.SelectingStepMetaSet
			                                          .Contains(StepItemMeta));
	}

	/// <summary>
	/// Starts the left anchor at -20 and widens the label leftward by six times NGUI's fit offset
	/// on each pass. It stops once the text fits, the offset is 0, the anchor reaches -266, or 100
	/// passes have run. It then adds 10 more, but never goes past -276. For example, an end of -100
	/// gives -110, and an end of -270 gives -276.
	/// </summary>
	private void UpdateDescription()
	{
		m_isNeedUpdateStepDesc = false;
		var desc = StepItemMeta.Step.Desc;
		if (string.IsNullOrEmpty(desc))
		{
			m_Desc.gameObject.SetActive(false);
			return;
		}

		m_Desc.leftAnchor.absolute = -20;
		m_Desc.gameObject.SetActive(true);
		m_Desc.text = StepItemMeta.Step.Desc;
		m_Desc.UpdateNGUIText();
		var offset = NGUIText.CalculateOffsetToFit(StepItemMeta.Step.Desc) * 6;
		for (int i = 0; i < 100; i++)
		{
			m_Desc.leftAnchor.absolute -= offset;
			if (m_Desc.leftAnchor.absolute <= -266)
				break;
			m_Desc.UpdateAnchors();
			m_Desc.UpdateNGUIText();
			offset = NGUIText.CalculateOffsetToFit(StepItemMeta.Step.Desc) * 6;
			if (offset == 0)
				break;
		}

		m_Desc.leftAnchor.absolute = Mathf.Max(-266 - 10, m_Desc.leftAnchor.absolute - 10);
	}

	/// <summary>
	/// Returns false before Start, when the widgets are not yet found.
	/// </summary>
	public bool UpdateAll()
	{
		if (!m_isStarted)
			return false;
		UpdateTexture();
		UpdateControlButtons();
		UpdateSelectionState();
		UpdateDescription();
		return true;
	}

	private void UpdateTexture()
	{
		if (StepItemMeta.Step.ParentModel == null)
			return;
		m_isNeedUpdatePreview = false;

		List<LDrawPart> partList = new List<LDrawPart>();
		// Collects the parts of every step in the loaded file's active model up to and including
		// this card's step, so the preview shows the build so far.
		foreach (var step in LoadedFileService.Instance.LoadedFile.ActiveModel.Steps)
		{
			foreach (var primitive in step.SubPrimitives)
			{
				partList.Add(primitive as LDrawPart);
			}

			if (step == StepItemMeta.Step)
			{
				break;
			}
		}

		// The cache counts as a hit when the counts match and every cached part is still in the
		// new list. It then reuses the cached texture and skips rendering.
		if (StepItemMeta.CachedPartListToShow != null)
		{
			var isChange = false;
			if (StepItemMeta.CachedPartListToShow.Count != partList.Count)
			{
				isChange = true;
			}

			foreach (var part in StepItemMeta.CachedPartListToShow)
			{
				if (!partList.Contains(part))
				{
					isChange = true;
					break;
				}
			}

			// if not changed, don't make preview
			if (!isChange)
			{
				m_texture.mainTexture = StepItemMeta.CachedTexture;
				return;
			}
		}

		// Only the collected bricks are made visible before rendering.
		BelleMexWrapper.Instance.showOnlySelectedBricks(partList,false);
		var cameraControlInfo =
			Ins_RenderTextureWorldExtension.GenerateCameraControlInfoForStep(StepItemMeta.Step, null, false);
		var modelSize = Ins_StepEditor.Current.ActiveModel.Bounds.size;
		// Scales the orthographic view to the model's largest dimension; for example, a largest
		// side of 34 gives a scale of 20.
		cameraControlInfo.OrthographicScale =
			Mathf.Max(modelSize.x, modelSize.y,
				modelSize.z) / 1.7f;
		CameraControlInfo usedCameraControlInfo;
		Texture texture = RenderTextureGenerator.makeTexture(StepItemMeta.Step, 400, 200, cameraControlInfo, out usedCameraControlInfo,
			false, false, false, 1, false, true);

		m_texture.mainTexture = texture;

		if (!m_texture.gameObject.activeSelf)
		{
			m_texture.gameObject.SetActive(true);
		}

		// An empty step shows its label and dims the preview to 0.7 alpha.
		if (StepItemMeta != null && StepItemMeta.Step.SubPrimitives.Count == 0)
		{
			if (!m_EmptyStepLabel.gameObject.activeSelf)
			{
				m_EmptyStepLabel.gameObject.SetActive(true);
			}

			m_texture.alpha = 0.7f;
		}
		else
		{
			if (m_EmptyStepLabel.gameObject.activeSelf)
			{
				m_EmptyStepLabel.gameObject.SetActive(false);
			}

			m_texture.alpha = 1;
		}

		// Stored so the next call can compare part lists and skip rendering.
		StepItemMeta.CachedTexture = texture;
		StepItemMeta.CachedPartListToShow = partList;
	}

	/// <summary>
	/// Clears the part selection before forwarding the card to the onClick listener.
	/// </summary>
	private void OnClick()
	{
		SelectionManager.Instance.clearSelection();
		if (onClick != null)
		{
			onClick(this);
		}
	}

	/// <summary>
	/// Requests a redraw; if the part list has not changed, the cached texture is applied again.
	/// </summary>
	private void OnDoubleClick()
	{
		m_isNeedUpdatePreview = true;
	}

	void OnDestroy()
	{
		StepItemMeta = null;
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleUpdateSelectionState);
	}

	private void HandleUpdateSelectionState()
	{
		m_isNeedUpdateSelectionState = true;
	}

	private void HandleUpdateDesc()
	{
		m_isNeedUpdateStepDesc = true;
	}
}
