/*
 * Shows and toggles whether the selected callout step uses its default camera view or a view of
 * its own. UpdateContents reads the step from the page view's current selection into
 * _currentCalloutStepData, then sets the button's checked state, label, hover color and shadow to
 * match. It runs at Start, on each selection-changed event and after each click, and a click
 * switches between the two states through the wrapper with undo.
 */
using UnityEngine;

public class Ins_PageDesign_Properties_CalloutStep : Base_PageDesign_Property
{
#pragma warning disable 0649
    
    public SBButton m_Button;
    
    public UILabel m_Label_Button;

    public Color m_Color_Hover_Normal;
    public Color m_Color_Hover_Pressed;
    
    public GameObject m_GameObject_Shadow;
    
    /// <summary>
    /// Keeps its last value when the selection becomes empty, because UpdateContents returns before
    /// assigning it.
    /// </summary>
    [SerializeField]
    private Ins_CalloutStepItemData _currentCalloutStepData;
#pragma warning restore 0649
    #region Mono

    public override void Start()
    {
        UpdateContents();
        
        base.Start();
    }

    #endregion
    #region Init &CleanUp
    protected override void InitEventHandlers()
    {
        EventDelegate.Add(m_Button.onClick, () =>
            {
                // A step, a callout and a callout step must all be selected before a click does
                // anything.
                if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null || Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == null || Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == null)
                {
                    return;
                }

                if (_currentCalloutStepData == null)
                {
                    return;
                }

                if (_currentCalloutStepData.IsUseDefaultCameraControlInfo())
                {
                    // Gives the step its own camera info, built from the camera info the parent
                    // callout returns for this step.
                    _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(_currentCalloutStepData, new Studio.DataModel.Camera.CameraControlInfo(_currentCalloutStepData.ParentCalloutItemData.GetCameraControlInfo(_currentCalloutStepData)), useUndo: true);
                }
                else
                {
                    // Passes null in place of a camera info, and UpdateContents then reads the
                    // resulting state back.
                    _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(_currentCalloutStepData, null, useUndo: true);
                }

                UpdateContents();
                
                m_Button.UpdateColor(false);
            });
        
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged += HandleOnSelectingCalloutStepChangeCurrentCalloutStep;
    }

    protected override void CleanUp()
    {
        Ins_PageDesign_PageView.OnSelectingCalloutStepChanged -= HandleOnSelectingCalloutStepChangeCurrentCalloutStep;
    }
    #endregion
    private void HandleOnSelectingCalloutStepChangeCurrentCalloutStep()
    {
        UpdateContents();
    }
    
    private void UpdateContents()
    {
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == null)
        {
            return;
        }

        // Re-read on every refresh, so the button always reflects the current selection rather
        // than an earlier one.
        _currentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;

        if (_currentCalloutStepData == null)
        {
            return;
        }

        if (_currentCalloutStepData.IsUseDefaultCameraControlInfo())
        {
            m_Button.IsChecked = false;
            m_Label_Button.text = "Change Step View";
            m_Button.hover = m_Color_Hover_Normal;

            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_Button.IsChecked = true;
            m_Label_Button.text = "Cancel Step View Change";
            m_Button.hover = m_Color_Hover_Pressed;
            m_GameObject_Shadow.SetActive(false);
        }
    }
}
