/*
 * Shows a popup for choosing a page layout template, either one of nine fixed grids or a custom
 * layout stored in preferences, and reports the choice through onSubmit. Instantiate normalizes
 * the custom layout id and stores the starting template. Start then runs initLayoutList, which
 * maps the fixed templates to their grid widgets and calls RebuildCustomLayoutList to add custom
 * previews, attach click handlers and highlight the start template. Template keys pair the
 * template type with a layout id that is null for fixed grids, so custom layouts are told apart by
 * id. Clicking an option records it; Apply, Apply to followings and Cancel report it and destroy
 * the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_PageLayoutDialog : MonoBehaviour
{
	/// <summary>
	/// Ties a split button to the index of the rect it splits and its direction; entries are kept
	/// in m_rectSplitButtonInfos and cleared on reset.
	/// </summary>
	private class RectSplitButtonInfo
	{
		public int rectIndex;

		public bool isVertical;

		public RectSplitButtonInfo(int rectIndex, bool isVertical)
		{
			this.rectIndex = rectIndex;
			this.isVertical = isVertical;
		}
	}

	public enum Ins_CustomLayout_Rect_EgdeT
	{
		Left,
		Right,
		Bottom,
		Top
	}

	/// <summary>
	/// ret is false on cancel, in which case the pair is a OneByOne placeholder and
	/// applyToFollowings is false.
	/// </summary>
	public delegate void OnSubmitDelegate(bool ret, KeyValuePair<Ins_PageDesign_TemplateT, string> pair, bool applyToFollowings);

	public OnSubmitDelegate onSubmit;

	public GameObject LayoutPreview;

	public GameObject CustomLayoutResizeBar;

	public GameObject CustomLayoutSlot;

	private UIGrid m_grid;

	private UIScrollView m_scrollView;

	private UIGrid m_gridCustom;

	private UIWidget m_customLayoutResizeBarsWidget;

	private UIWidget m_customLayoutSplitVerticalsWidget;

	private UIWidget m_customLayoutNumberingWidget;

	private UIWidget m_customLayoutSplitHorizontalsWidget;

	private SBButton m_split_h0;

	private SBButton m_split_v0;

	private SBButton m_Check_highlight;

	/// <summary>
	/// Key-to-widget map for the selectable options. Fixed entries use a null id; Custom entries
	/// are removed and re-added on every rebuild.
	/// </summary>
	private Dictionary<KeyValuePair<Ins_PageDesign_TemplateT, string>, UIWidget> m_templateOptionMap = new Dictionary<KeyValuePair<Ins_PageDesign_TemplateT, string>, UIWidget>();

	/// <summary>
	/// Custom layout rects; reset seeds it with a single (-1, -1, -1, -1) entry, which is also
	/// GetRectRef's out-of-range value.
	/// </summary>
	private List<Vector4> m_customLayoutRectsList = new List<Vector4>();

	/// <summary>
	/// The highlighted choice reported by Apply and Apply to followings.
	/// </summary>
	private KeyValuePair<Ins_PageDesign_TemplateT, string> m_newTemplalte;

	/// <summary>
	/// The template passed to Instantiate; it is highlighted when the list is first built.
	/// </summary>
	private KeyValuePair<Ins_PageDesign_TemplateT, string> m_currTemplalte;

	private Dictionary<SBButton, RectSplitButtonInfo> m_rectSplitButtonInfos = new Dictionary<SBButton, RectSplitButtonInfo>();

	public static Ins_PageDesign_PageLayoutDialog Instantiate(Ins_PageDesign_TemplateT currTemplate, string customLayoutId)
	{
		GameObject dialogObject = UnityEngine.Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_PageLayoutDialog")) as GameObject;
		Ins_PageDesign_PageLayoutDialog dialog = dialogObject.GetComponent<Ins_PageDesign_PageLayoutDialog>();
		GameObject overlayPanel = GameObject.Find("PanelForOverlay");
		if (overlayPanel != null)
		{
			dialogObject.transform.SetParent(overlayPanel.transform);
		}
		dialogObject.transform.localScale = Vector3.one;
		dialogObject.transform.localPosition = Vector3.zero;
		UIDragObject dragObject = dialogObject.GetComponent<UIDragObject>();
		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = dialogObject.GetComponent<UIWidget>();
		dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		// Empty or whitespace-only ids become null so they match the fixed-template keys, for
		// example "  " trims to "" and then becomes null.
		if (!string.IsNullOrEmpty(customLayoutId))
		{
			customLayoutId = customLayoutId.Trim();
		}
		if (string.IsNullOrEmpty(customLayoutId))
		{
			customLayoutId = null;
		}
		dialog.m_currTemplalte = GetKeyValue(currTemplate, customLayoutId);
		return dialog;
	}

	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
		PanelForOverlay.HideShadow();
	}

	private void Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		// The title bar close button follows the same cancel path as the Cancel button.
		EventDelegate.Add(base.transform.Find("Title").Find("Close").GetComponent<SBButton>().onClick, OnClickCancel);
		initLayoutList();
		PanelForOverlay.ShowShadow();
	}

	/// <summary>
	/// KeyValuePair compares both fields by value, so two keys with the same type and an equal id
	/// string find the same map entry.
	/// </summary>
	public static KeyValuePair<Ins_PageDesign_TemplateT, string> GetKeyValue(Ins_PageDesign_TemplateT type, string layoutId = null)
	{
		return new KeyValuePair<Ins_PageDesign_TemplateT, string>(type, layoutId);
	}

	private void initLayoutList()
	{
		Transform contents = base.transform.Find("Container").Find("Contents_Default");
		SBButton applyButton = contents.Find("Apply").GetComponent<SBButton>();
		SBButton applyToFollowingsButton = contents.Find("ApplyToFollowings").GetComponent<SBButton>();
		SBButton cancelButton = contents.Find("Cancel").GetComponent<SBButton>();
		EventDelegate.Add(applyButton.onClick, OnClickApply);
		EventDelegate.Add(applyToFollowingsButton.onClick, OnClickApplyToFollowings);
		EventDelegate.Add(cancelButton.onClick, OnClickCancel);
		SBButton keepEmptyCheckBox = contents.Find("CheckBox").GetComponent<SBButton>();
		// The checkbox shows the inverse of IsAutoFillOnTemplateChange, so checked means auto-fill
		// is off. A click flips the preference and then re-syncs the box from it.
		keepEmptyCheckBox.IsChecked = !Preferences.Instance.InstructionMakerPref.IsAutoFillOnTemplateChange;
		EventDelegate.Add(keepEmptyCheckBox.onClick, delegate
		{
			Preferences.Instance.InstructionMakerPref.IsAutoFillOnTemplateChange = !Preferences.Instance.InstructionMakerPref.IsAutoFillOnTemplateChange;
			keepEmptyCheckBox.IsChecked = !Preferences.Instance.InstructionMakerPref.IsAutoFillOnTemplateChange;
		});
		Transform scrollViewTransform = contents.Find("Scroll View");
		m_scrollView = scrollViewTransform.GetComponent<UIScrollView>();
		Transform gridTransform = scrollViewTransform.Find("Grid");
		m_grid = gridTransform.GetComponent<UIGrid>();
		// Each child name must exist under the grid; Highlight falls back to the OneByOne entry,
		// so that one must always be present.
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.OneByOne)] = gridTransform.Find("1x1").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.OneByTwo)] = gridTransform.Find("1x2").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.OneByThree)] = gridTransform.Find("1x3").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.TwoByOne)] = gridTransform.Find("2x1").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.ThreeByOne)] = gridTransform.Find("3x1").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.TwoByTwo)] = gridTransform.Find("2x2").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.TwoByTwo_Col)] = gridTransform.Find("2x2_Col").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.TwoByThree)] = gridTransform.Find("2x3").GetComponent<UIWidget>();
		m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.ThreeByTwo)] = gridTransform.Find("3x2").GetComponent<UIWidget>();
		m_gridCustom = gridTransform.Find("GridCustom").GetComponent<UIGrid>();
		// Runs after the fixed entries are mapped, because the highlight and click wiring inside
		// it cover every entry in the map.
		RebuildCustomLayoutList(m_currTemplalte);
	}

	/// <summary>
	/// m_newTemplalte keeps the requested pair even when no widget matches it and the OneByOne
	/// widget is checked instead. The previously checked option is unchecked first, so only one
	/// option shows as checked.
	/// </summary>
	private void Highlight(KeyValuePair<Ins_PageDesign_TemplateT, string> pair)
	{
		m_newTemplalte = pair;
		if (!m_templateOptionMap.TryGetValue(pair, out var widget))
		{
			widget = m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.OneByOne)];
		}
		if (m_Check_highlight != null)
		{
			m_Check_highlight.IsChecked = false;
		}
		_ = widget.transform;
		m_Check_highlight = widget.GetComponent<SBButton>();
		m_Check_highlight.IsChecked = true;
	}

	private void RebuildCustomLayoutList(KeyValuePair<Ins_PageDesign_TemplateT, string> selectedTemplate)
	{
		// Custom keys are collected first and removed afterwards, because the dictionary cannot be
		// changed while it is being enumerated.
		List<KeyValuePair<Ins_PageDesign_TemplateT, string>> customKeys = new List<KeyValuePair<Ins_PageDesign_TemplateT, string>>();
		foreach (KeyValuePair<KeyValuePair<Ins_PageDesign_TemplateT, string>, UIWidget> templateOption in m_templateOptionMap)
		{
			if (templateOption.Key.Key == Ins_PageDesign_TemplateT.Custom)
			{
				customKeys.Add(templateOption.Key);
			}
		}
		foreach (KeyValuePair<Ins_PageDesign_TemplateT, string> customKey in customKeys)
		{
			m_templateOptionMap.Remove(customKey);
		}
		NGUITools.DestroyChildren(m_gridCustom.transform);
		List<Ins_CustomLayoutData> customLayoutDataList = Preferences.Instance.InstructionMakerPref.CustomLayoutDataList;
		for (int i = 0; i < customLayoutDataList.Count; i++)
		{
			Ins_CustomLayoutData layoutData = customLayoutDataList[i];
			GameObject go = UnityEngine.Object.Instantiate(LayoutPreview);
			go.transform.SetParent(m_gridCustom.transform);
			go.transform.localScale = Vector3.one;
			Transform preview = go.transform.Find("Preview");
			_ = preview.Find("ResizeBarH").gameObject;
			_ = preview.Find("ResizeBarV").gameObject;
			GameObject slotNumberTemplate = preview.Find("SlotNumber").gameObject;
			Vector2 localSize = preview.GetComponent<UIWidget>().localSize;
			// The font size starts at 16 and shrinks to the smallest slot label width or height,
			// with a floor of 8. It is then applied to the labels returned under the preview.
			float fontSize = 16f;
			for (int j = 0; j < layoutData.slotRectList.Count; j++)
			{
				Vector4 slotRect = layoutData.slotRectList[j];
				GameObject slotNumber = UnityEngine.Object.Instantiate(slotNumberTemplate);
				slotNumber.transform.SetParent(preview);
				slotNumber.transform.localScale = Vector3.one;
				UILabel label = slotNumber.GetComponent<UILabel>();
				label.text = (j + 1).ToString();
				// Slot x and y are read in the -1..1 range. For a preview 100 wide, x = 0 gives a
				// left inset of 50 - 10 = 40 and a right inset of -40, and x = -1 gives -10.
				label.leftAnchor.absolute = (int)(localSize.x / 2f + localSize.x / 2f * slotRect.x - 10f);
				label.rightAnchor.absolute = -(int)(localSize.x / 2f + localSize.x / 2f * slotRect.x - 10f);
				label.bottomAnchor.absolute = (int)(localSize.y / 2f + localSize.y / 2f * slotRect.y - 10f);
				label.topAnchor.absolute = -(int)(localSize.y / 2f + localSize.y / 2f * slotRect.y - 10f);
				slotNumber.SetActive(value: true);
				fontSize = Mathf.Min(fontSize, label.localSize.x);
				fontSize = Mathf.Min(fontSize, label.localSize.y);
			}
			if (fontSize < 8f)
			{
				fontSize = 8f;
			}
			UILabel[] labels = preview.GetComponentsInChildren<UILabel>();
			foreach (UILabel slotLabel in labels)
			{
				slotLabel.fontSize = (int)fontSize;
			}
			m_templateOptionMap[GetKeyValue(Ins_PageDesign_TemplateT.Custom, layoutData.id)] = go.GetComponent<UIWidget>();
			SBButton trashButton = go.transform.Find("Trash").GetComponent<SBButton>();
			// A per-iteration copy, so each trash handler removes its own layout id.
			string customLayoutId = layoutData.id;
			// Set replaces any earlier handler on the button. The trash handler removes the layout
			// from preferences, destroys its preview and re-lays out both grids.
			EventDelegate.Set(trashButton.onClick, delegate
			{
				Preferences.Instance.InstructionMakerPref.RemoveCustomLayout(customLayoutId);
				UnityEngine.Object.Destroy(go);
				m_gridCustom.Reposition();
				m_grid.Reposition();
				m_scrollView.ResetPosition();
			});
			go.transform.Find("Name").GetComponent<UILabel>().text = layoutData.name;
		}
		m_gridCustom.Reposition();
		m_grid.Reposition();
		m_scrollView.ResetPosition();
		// Assigns a click handler to every option, fixed and custom alike. Assigning rather than
		// adding means a rebuild does not stack handlers, and pair is copied per iteration for the
		// closure.
		foreach (KeyValuePair<KeyValuePair<Ins_PageDesign_TemplateT, string>, UIWidget> templateOption in m_templateOptionMap)
		{
			KeyValuePair<Ins_PageDesign_TemplateT, string> pair = new KeyValuePair<Ins_PageDesign_TemplateT, string>(templateOption.Key.Key, templateOption.Key.Value);
			templateOption.Value.GetComponent<UIEventListener>().onClick = delegate
			{
				Highlight(pair);
			};
		}
		// Re-highlights after the rebuild so the check mark lands on the recreated widget.
		Highlight(selectedTemplate);
	}

	private void OnClickApply()
	{
		if (onSubmit != null)
		{
			onSubmit(ret: true, m_newTemplalte, applyToFollowings: false);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnClickApplyToFollowings()
	{
		if (onSubmit != null)
		{
			onSubmit(ret: true, m_newTemplalte, applyToFollowings: true);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnClickCancel()
	{
		if (onSubmit != null)
		{
			// OneByOne here only fills the argument; ret false tells the caller to ignore it.
			onSubmit(ret: false, GetKeyValue(Ins_PageDesign_TemplateT.OneByOne), applyToFollowings: false);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Clears the editor's bars, split buttons, numbering and button map. It leaves exactly one
	/// rect in the list.
	/// </summary>
	private void OnClickCustomLayoutReset()
	{
		NGUITools.DestroyChildren(m_customLayoutResizeBarsWidget.transform);
		NGUITools.DestroyChildren(m_customLayoutSplitHorizontalsWidget.transform);
		NGUITools.DestroyChildren(m_customLayoutSplitVerticalsWidget.transform);
		m_customLayoutRectsList.Clear();
		m_customLayoutRectsList.Add(new Vector4(-1f, -1f, -1f, -1f));
		NGUITools.DestroyChildren(m_customLayoutNumberingWidget.transform);
		m_rectSplitButtonInfos.Clear();
	}

	private void OnClickCustomLayoutSave()
	{
		// Gets a name, based on "My Custom Layout", from preferences and opens the save dialog
		// with it.
		string newCustomLayoutName = Preferences.Instance.InstructionMakerPref.GetNewCustomLayoutName("My Custom Layout");
		CreateCustomLayoutSaveDialog(newCustomLayoutName);
	}

	/// <summary>
	/// An existing name triggers an overwrite prompt; declining reopens this dialog with the same
	/// name. Saving either way rebuilds the list with the stored id selected and switches to the
	/// first tab.
	/// </summary>
	private void CreateCustomLayoutSaveDialog(string layoutName)
	{
		Ins_CustomLayoutSaveDialog saveDialog = Ins_CustomLayoutSaveDialog.Instantiate(layoutName);
		saveDialog.onSubmit = delegate(bool ret, bool isSaveCompPosition, string name)
		{
			if (ret)
			{
				if (Preferences.Instance.InstructionMakerPref.IsExistCustomLayoutName(name))
				{
					YesNoWindow yesNoWindow = YesNoWindow.Instantiate("Do you want to overwrite the existing custom layout?", "Existing Layout Name");
					yesNoWindow.OnSubmit = delegate(bool isOverwrite)
					{
						if (isOverwrite)
						{
							string customLayoutId = Preferences.Instance.InstructionMakerPref.ReplaceCustomLayout(name, m_customLayoutRectsList);
							RebuildCustomLayoutList(GetKeyValue(Ins_PageDesign_TemplateT.Custom, customLayoutId));
							base.transform.Find("TabBar").GetComponent<SBTabControl>().SetActiveTab(0);
						}
						else
						{
							CreateCustomLayoutSaveDialog(name);
						}
					};
				}
				else
				{
					string customLayoutId = Preferences.Instance.InstructionMakerPref.AddCustomLayout(name, m_customLayoutRectsList);
					RebuildCustomLayoutList(GetKeyValue(Ins_PageDesign_TemplateT.Custom, customLayoutId));
					base.transform.Find("TabBar").GetComponent<SBTabControl>().SetActiveTab(0);
				}
			}
		};
	}

	/// <summary>
	/// Returns a copy because Vector4 is a struct; an index outside the list yields the (-1, -1,
	/// -1, -1) value.
	/// </summary>
	private Vector4 GetRectRef(int rectIndex)
	{
		if (rectIndex >= 0 && rectIndex < m_customLayoutRectsList.Count)
		{
			return m_customLayoutRectsList[rectIndex];
		}
		return new Vector4(-1f, -1f, -1f, -1f);
	}

	private bool IsOffsetInBetween(float offset, int compResizeBarIndex1, int compResizeBarIndex2)
	{
		return false;
	}
}
