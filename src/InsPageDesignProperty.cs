/*
 * Drives a page-design properties panel that shows the current instruction style's name, a
 * modified mark and Save / Save As buttons. InitEventHandlers hooks InitComponents to the
 * style-data change event, so the header refreshes whenever the style changes; CleanUp removes
 * that hook. Picking a style from the popup applies a stored custom style through the wrapper, and
 * the buttons write the current style into preferences. When any collapsible section finishes its
 * tween, the flow and scroll view are laid out again.
 */
using UnityEngine;

public class InsPageDesignProperty : Base_PageDesign_Property
{
	public CollapsableWidget m_Page;

	public CollapsableWidget m_StepNumber;

	public CollapsableWidget m_PartsList;

	public CollapsableWidget m_NewPartHighlight;

	public CollapsableWidget m_SubmodelPreview;

	public CollapsableWidget m_CallOut;

	public CollapsableWidget m_SizeGuide;

	public UIScrollView m_ScrollView;

	public UIFlow m_Flow;

	public SBPopupListRoot m_PopupRoot_StyleName;

	public UIInput m_Input_StyleName;

	public UILabel m_Label_ModifiedMark;

	public SBButton m_Button_StyleSave;

	public SBButton m_Button_StyleSaveAs;

	protected override void InitComponents()
	{
		Ins_StyleData currentStyleData;
		// If reading CurrentStyleData throws a NullReferenceException, the error is logged against
		// this component and the controls keep their previous state.
		try
		{
			currentStyleData = CurrentStyleData;
		}
		catch (System.NullReferenceException exception)
		{
			Debug.LogException(exception, this);
			return;
		}
		m_Input_StyleName.Set(currentStyleData.Name, doNotify: false);
		m_Label_ModifiedMark.gameObject.SetActive(currentStyleData.IsModified);
		if (currentStyleData.IsModified)
		{
			UILabel label = m_Input_StyleName.label;
			Bounds bounds = label.CalculateBounds();
			Vector3 min = bounds.min;
			// Places the mark 5 units past the printed text, vertically centred: bounds min y of
			// -10 and height 20 give y = 0.
			min.x += label.printedSize.x + 5f;
			min.y += bounds.size.y / 2f;
			m_Label_ModifiedMark.transform.localPosition = min;
		}
		// The default-named style can't be saved in place, only copied with Save As, which stays
		// enabled.
		m_Button_StyleSave.isEnabled = currentStyleData.IsModified && !currentStyleData.Name.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT);
		m_Button_StyleSaveAs.isEnabled = true;
	}

	protected override void InitEventHandlers()
	{
		EventDelegate.Add(Ins_StyleData.onChanged, InitComponents);
		m_PopupRoot_StyleName.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// Re-selecting the same unmodified style does nothing, but a modified style can be
			// reloaded to discard its edits.
			if (!CurrentStyleData.IsModified && item.mValue == CurrentStyleData.ID)
			{
				return;
			}
			_belleMexWrapper.Ins_PageDesign_Style_GlobalStyle(CurrentStyleData, Preferences.Instance.InstructionMakerPref.LoadCustomStyle(item.mValue), true);
		};
		EventDelegate.Add(m_Button_StyleSave.onClick, OnClickSave);
		EventDelegate.Add(m_Button_StyleSaveAs.onClick, OnClickSaveAs);
		m_Page.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_StepNumber.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_PartsList.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_NewPartHighlight.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_SubmodelPreview.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_CallOut.onFinishTween += HandleChildCollapsableWidgetChanged;
		m_SizeGuide.onFinishTween += HandleChildCollapsableWidgetChanged;
	}

	protected override void CleanUp()
	{
		EventDelegate.Remove(Ins_StyleData.onChanged, InitComponents);
	}

	private void OnClickSave()
	{
		Ins_StyleData styleData = CurrentStyleData;
		// Overwrites the stored custom style that has the current name.
		Preferences.Instance.InstructionMakerPref.ReplaceCustomStyle(styleData.Name, styleData);
	}

	private void OnClickSaveAs()
	{
		TextInputWindow textInputWindow = TextInputWindow.Instantiate();
		textInputWindow.Title = "Create Global Style";
		textInputWindow.Message = "Choose a name of your new custom style";
		string untitledName = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_UNTITLED;
		// If the untitled name and that name plus " 2" both exist, the loop stops at the name plus
		// " 3".
		int suffix = 2;
		string defaultText = untitledName;
		while (Preferences.Instance.InstructionMakerPref.IsExistCustomStyleName(defaultText))
		{
			defaultText = untitledName + " " + suffix;
			suffix++;
		}
		textInputWindow.DefaultText = defaultText;
		textInputWindow.textChecker = delegate(string str)
		{
			// The reserved temp name is rejected in any letter case. Each branch sets the message
			// format before failing, so the window shows the matching reason.
			if (str.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_TEMP, System.StringComparison.OrdinalIgnoreCase))
			{
				textInputWindow.textCheckerFailureMessageFormat = "\"{0}\" can't be used as a name.";
				return false;
			}
			if (Preferences.Instance.InstructionMakerPref.IsExistCustomStyleName(str))
			{
				textInputWindow.textCheckerFailureMessageFormat = "\"{0}\" is already used.";
				return false;
			}
			return true;
		};
		textInputWindow.onSubmit = delegate(string str)
		{
			Preferences.Instance.InstructionMakerPref.AddCustomStyle(str, CurrentStyleData);
			// doNotify false keeps this name update from firing input change handlers.
			m_Input_StyleName.Set(str, doNotify: false);
		};
	}

	private void HandleChildCollapsableWidgetChanged(bool state)
	{
		// The flow is repositioned first so the scroll view measures bounds from the new layout
		// before clamping its position.
		m_Flow.Reposition();
		m_ScrollView.InvalidateBounds();
		m_ScrollView.UpdatePosition();
	}
}
