/*
 * Drives a property panel that shows and toggles whether the selected step shows its step number,
 * parts list and submodel preview. It follows the page view's selection: when a step is selected
 * as a step preview, it stores that step's item data and subscribes to the item's
 * onStepLayoutChanged. UpdateContents redraws the tabs and buttons from that item's flags, and it
 * also runs on the global onChangedStepLayout event and on every enable. Each visibility button
 * sends _belleMexWrapper all three current flags with only the clicked one changed, and the config
 * buttons move the page view's selection to that sub-component. Handlers are added in
 * InitEventHandlers and removed again in CleanUp.
 */
using UnityEngine;

public class Ins_PageDesign_StepProperties_StepComponent : Base_PageDesign_Property
{
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;
    public SBButton m_Button_StepNumberVisible_On;
    public SBButton m_Button_StepNumberVisible_Off;
    public SBTabControl m_TabControl_StepNumberVisible;
    public SBButton m_Button_StepNumberConfig;
    public SBButton m_Button_PartsListVisible_On;
    public SBButton m_Button_PartsListVisible_Off;
    public SBTabControl m_TabControl_PartsListVisible;
    public SBButton m_Button_PartsListConfig;
    public SBButton m_Button_SubModelVisible_On;
    public SBButton m_Button_SubModelVisible_Off;
    public SBTabControl m_TabControl_SubModelVisible;
    public SBButton m_Button_SubModelConfig;
    public GameObject m_GameObject_Submodel;

    /// <summary>
    /// The step item whose flags fill the panel; only HandleOnSelectingComponentChange assigns it,
    /// and every button handler reads it.
    /// </summary>
    private Ins_StepItemData _currentStepItemData;

    /// <summary>
    /// Loads the current selection before the base Start runs.
    /// </summary>
    public override void Start()
    {
        this.HandleOnSelectingComponentChange();
        base.Start();
    }

    void OnEnable()
    {
        // Returns at once until a step item has been stored.
        this.UpdateContents();
    }

    protected override void InitEventHandlers()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += this.HandleOnSelectingComponentChange;
        EventDelegate.Add(Ins_StyleData.onChangedStepLayout, new EventDelegate.Callback(UpdateContents));

        // Revert sends the step's current flags unchanged, with true as the second argument and
        // null layout data. The visibility buttons instead send false and the parent slot's
        // StepItem_LayoutData.
        EventDelegate.Add(this.m_Button_Revert.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, true, this._currentStepItemData.IsShowStepNumber, this._currentStepItemData.IsShow_PartList, this._currentStepItemData.IsShowSubmodelPreview, null, true);
        });

        EventDelegate.Add(this.m_Button_UpdateGlobal.onClick, delegate ()
        {
            // Sends the step's three current flags and its parent slot's layout, together with
            // CurrentStyleData, to the style-level update.
            _belleMexWrapper.Ins_PageDesign_Style_Step_Components(this.CurrentStyleData, this._currentStepItemData, this._currentStepItemData.IsShowStepNumber, this._currentStepItemData.IsShow_PartList, this._currentStepItemData.IsShowSubmodelPreview, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });

        EventDelegate.Add(this.m_Button_StepNumberVisible_On.onClick, delegate ()
        {
            // Each visibility button repeats the current values of the other two flags so only one
            // changes. For example, Off on the step number, with the parts list shown and the
            // preview hidden, sends false, true, false.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, true, this._currentStepItemData.IsShow_PartList, this._currentStepItemData.IsShowSubmodelPreview, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });

        EventDelegate.Add(this.m_Button_StepNumberVisible_Off.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, false, this._currentStepItemData.IsShow_PartList, this._currentStepItemData.IsShowSubmodelPreview, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });


        EventDelegate.Add(this.m_Button_StepNumberConfig.onClick, delegate ()
        {
            // Config buttons only change the page view's selected component type to that
            // sub-component; nothing is sent to the wrapper.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.StepNumber);
        });

        EventDelegate.Add(this.m_Button_PartsListVisible_On.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, this._currentStepItemData.IsShowStepNumber, true, this._currentStepItemData.IsShowSubmodelPreview, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });      

        EventDelegate.Add(this.m_Button_PartsListVisible_Off.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, this._currentStepItemData.IsShowStepNumber, false, this._currentStepItemData.IsShowSubmodelPreview, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });

        EventDelegate.Add(this.m_Button_PartsListConfig.onClick, delegate ()
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.PartList);
        });

        EventDelegate.Add(this.m_Button_SubModelVisible_On.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, this._currentStepItemData.IsShowStepNumber, this._currentStepItemData.IsShow_PartList, true, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });

        EventDelegate.Add(this.m_Button_SubModelVisible_Off.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(this._currentStepItemData, false, this._currentStepItemData.IsShowStepNumber, this._currentStepItemData.IsShow_PartList, false, this._currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
        });

        EventDelegate.Add(this.m_Button_SubModelConfig.onClick, delegate ()
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
        });
    }

    protected override void CleanUp()
    {
        // Removes each subscription made in InitEventHandlers and
        // HandleOnSelectingComponentChange, including the one on the stored step item.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= this.HandleOnSelectingComponentChange;
        EventDelegate.Remove(Ins_StyleData.onChangedStepLayout, new EventDelegate.Callback(UpdateContents));
        if (this._currentStepItemData != null)
        {
            this._currentStepItemData.onStepLayoutChanged -= UpdateContents;
        }
    }

    /// <summary>
    /// Redraws the panel from _currentStepItemData and leaves it unchanged when no item is stored.
    /// </summary>
    private void UpdateContents()
    {
        if (this._currentStepItemData == null)
        {
            return;
        }

        // Revert and UpdateGlobal are enabled only when the step does not use the global style for
        // its components.
        if (!this._currentStepItemData.IsStepComponentsUseGlobalStyle)
        {
            this.m_Button_Revert.isEnabled = true;
            this.m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            this.m_Button_Revert.isEnabled = false;
            this.m_Button_UpdateGlobal.isEnabled = false;
        }

        // Tab 0 means shown and tab 1 means hidden; a config button is enabled only while its
        // component is shown.
        if (this._currentStepItemData.IsShowStepNumber)
        {
            this.m_TabControl_StepNumberVisible.SetActiveTab(0);
            this.m_Button_StepNumberConfig.isEnabled = true;
        }
        else
        {
            this.m_TabControl_StepNumberVisible.SetActiveTab(1);
            this.m_Button_StepNumberConfig.isEnabled = false;
        }

        if (this._currentStepItemData.IsShow_PartList)
        {
            this.m_TabControl_PartsListVisible.SetActiveTab(0);
            this.m_Button_PartsListConfig.isEnabled = true;
        }
        else
        {
            this.m_TabControl_PartsListVisible.SetActiveTab(1);
            this.m_Button_PartsListConfig.isEnabled = false;
        }

        if (this._currentStepItemData.IsShowSubmodelPreview)
        {
            this.m_TabControl_SubModelVisible.SetActiveTab(0);
            this.m_Button_SubModelConfig.isEnabled = true;
        }
        else
        {
            this.m_TabControl_SubModelVisible.SetActiveTab(1);
            this.m_Button_SubModelConfig.isEnabled = false;
        }

        // The submodel row is hidden when no step is selected or when the selected step's parent
        // model is SubModels[0]; for any other parent model it is shown.
        if(Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep.ParentModel == _loadedFileService.LoadedFile.SubModels[0])
        {
            this.m_GameObject_Submodel.SetActive(false);
        }
        else
        {
            this.m_GameObject_Submodel.SetActive(true);
        }
    }

    private void HandleOnSelectingComponentChange()
    {
        // Unsubscribes before any early return, so a selection that is not a step preview stops
        // layout updates but keeps the stored item.
        if (this._currentStepItemData != null)
        {
            this._currentStepItemData.onStepLayoutChanged -= UpdateContents;
        }
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }
        // Only the StepPrview component type loads a new step; any other selection leaves the
        // panel as it was.
        if (Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.StepPrview)
            return;

        Ins_PageDesign_StepItemMeta sim = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        if (sim == null)
        {
            return;
        }

        // If the selection has no contents data, the previous item is kept and subscribed again
        // below. Contents data that is not an Ins_StepItemData stores null instead.
        if(sim.ContentsItemData!=null)
        {
            this._currentStepItemData = sim.ContentsItemData as Ins_StepItemData;
        }

        if (this._currentStepItemData != null)
        {
            this._currentStepItemData.onStepLayoutChanged += UpdateContents;
        }

        // Runs even when the stored item is null; UpdateContents then returns at once.
        this.UpdateContents();
    }
}
