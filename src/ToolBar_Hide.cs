/*
 * Provides the hide tool. Setting BelleMexConfig.ToolMode to Hide, by button or by other code,
 * toggles the visibility of the current target set. HandleOnchangedToolMode, subscribed in Start
 * and removed in OnDestroy, keeps IsHideOn in step with the mode and calls PerformHide whenever
 * the mode is reported as Hide. PerformHide gathers selected parts, parts of selected steps and
 * other selectables, then hides them all if any is visible and shows them all otherwise, through
 * the BelleMexWrapper and ISelectableHidingService supplied to Init. The static Current points at
 * the last instance started.
 */
using System.Collections.Generic;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;
using UnityEngine;
using Zenject;

public class ToolBar_Hide : MonoBehaviour {
    private Preferences _preferences;
    private BelleMexWrapper _belleMexWrapper;
    private ISelectableHidingService _selectableHidingService;

    public static ToolBar_Hide Current;
    private BoxCollider boxCollider;

    private SBButton button;
    /// <summary>
    /// True while the last state given to SetState was Pressed; OnHover uses it so hover never
    /// clears the pressed look.
    /// </summary>
    private bool isPressed;

    // Hide: Hides a selected set of parts.
    private bool m_isHideOn;

    public bool IsHideOn {
        get => m_isHideOn;
        set {
            // Setting the same value returns early, so the look is only reapplied on a real
            // change.
            if (m_isHideOn == value) {
                return;
            }

            m_isHideOn = value;
            if (m_isHideOn) {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    private void SetState(SBButtonColor.State state, bool immediate) {
        if (state == SBButtonColor.State.Disabled) {
            boxCollider.enabled = false;
        }
        else {
            boxCollider.enabled = true;
        }

        button.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed) {
            isPressed = true;
        }
        else {
            isPressed = false;
        }
    }

    private void OnHover(bool isOver) {
        // Hover is ignored while pressed or while the collider is disabled.
        if (isPressed == false && boxCollider.enabled) {
            SetState(isOver == true ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Inside this method isPressed is the parameter. A release runs the tool only when the touch
    /// still targets this object and either the controller scheme is active or the mouse is still
    /// over it; a release elsewhere leaves the look unchanged.
    /// </summary>
    private void OnPress(bool isPressed) {
        if (isPressed == true) {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else {
            if (UICamera.currentTouch.current == gameObject) {
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                    OnClickItem();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse) {
                    if (UICamera.hoveredObject == gameObject) {
                        OnClickItem();
                    }
                }
            }
        }
    }

    private void getComponents() {
        button = GetComponent<SBButton>();
        boxCollider = GetComponent<BoxCollider>();
    }

    private void OnClickItem() {
        // IsHideOn is set before ToolMode; the hide itself runs in HandleOnchangedToolMode when
        // the mode-change event reports Hide.
        IsHideOn = true;

        _preferences.BelleMexConfig.ToolMode = ToolModeT.Hide;
    }

    /// <summary>
    ///     Performs all the necessary steps for hiding parts.
    ///     It is called by the onChangedToolMode event when ToolMode is set to Hide.
    /// </summary>
    public void PerformHide() {
        // Starts as show and becomes hide once any target is visible, so mixed sets are hidden:
        // two hidden parts plus one visible part are all hidden, while three hidden parts are all
        // shown.
        bool shouldShow = true;

        // collect targeted LDBrick
        List<LDrawPart> partList = new List<LDrawPart>();
        partList.AddRange(SelectionManager.Instance.SelectingList);
        List<ISelectable> selectables = SelectionManager.Instance.SelectingListSelectables;

        // check steplist's steps for selection
        if (StepList.current != null) {
            foreach (LDrawStep step in StepList.current.SelectedStepItemSet)
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
                if (primitive is LDrawPart) {
                    partList.Add(primitive as LDrawPart);
                }
        }

        // check if there is part which is not hidden
        foreach (LDrawPart part in partList)
            if (part.IsHided == false) {
                shouldShow = false;
            }

        foreach (ISelectable selectable in selectables)
            if (selectable.IsHidden == false) {
                shouldShow = false;
            }

        // With no targets at all nothing happens and the selection is kept.
        if (partList.Count != 0 || selectables.Count != 0) {
            if (!shouldShow) {
                // The selectables' undo type follows the bricks call: when hideBricks returns true
                // the selectables change is a mergeable action, otherwise it is recorded with
                // UndoType.None; showBricks below works the same way.
                var wasShown = _belleMexWrapper.hideBricks(partList);
                _selectableHidingService.SetSelectablesHidden(selectables, true,
                    wasShown ? UndoType.MergableAction : UndoType.None);
                // The selection is cleared only after hiding, not after showing.
                SelectionManager.Instance.clearSelection();
            }
            else {
                var wasHidden = _belleMexWrapper.showBricks(partList);
                _selectableHidingService.SetSelectablesHidden(selectables, false,
                    wasHidden ? UndoType.MergableAction : UndoType.None);
            }
        }
    }

    private void HandleOnchangedToolMode(ToolModeT changedToolMode) {
        // PerformHide runs on every report of Hide, including when the tool is already on.
        IsHideOn = changedToolMode == ToolModeT.Hide;
        if (IsHideOn) {
            PerformHide();
        }
    }

    private void OnDestroy() {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleOnchangedToolMode;
    }

    // Use this for initialization
    private void Start() {
        // getComponents must run before any event reaches SetState, which uses button and
        // boxCollider.
        getComponents();
        _preferences.BelleMexConfig.onChangedToolMode += HandleOnchangedToolMode;
        Current = this;
    }

    [Inject]
    public void Init(Preferences preferences, BelleMexWrapper belleMexWrapper, ISelectableHidingService selectableHidingService) {
        _preferences = preferences;
        _belleMexWrapper = belleMexWrapper;
        _selectableHidingService = selectableHidingService;
    }
}
