/*
 * Shows one part of a step as a row with a rendered thumbnail, a name, a tooltip and a selection
 * highlight, and turns presses, hovers and menu picks on that row into selection and submodel
 * actions. Setting PartItemMeta, IsSelected or IsNeedUpdate only raises dirty flags. Update reads
 * those flags on a later frame and runs either a full UpdateAll or just UpdateSelectionState.
 * UpdateAll does nothing until Start has looked up the child widgets. The event handlers all read
 * PartItemMeta.Part, so a meta must be assigned before the row is used.
 */
using System.Collections.Generic;
using Modules.UI;
using Script;
using Script.Services;
using Script.Supports;
using Studio.DataModel.Camera;
using Studio.DataModel.Info;
using UnityEngine;


/// <summary>
/// This class is not only for UI display, but also care about the data model.
/// </summary>
public class Ins_StepEditor_PartItem : MonoBehaviour, Ins_IStepEditor_PartItem
{

	private SBButton m_background;
	/// <summary>
	/// Raised when a non-null meta is assigned or a thumbnail angle is saved. Update clears it
	/// together with the selection flag, because UpdateAll redraws the selection as well.
	/// </summary>
	private bool m_isNeedUpdate = false;
	private bool m_isNeedUpdateSelectionState = false;
	private bool m_isSelected;
	/// <summary>
	/// Guards UpdateAll, because the widget fields stay null until Start runs getComponents.
	/// </summary>
	private bool m_isStarted = false;

	private UILabel m_name;
	private Ins_StepEditor_PartItemMeta m_partItemMeta;

	[SerializeField] private SBPopupListRoot PopUpListRoot;
	private SBButton m_release;

	private UITexture m_texture;

	[SerializeField] private ToolTipText _tooltipText;
	private SBButton m_viewSteps;


	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			// Assigning the value the item already has schedules no redraw.
			if (m_isSelected == value)
				return;
			m_isSelected = value;
			m_isNeedUpdateSelectionState = true;
		}
	}


	public Transform Transform
	{
		get { return transform; }
	}

	public Ins_StepEditor_PartItemMeta PartItemMeta
	{
		get { return m_partItemMeta; }
		set
		{
			if (m_partItemMeta == value)
				return;
			m_partItemMeta = value;
			// Assigning null keeps whatever is currently drawn and schedules no refresh.
			if (m_partItemMeta != null)
			{
				m_isNeedUpdate = true;
			}
		}
	}

	public Ins_StepEditor_StepCardItem ParentStepItem { get; set; }

	public bool IsNeedUpdate
	{
		set { m_isNeedUpdate = value; }
	}

	/// <summary>
	/// Returns false before Start, so the caller keeps its own dirty flag and can retry later.
	/// </summary>
	public bool UpdateAll()
	{
		if (!m_isStarted)
			return false;
		UpdateTexture();
		UpdateName();
		UpdateTooltipText();
		UpdateSelectionState();
		return true;
	}


	/// <summary>
	/// For a selected part, hovering only sets the pointing brick and leaves the background to the
	/// selection state. On exit, the pointing info is reset only if it still names this part, so a
	/// row the pointer has already moved onto keeps its hover.
	/// </summary>
	private void OnHover(bool isOver)
	{
		if (PartItemMeta.Part.IsSelected)
		{
			if (isOver)
			{
				SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(PartItemMeta.Part);
			}
		}
		else if (isOver)
		{
			SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(PartItemMeta.Part);
			if (!PartItemMeta.Part.IsSelected)
			{
				m_background.SetState(SBButtonColor.State.Hover, false);
			}
		}
		else
		{
			if (SelectionManager.Instance.PointingBrickInfo.PointingBrick == PartItemMeta.Part)
			{
				SelectionManager.Instance.PointingBrickInfo = default(PointingBrickInfo);
				if (!PartItemMeta.Part.IsSelected)
				{
					m_background.SetState(SBButtonColor.State.Normal, false);
				}
			}
		}
	}


	public void Start()
	{
		getComponents();
		initEventHandler();
		m_isStarted = true;
	}
	
	private void getComponents()
	{
		m_texture = transform.Find("Texture").GetComponent<UITexture>();
		m_name = transform.Find("Name").GetComponent<UILabel>();
		m_background = transform.Find("Background").GetComponent<SBButton>();
		m_viewSteps = transform.Find("ViewSteps").GetComponent<SBButton>();
		m_release = transform.Find("Release").GetComponent<SBButton>();
	}

	private void initEventHandler()
	{
		var eventListener = GetComponent<UIEventListener>();
		// A press on an unselected row replaces the selection unless Command or Ctrl is held, in
		// which case the part is added to it. Pressing an already selected row, or releasing,
		// changes nothing.
		eventListener.onPress = delegate(GameObject obj, bool state)
		{
			if (state)
			{
				if (IsSelected)
					return;
				if (!Ins_KeyboardShortCutManager.IsCommand && !Ins_KeyboardShortCutManager.IsCtrl)
				{
					SelectionManager.Instance.clearSelection();
				}

				SelectionManager.Instance.addToSelection(PartItemMeta.Part, false);
			}
		};

		EventDelegate.Add(m_viewSteps.onClick, () =>
		{
			if (InstructionModeUIManager.Current != null)
			{
				Ins_StepEditor.Current.ActiveModel = PartItemMeta.Part.Model;
			}
		});

		// Points the loaded file's active model at the editor's model before moving the part out
		// of its submodel, with Shift passed through. It then clears the selection and reports the
		// step as modified.
		EventDelegate.Add(m_release.onClick, () =>
		{
			LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
			BelleMexWrapper.Instance.partsOutSubmodel(PartItemMeta.Part, false, Ins_KeyboardShortCutManager.IsShift,true);
			SelectionManager.Instance.clearSelection();
			Ins_StepEditor.Current.NotifyCurrentStepModified();
		});

		if (PopUpListRoot != null)
		{
			PopUpListRoot.onSelectMenuItem += OnSelectMenuItem;
		}
	}

	/// <summary>
	/// Acts only on the "Thumbnail angle" item. When the model has no PartInfo, a record is fetched
	/// by part name and given the model's description. Saving stores the angle, schedules a refresh
	/// and clears the cached render, so the new angle is drawn instead of the old image being
	/// reused.
	/// </summary>
	private void OnSelectMenuItem(SBMenuItem item)
	{
		if (item.OriginalText == "Thumbnail angle")
		{
			var list = new List<PartInfo>();

			var partInfo = m_partItemMeta.Part.Model.PartInfo;
			if (partInfo == null)
			{
				partInfo = PartInfoService.Instance.GetCustomPreviewAngleFromLDrawItemNo(m_partItemMeta.Part.PartName);
				partInfo.Description = m_partItemMeta.Part.Model.Description;
			}

			list.Add(partInfo);

			var partsThumbnailAngleSettingWindow =
				PartsThumbnailAngleSettingWindow.Instantiate(list, ModelLibrary.Instance);
			partsThumbnailAngleSettingWindow.onClickSave += () =>
			{
				PartInfoService.Instance.SetCustomPreviewAngle(list);
				m_isNeedUpdate = true;
				RenderTextureGenerator.ClearTextureCache(m_partItemMeta.Part);
			};
		}
	}

	private void UpdateSelectionState()
	{
		m_background.SetState(IsSelected ? SBButtonColor.State.Pressed : SBButtonColor.State.Normal, false);
		// View-steps and release appear only when the row is selected and its model is a
		// user-level submodel.
		var isViewStepButtonEnable = IsSelected && PartItemMeta.Part.Model.IsUserLevelSubModel;

		m_viewSteps.gameObject.SetActive(isViewStepButtonEnable);
		m_release.gameObject.SetActive(isViewStepButtonEnable);
	}

	private void UpdateTexture()
	{
		if (PartItemMeta != null)
		{
			// Renders the part at the texture widget's own width and height.
			Texture texture = RenderTextureGenerator.makeTexture(PartItemMeta.Part, m_texture.width, m_texture.height,
				true,
				false, 1.5f, null, false);

			m_texture.mainTexture = texture;
		}

		if (!m_texture.gameObject.activeSelf)
		{
			m_texture.gameObject.SetActive(true);
		}
	}

	private void UpdateTooltipText()
	{
		if (PartItemMeta == null)
			return;

		// Submodels show their model name, or an empty string if it is null. Other parts show
		// "item: description, colour", falling back to the model's filename and description when
		// PartInfo is null.
		if (PartItemMeta.Part.Model.IsUserLevelSubModel)
		{
			_tooltipText.Message = PartItemMeta.Part.Model.ModelName ?? "";
		}
		else
		{
			var partInfo = PartItemMeta.Part.Model.PartInfo;
			var blItemNo = partInfo?.BLItemNo ?? PartItemMeta.Part.Model.OriginalFilenameIfExist;
			var desc = partInfo?.Description ?? PartItemMeta.Part.Model.Description;
			var colorName = PartItemMeta.Part.LDrawColor.ColorName;
			_tooltipText.Message = blItemNo + ": " + desc + ", " + colorName;
		}
	}

	private void UpdateName()
	{
		if (PartItemMeta == null)
			return;
		var model = PartItemMeta.Part.Model;
		// Only submodels get a visible name label; for other parts it is emptied and hidden.
		if (model.IsUserLevelSubModel)
		{
			m_name.text = model.ModelName;
			m_name.gameObject.SetActive(true);
			return;
		}

		m_name.text = "";
		m_name.gameObject.SetActive(false);
	}


	/// <summary>
	/// When both flags are set in the same frame, only the full refresh runs, because it also
	/// covers the selection.
	/// </summary>
	private void Update()
	{
		if (m_isNeedUpdate)
		{
			m_isNeedUpdate = false;
			m_isNeedUpdateSelectionState = false;
			UpdateAll();
		}

		if (m_isNeedUpdateSelectionState)
		{
			m_isNeedUpdateSelectionState = false;
			UpdateSelectionState();
		}
	}
}
