/*
 * Toolbar for the step list: Start looks up buttons by child name and wires them to the collapse,
 * expand, new-step and hide handlers. Choices in the warning popup's menu become search
 * expressions for the step list search box. The hide and delete handlers act on the brick
 * selection when there is one, and otherwise on the selected steps, with BelleMexWrapper making
 * the edits.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepListControlPanel : MonoBehaviour {

    /// <summary>
    /// Popup whose top-level menu choices pick a search expression; it is subscribed in
    /// initEventHandler.
    /// </summary>
    public SBPopupListRoot warningPopUpRoot;

    private void OnClickCollapseAll() {
        StepList.current.collapseAll();
    }
    
    private void OnClickExpandAll() {
        StepList.current.expandAll();
    }

    private void OnMenuItemSelected(List<SBMenuItem> itemHistory) {
        // Only a choice made at the top level of the popup is handled; deeper selections are
        // ignored.
        if (itemHistory.Count != 1) {
            return;
        }
        SBMenuItem menuItem = itemHistory[0];
        string searchKeyword = "";
        // Menu text outside these two cases leaves the keyword empty, and that empty keyword is
        // still sent to the search box.
        switch (menuItem.OriginalText) {
            case "unavailable color":
                searchKeyword = "=warning()";
                break;
            case "not available from selected palette":
                searchKeyword = "=!CurrentBuildingPalette()";
                break;
        }
        // Skips searching again when the box already holds the same keyword.
        if (StepList_SearchBox.SearchKeyword == searchKeyword)
        {
            return;
        }
        if (StepList_SearchBox.Current != null) {
            StepList_SearchBox.Current.Search(searchKeyword);
        }
    }

    private void OnClickHide()
    {
       
        bool isShowSelecting = false;

        List<LDrawPart> brickList;

        // Selected bricks take priority; only when none are selected are the parts of the selected
        // steps collected, and other primitive kinds in those steps are skipped.
        if(SelectionManager.Instance.SelectingList.Count != 0)
        {
            brickList = SelectionManager.Instance.SelectingList;
        }
        else
        {
            brickList = new List<LDrawPart>();

            foreach(LDrawStep step in StepList.current.SelectedStepItemSet)
            {
                foreach(LDrawPrimitive p in step.SubPrimitives)
                {
                    if(p is LDrawPart)
                    {
                        brickList.Add(p as LDrawPart);
                    }
                }
            }
        }

        // Works as a toggle: if any part is still visible, all are hidden, otherwise all are
        // shown. For example, of two parts with one hidden, both get hidden; an empty list goes to
        // showBricks.
        foreach(LDrawPart part in brickList)
        {
            if(!part.IsHided)
            {
                isShowSelecting = true;
                break;
            }
        }

        if(isShowSelecting)
        {
            BelleMexWrapper.Instance.hideBricks(brickList);
        }
        else
        {
            BelleMexWrapper.Instance.showBricks(brickList);
        }
    }

    private void OnClickDelete()
    {
        HashSet<LDrawStep> selectedSteps = StepList.current.SelectedStepItemSet;

        if(SelectionManager.Instance.SelectingList.Count != 0)
        {
            BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
        }

        if(selectedSteps.Count != 0)
        {
            BelleMexWrapper.Instance.removeSteps(selectedSteps);
        }

        StepList.current.clearSelctingStepList();
    }

    private void OnClickNewStep() {
        LDrawStep step = new LDrawStep();
        var model = BelleMex.Instance.CurrentStep.ParentModel;
        // The new step goes right after the current step, inside that step's own model.
        int index = model.Steps.IndexOf(BelleMex.Instance.CurrentStep) + 1;
        
        BelleMexWrapper.Instance.insertStep(Script.Services.LoadedFileService.Instance.LoadedFile,
                                            model,
                                            index,
                                            step);
    }
    
    private void initEventHandler()
    {
        // Each child name must exist under this object with a UIButton, or Find returns null and
        // the GetComponent call throws.
        EventDelegate.Add(this.transform.Find("CollapseALL").GetComponent<UIButton>().onClick, OnClickCollapseAll);
        EventDelegate.Add(this.transform.Find("ExpandALL").GetComponent<UIButton>().onClick, OnClickExpandAll);
        EventDelegate.Add(this.transform.Find("NewStep").GetComponent<UIButton>().onClick, OnClickNewStep);
        EventDelegate.Add(this.transform.Find("Hide").GetComponent<UIButton>().onClick, OnClickHide);

        warningPopUpRoot.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(OnMenuItemSelected);
    }
    
    void Start () {
        initEventHandler();
	}
}
