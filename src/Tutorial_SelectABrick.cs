/*
 * Adds one 1x2 brick, turns on brick control in the current viewport, blocks the rest of the UI
 * and listens to the selection manager's onChanged list. Each selection change checks the count,
 * and when exactly one part is selected the step sets its flag and removes its listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UTJData;
using Script.UI_Script.Viewport;

/// <summary>
/// Completes as soon as exactly one part is selected.
/// </summary>
public class Tutorial_SelectABrick {
    public delegate bool BoolDelegate();

    public BoolDelegate onComplete;

    private readonly ViewportsManager _viewportsManager;

    private bool isCompleted = false;

    public Tutorial_SelectABrick(ViewportsManager viewportsManager) {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted() {
        return isCompleted;
    }

    public void OnHandleSelection() {
        // Selecting several parts at once does not complete the step.
        if (SelectionManager.Instance.SelectingCount == 1) {
            isCompleted = true;
            RestoreConfig();
        }
    }

    public void ConfigureInitialState() {
        // Registered before the brick is added. RestoreConfig removes it, after which later
        // selection changes no longer reach this step.
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnHandleSelection);

        LDrawPart lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(0, -24, 10), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);

        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

        Tutorial_EventGuard.BlockAllWOScene();
    }

    public void RestoreConfig() {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnHandleSelection);
    }
}
