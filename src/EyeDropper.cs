/*
 * Turns the eyedropper tool on and off from its button. The IsActive setter keeps Preferences'
 * ToolMode in step. HandleChangedToolMode turns the tool off when another mode is chosen
 * elsewhere. Button and cursor changes are not made in place: they set mUpdateState, and Update
 * applies them once per frame.
 */
using UnityEngine;
using StudioDataModel = Studio.DataModel;
using DataTypes = Studio.DataModel.Preferences.DataTypes;
using StudioConstants = Studio.Connectivity.Constants;

/// <summary>
/// Eye dropper tool
/// </summary>
public class EyeDropper : MonoBehaviour
{
    public static EyeDropper current;

    private SBButtonColor buttonColor;
    private bool isActive = false;
    public bool IsActive
    {
        get { return isActive; }
        set
        {
            // Returning early on an unchanged value stops a loop. Setting ToolMode to Select
            // raises onChangedToolMode, which sets IsActive to false again and ends here.
            if(isActive == value)
            {
                return;
            }
            isActive = value;

            mUpdateState = true;

            if (isActive)
            {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.EyeDropper;
            }
            else if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.EyeDropper)
            {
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

    private void Start()
    {
        getComponents();

        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleChangedToolMode;
        current = this;
    }

    private void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleChangedToolMode;
        if(MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void HandleChangedToolMode(ToolModeT changedToolMode)
    {
        if(changedToolMode != ToolModeT.EyeDropper)
            IsActive = false;
    }

    private void OnClick()
    {
        // Turns the paint bucket off first, and clears the selection only when the eyedropper is
        // being turned on.
        PaintBucket.current.IsActive = false;
        if(!isActive)
        {
            SelectionManager.Instance.clearSelection();
        }
        IsActive = !IsActive;

        mUpdateState = true;
    }
    
    private bool mUpdateState = false;

    private void updateState()
    {
        if(isActive)
        {
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }
            // While the tool is active, the button is held in its Pressed look.
            buttonColor.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void Update()
    {
        if(mUpdateState)
        {
            updateState();
            mUpdateState = false;
        }
    }

}
