/*
 * Drives the properties panel for the selected step. It follows the page view's selected step and
 * shows whether that step uses its default camera control info. It offers two buttons: one toggles
 * that setting, the other converts sub-model steps into a call-out. A selection change moves the
 * onDataChanged subscription to the new step data and calls UpdateContents. UpdateContents sets
 * the toggle's state, label, hover color and shadow, then calls UpdateChildWidgetsLayout, which
 * shows or hides the call-out button, resizes the button area and repositions the flow and scroll
 * view.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_Properties_Step : Base_PageDesign_Property
{
    /// <summary>
    /// 자식 위젯 리스트
    /// </summary>
    public List<UIWidget> m_WidgetList_childWidgetList;

    /// <summary>
    /// 자식 위젯 리스트 갱신을 위한 UIFlow 컴포넌트
    /// </summary>
    public UIFlow m_Flow;

    /// <summary>
    /// 자식 위젯 리스트 갱신을 위한 UIScrollView 컴포넌트
    /// </summary>
    public UIScrollView m_ScrollView;

    /// <summary>
    /// Step View 설정 토글 버튼
    /// </summary>
    public SBButton m_Button_ToggleStepViewSetting;

    /// <summary>
    /// Text switched by UpdateContents between "Change Step View" and "Cancel Step View Change".
    /// </summary>
    public UILabel m_Label_Button;

    /// <summary> 호버 일반 상태 컬러 </summary>
    public Color m_Color_Hover_Normal;

    /// <summary> 호버 체크 상태 컬러 </summary>
    public Color m_Color_Hover_Pressed;

    /// <summary>
    /// Active only while the step uses its default camera control info.
    /// </summary>
    public GameObject m_GameObject_Shadow;

    /// <summary>
    /// 버튼 영역 사이즈 조정을 위한 위젯
    /// </summary>
    public UIWidget m_Widget_ButtonArea;

    /// <summary>
    /// Shown only for steps in a user-level sub-model other than the loaded file's first sub-model;
    /// see UpdateChildWidgetsLayout.
    /// </summary>
    public SBButton m_Button_ConvertCallOut;

    /// <summary>
    /// Step data of the selected item, or null when its contents are not Ins_StepItemData; while
    /// set, UpdateContents is subscribed to its onDataChanged.
    /// </summary>
    private Ins_StepItemData _currentStepData;

    public override void Start()
    {
        // Reads the current selection once here; later selections arrive through
        // OnSelectingStepChanged.
        HandleOnSelectingStepChangeCurrentStep();
        base.Start();
    }

    protected override void InitEventHandlers()
    {
        EventDelegate.Add(m_Button_ToggleStepViewSetting.onClick, () =>
        {
            if (_currentStepData == null)
            {
                return;
            }
            // A step on its defaults gets DefaultCameraControlInfo passed, any other gets null;
            // the panel is then refreshed directly and the button color reset.
            if (_currentStepData.IsUseDefaultCameraControlInfo())
            {
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(_currentStepData, _currentStepData.DefaultCameraControlInfo, true);
            }
            else
            {
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(_currentStepData, null, true);
            }
            UpdateContents();
            m_Button_ToggleStepViewSetting.UpdateColor(false);
        });
        EventDelegate.Add(m_Button_ConvertCallOut.onClick, () =>
        {
            // The button may stay active when the selected item has no step data, so a missing
            // step is ignored here.
            if (_currentStepData == null)
            {
                return;
            }
            _belleMexWrapper.Ins_PageDesign_ConvertSubModelStepsIntoCallOut(_currentStepData, true);
        });
        Ins_PageDesign_PageView.OnSelectingStepChanged += HandleOnSelectingStepChangeCurrentStep;
    }

    protected override void CleanUp()
    {
        // Both subscriptions must go, since the page view event and the step data would otherwise
        // keep calling into this panel.
        Ins_PageDesign_PageView.OnSelectingStepChanged -= HandleOnSelectingStepChangeCurrentStep;
        if (_currentStepData != null)
        {
            _currentStepData.onDataChanged -= UpdateContents;
        }
    }

    /// <summary>
    /// Keeps the current binding when there is no page view or no selected step. The old
    /// subscription is removed before the new one is added, so reselecting the same data does not
    /// register UpdateContents twice. A non-step item leaves _currentStepData null, and
    /// UpdateContents then does nothing.
    /// </summary>
    private void HandleOnSelectingStepChangeCurrentStep()
    {
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }
        Ins_PageDesign_StepItemMeta stepItemMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        if (_currentStepData != null)
        {
            _currentStepData.onDataChanged -= UpdateContents;
        }
        _currentStepData = stepItemMeta.ContentsItemData as Ins_StepItemData;
        if (_currentStepData != null)
        {
            _currentStepData.onDataChanged += UpdateContents;
        }
        UpdateContents();
    }

    private void UpdateChildWidgetsLayout()
    {
        if (m_WidgetList_childWidgetList == null)
        {
            return;
        }
        Ins_PageDesign_StepItemMeta stepItemMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        if (stepItemMeta == null)
        {
            return;
        }
        // The parent model is compared by reference with the loaded file's first sub-model. When
        // the call-out button shows, the button area grows from 62 to 108 to fit it.
        if (stepItemMeta.LDrawStep.ParentModel.IsUserLevelSubModel && !ReferenceEquals(stepItemMeta.LDrawStep.ParentModel, _loadedFileService.LoadedFile.SubModels[0]))
        {
            m_Button_ConvertCallOut.gameObject.SetActive(true);
            m_Widget_ButtonArea.height = 108;
        }
        else
        {
            m_Button_ConvertCallOut.gameObject.SetActive(false);
            m_Widget_ButtonArea.height = 62;
        }
        Reposition();
    }

    private void Reposition()
    {
        // The flow is laid out first so the scroll view resets against the new child positions.
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }

    private void UpdateContents()
    {
        if (_currentStepData == null)
        {
            return;
        }
        // The toggle is unchecked with normal hover and a visible shadow while on defaults, and
        // checked with pressed hover and no shadow otherwise.
        if (_currentStepData.IsUseDefaultCameraControlInfo())
        {
            m_Button_ToggleStepViewSetting.IsChecked = false;
            m_Label_Button.text = "Change Step View";
            m_Button_ToggleStepViewSetting.hover = m_Color_Hover_Normal;
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_Button_ToggleStepViewSetting.IsChecked = true;
            m_Label_Button.text = "Cancel Step View Change";
            m_Button_ToggleStepViewSetting.hover = m_Color_Hover_Pressed;
            m_GameObject_Shadow.SetActive(false);
        }
        // Layout runs last because the label change and the call-out button can change child
        // sizes.
        UpdateChildWidgetsLayout();
    }
}
