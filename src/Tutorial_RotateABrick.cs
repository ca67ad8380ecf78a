/*
 * Sets up and checks a tutorial step that finishes when an arrow or A/W/S/D key is pressed with
 * one brick selected. ConfigureInitialState places and selects a brick, subscribes
 * OnHandleKeyInput to UICamera.onKey and blocks the UI outside the scene. The key handler sets the
 * flag read by CheckMissionIsCompleted, and RestoreConfig unsubscribes it.
 */
using UnityEngine;
using Studio.BFF;
using UTJData;
using Script.UI_Script.Viewport;

public class Tutorial_RotateABrick {
    public delegate bool BoolDelegate();

    private bool isCompleted = false;

    public BoolDelegate onComplete;

    private readonly ViewportsManager _viewportsManager;

    public Tutorial_RotateABrick(ViewportsManager viewportsManager) {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted() {
        return isCompleted;
    }

    public void OnHandleKeyInput(GameObject obj, KeyCode keyCode) {
        // Keys count only while exactly one part is selected, and each key group counts only when
        // its key-set preference is Normal. For example, if KeysetForArrow is not Normal, pressing
        // W still completes the step when KeysetForAWSD is Normal.
        if (SelectionManager.Instance.SelectingCount == 1) {
            if (Preferences.Instance.BelleMexConfig.KeysetForArrow == Define.KeySetting.Normal) {
                if (keyCode == KeyCode.UpArrow ||
                    keyCode == KeyCode.RightArrow ||
                    keyCode == KeyCode.LeftArrow ||
                    keyCode == KeyCode.DownArrow) {
                    isCompleted = true;
                }
            }
            if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == Define.KeySetting.Normal) {
                if (keyCode == KeyCode.A ||
                    keyCode == KeyCode.W ||
                    keyCode == KeyCode.S ||
                    keyCode == KeyCode.D) {
                    isCompleted = true;
                }
            }
            // Unsubscribing after the first success keeps later key presses from reaching this
            // handler.
            if (isCompleted) {
                RestoreConfig();
            }
        }
    }

    public void ConfigureInitialState() {
        LDrawPart lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(0, -24, 10), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        SelectionManager.Instance.addToSelection(lDrawPart);

        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
        UICamera.onKey += OnHandleKeyInput;
        KeyboardShortCutManager.current.IgnoreEvent = false;

        Tutorial_EventGuard.BlockAllWOScene();
    }

    public void RestoreConfig() {
        UICamera.onKey -= OnHandleKeyInput;
    }
}
