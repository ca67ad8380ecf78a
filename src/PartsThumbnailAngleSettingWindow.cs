/*
 * A window for editing the rotation used to render part thumbnails. Instantiate loads the prefab
 * and sets the part list and model library, which Start needs. Start fills the dropdown and wires
 * the angle fields, flip buttons, tabs, and the save and cancel buttons. Edits are written
 * straight into the selected PartInfo's RenderAngleOffset and IsUsingCustomAngle, and
 * UpdateContents then refreshes the fields and re-renders the preview. Cancel, close and save each
 * just invoke their callback and destroy the window.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.DataModel.Camera;
using Studio.DataModel.Info;
using UnityEngine;

public class PartsThumbnailAngleSettingWindow : MonoBehaviour
{
	public VoidDelegate onClickCancel;

	public VoidDelegate onClickSave;

	private bool isStarted;

	[SerializeField]
	private SBButton ButtonClose;

	[SerializeField]
	private DropDownList DropDownList_Parts;

	[SerializeField]
	private SBPopupListRoot PopUpListRoot_Parts;

	[SerializeField]
	private SBButtonColor ButtonColor_DropDownList_Parts;

	[SerializeField]
	private UITexture Texture;

	[SerializeField]
	private UIInput InputTextX;

	[SerializeField]
	private UIInput InputTextY;

	[SerializeField]
	private UIInput InputTextZ;

	[SerializeField]
	private BoxCollider InputTextXCollider;

	[SerializeField]
	private BoxCollider InputTextYCollider;

	[SerializeField]
	private BoxCollider InputTextZCollider;

	[SerializeField]
	private SBButton FlipButtonX;

	[SerializeField]
	private SBButton FlipButtonY;

	[SerializeField]
	private SBButton FlipButtonZ;

	[SerializeField]
	private SBButton ButtonCancel;

	[SerializeField]
	private SBButton ButtonSave;

	[SerializeField]
	private SBTabControl TabControl;

	private List<PartInfo> _PartInfoList;

	private PartInfo _selectedPartInfo;

	private ModelLibrary _modelLibrary;

	private RenderTextureGenerator _renderTextureGenerator;

	/// <summary>
	/// Must be used to create the window: Start dereferences _PartInfoList, which only this method
	/// sets.
	/// </summary>
	public static PartsThumbnailAngleSettingWindow Instantiate(List<PartInfo> partInfoList, ModelLibrary modelLibrary)
	{
		PartsThumbnailAngleSettingWindow window = ((GameObject)Object.Instantiate(Resources.Load("SetPartPreviewAngleWindow"))).GetComponent<PartsThumbnailAngleSettingWindow>();
		window._PartInfoList = partInfoList;
		window._modelLibrary = modelLibrary;
		return window;
	}

	private void Start()
	{
		// The dropdown is clickable only when there is more than one part to choose from.
		if (_PartInfoList.Count > 1)
		{
			DropDownList_Parts.GetComponent<BoxCollider>().enabled = true;
			ButtonColor_DropDownList_Parts.SetState(SBButtonColor.State.Normal, false);
		}
		else
		{
			DropDownList_Parts.GetComponent<BoxCollider>().enabled = false;
			ButtonColor_DropDownList_Parts.SetState(SBButtonColor.State.Disabled, false);
		}
		// With no parts, placeholders are shown and nothing is selected, so later UpdateContents
		// calls return early.
		if (_PartInfoList.Count == 0)
		{
			DropDownList_Parts.SetText("--");
			DropDownList_Parts.enabled = false;
			InputTextX.Set("-");
			InputTextY.Set("-");
			InputTextZ.Set("-");
		}
		else
		{
			foreach (PartInfo partInfo in _PartInfoList)
			{
				PopUpListRoot_Parts.subItems.Add(GenerateStringForDropDownList(partInfo));
				PopUpListRoot_Parts.subDatas.Add(partInfo);
			}
			// The first part is preselected.
			_selectedPartInfo = _PartInfoList.First();
			UpdateContents();
		}
		PopUpListRoot_Parts.onSelectMenuItem += OnSelectMenuItem;
		EventDelegate.Add(InputTextX.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextX.onDeselected, OnInputFieldChanged);
		EventDelegate.Add(InputTextY.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextY.onDeselected, OnInputFieldChanged);
		EventDelegate.Add(InputTextZ.onSubmit, OnInputFieldChanged);
		EventDelegate.Add(InputTextZ.onDeselected, OnInputFieldChanged);
		EventDelegate.Add(FlipButtonX.onClick, delegate
		{
			OnClickFlipButton(0);
		});
		EventDelegate.Add(FlipButtonY.onClick, delegate
		{
			OnClickFlipButton(1);
		});
		EventDelegate.Add(FlipButtonZ.onClick, delegate
		{
			OnClickFlipButton(2);
		});
		EventDelegate.Add(ButtonCancel.onClick, delegate
		{
			if (onClickCancel != null)
			{
				onClickCancel();
			}
			Object.Destroy(base.gameObject);
		});
		EventDelegate.Add(ButtonClose.onClick, delegate
		{
			if (onClickCancel != null)
			{
				onClickCancel();
			}
			Object.Destroy(base.gameObject);
		});
		EventDelegate.Add(ButtonSave.onClick, delegate
		{
			if (onClickSave != null)
			{
				onClickSave();
			}
			Object.Destroy(base.gameObject);
		});
		TabControl.onActived += OnActiveTabChanged;
	}

	/// <summary>
	/// Adds 180 degrees on one axis (0 = X, 1 = Y, 2 = Z) and wraps the result modulo 360. Example:
	/// an X offset of 270 becomes 450 % 360 = 90. The C# remainder keeps the sign, so -270 becomes
	/// -90.
	/// </summary>
	private void OnClickFlipButton(int index)
	{
		float flipX = 0f;
		float flipY = 0f;
		float flipZ = 0f;
		switch (index)
		{
		case 0:
			flipX += 180f;
			break;
		case 1:
			flipY += 180f;
			break;
		case 2:
			flipZ += 180f;
			break;
		}
		_selectedPartInfo.RenderAngleOffset = new Vector3((_selectedPartInfo.RenderAngleOffset.x + flipX) % 360f, (_selectedPartInfo.RenderAngleOffset.y + flipY) % 360f, (_selectedPartInfo.RenderAngleOffset.z + flipZ) % 360f);
		UpdateContents();
	}

	/// <summary>
	/// Tab 0 means the default angle; any other tab means a custom angle.
	/// </summary>
	private void OnActiveTabChanged(int index)
	{
		if (_selectedPartInfo == null)
		{
			return;
		}
		if (index == 0)
		{
			_selectedPartInfo.IsUsingCustomAngle = false;
		}
		else
		{
			_selectedPartInfo.IsUsingCustomAngle = true;
		}
		UpdateContents();
	}

	/// <summary>
	/// Runs on submit and on deselect of each field. The fields show absolute angles, so the X base
	/// of 52.5 and the Y base of 37.5 are subtracted back out. Text that cannot be parsed counts as
	/// 0. Example: typing X = 52.5 gives an X offset of 0.
	/// </summary>
	private void OnInputFieldChanged()
	{
		float angleX = 0f;
		float angleY = 0f;
		float angleZ = 0f;
		if (!float.TryParse(InputTextX.value, out angleX))
		{
			angleX = 0f;
		}
		if (!float.TryParse(InputTextY.value, out angleY))
		{
			angleY = 0f;
		}
		if (!float.TryParse(InputTextZ.value, out angleZ))
		{
			angleZ = 0f;
		}
		if (_selectedPartInfo != null)
		{
			_selectedPartInfo.RenderAngleOffset = new Vector3(angleX - 52.5f, angleY - 37.5f, angleZ);
		}
		UpdateContents();
	}

	private void OnSelectMenuItem(SBMenuItem item)
	{
		if (!(item == null) && item.mData != null)
		{
			_selectedPartInfo = (PartInfo)item.mData;
			UpdateContents();
		}
	}

	/// <summary>
	/// Refreshes the label, tab, field states, values and preview from the selected part; it does
	/// nothing when no part is selected.
	/// </summary>
	private void UpdateContents()
	{
		if (_selectedPartInfo == null)
		{
			return;
		}
		DropDownList_Parts.SetText(GenerateStringForDropDownList(_selectedPartInfo));
		TabControl.SetActiveTab(_selectedPartInfo.IsUsingCustomAngle ? 1 : 0, false);
		// With a custom angle the fields and flip buttons are enabled and white. Otherwise their
		// colliders and buttons are disabled and the text is grey, so the values can be seen but
		// not edited.
		if (_selectedPartInfo.IsUsingCustomAngle)
		{
			InputTextX.defaultColor = (InputTextX.activeTextColor = Color.white);
			InputTextY.defaultColor = (InputTextY.activeTextColor = Color.white);
			InputTextZ.defaultColor = (InputTextZ.activeTextColor = Color.white);
			InputTextXCollider.enabled = true;
			InputTextYCollider.enabled = true;
			InputTextZCollider.enabled = true;
			FlipButtonX.enabled = true;
			FlipButtonY.enabled = true;
			FlipButtonZ.enabled = true;
			FlipButtonX.SetState(SBButtonColor.State.Normal, false);
			FlipButtonY.SetState(SBButtonColor.State.Normal, false);
			FlipButtonZ.SetState(SBButtonColor.State.Normal, false);
		}
		else
		{
			InputTextXCollider.enabled = false;
			InputTextYCollider.enabled = false;
			InputTextZCollider.enabled = false;
			FlipButtonX.enabled = false;
			FlipButtonY.enabled = false;
			FlipButtonZ.enabled = false;
			FlipButtonX.SetState(SBButtonColor.State.Disabled, false);
			FlipButtonY.SetState(SBButtonColor.State.Disabled, false);
			FlipButtonZ.SetState(SBButtonColor.State.Disabled, false);
			InputTextX.defaultColor = (InputTextX.activeTextColor = Color.gray);
			InputTextY.defaultColor = (InputTextY.activeTextColor = Color.gray);
			InputTextZ.defaultColor = (InputTextZ.activeTextColor = Color.gray);
		}
		// Shows base plus offset modulo 360 with up to two decimals. Example: an X offset of 330
		// displays (52.5 + 330) % 360 = 22.5.
		InputTextX.Set($"{(52.5 + _selectedPartInfo.RenderAngleOffset.x) % 360.0:0.##}");
		InputTextY.Set($"{(37.5 + _selectedPartInfo.RenderAngleOffset.y) % 360.0:0.##}");
		InputTextZ.Set($"{_selectedPartInfo.RenderAngleOffset.z % 360f:0.##}");
		CameraControlInfo cameraControlInfo = new CameraControlInfo();
		// The camera expects radians, so each degree offset is multiplied by π/180.
		cameraControlInfo.RotationForModelX = _selectedPartInfo.RenderAngleOffset.x * ((float)System.Math.PI / 180f);
		cameraControlInfo.RotationForModelY = _selectedPartInfo.RenderAngleOffset.y * ((float)System.Math.PI / 180f);
		cameraControlInfo.RotationForModelZ = _selectedPartInfo.RenderAngleOffset.z * ((float)System.Math.PI / 180f);
		// Renders the part's model with a fixed colour code at the preview texture's size.
		Texture2D texture = RenderTextureGenerator.makeTexture(new LDrawPart
		{
			ColorCode = 19,
			Model = _modelLibrary.GetModelForFileName(_selectedPartInfo.LDrawItemNo)
		}, Texture.width, Texture.height, false, false, 1.5f, cameraControlInfo) as Texture2D;
		Texture.mainTexture = texture;
	}

	private string GenerateStringForDropDownList(PartInfo partInfo)
	{
		// The label is the BL item number, or the LDraw number when there is none, then four
		// spaces and the description.
		return ((partInfo.BLItemNo == null) ? partInfo.LDrawItemNo : partInfo.BLItemNo) + "    " + partInfo.Description;
	}
}
