/*
 * A toggle button for the paint bucket tool. IsActive keeps the shared ToolMode preference in step
 * with the button, and a tool mode change made elsewhere turns the button off. Setters and clicks
 * only raise mUpdateState, and Update then applies the button look and cursor once per frame.
 */
using UnityEngine;

public class PaintBucket : MonoBehaviour
{
    public static PaintBucket current;

    private SBButtonColor buttonColor;
    private bool isActive = false;
    public bool IsActive
    {
        get => isActive;
        set
        {
            // Assigning the same value again returns early, so ToolMode is not rewritten.
            if (isActive == value)
                return;
            isActive = value;

            mUpdateState = true;
            if (isActive)
            {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.PaintBucket;
            }
            else
            {
                // Falls back to Select only while the paint bucket still owns ToolMode, so a tool
                // chosen in the meantime is kept.
                if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.PaintBucket)
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    public Texture2D mouseCursorTexture;

    public void updateCursor()
    {
        mUpdateState = true;
    }

    private void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
    }

    void Start()
    {
        getComponents();

        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleChangedToolMode;
        current = this;
    }

    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleChangedToolMode;

        if (MouseCursorManager.Current != null)
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }

    void HandleChangedToolMode(ToolModeT changedToolMode)
    {
        // Reacts only to other tools being chosen; turning off then leaves the new mode alone,
        // because ToolMode is no longer PaintBucket.
        if (changedToolMode != ToolModeT.PaintBucket)
            IsActive = false;
    }

    void OnClick()
    {
        // The eye dropper is turned off first so the two tools are never on together; the
        // selection is cleared only when the bucket is about to turn on.
        EyeDropper.current.IsActive = false;
        if (!isActive) SelectionManager.Instance.clearSelection();

        IsActive = !IsActive;
        mUpdateState = true;
    }

    void updateState()
    {
        if (isActive)
        {
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }

            buttonColor.SetState(SBButtonColor.State.Pressed);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal);
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    bool mUpdateState;

    void Update()
    {
        if (mUpdateState)
        {
            updateState();
            mUpdateState = false;
        }
    }
}
