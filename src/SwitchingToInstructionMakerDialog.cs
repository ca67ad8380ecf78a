/*
 * A single-instance confirmation shown before switching to instruction mode. Okay, Return and Y
 * call MenuHandler.Current.HandleInstMaker2 and then close the dialog. Cancel, the close button,
 * N, Escape and C just close it. The don't-show-again button toggles a stored preference. Start
 * adds the "PopUpMessage" filter tag, shows the overlay shadow and subscribes to shortcut keys,
 * and OnDestroy reverses all three.
 */
using UnityEngine;

public class SwitchingToInstructionMakerDialog : MonoBehaviour
{
    /// <summary>
    /// Current is never cleared explicitly. After Destroy, Unity's overloaded equality treats the
    /// destroyed component as null, which lets a new dialog open.
    /// </summary>
    private static SwitchingToInstructionMakerDialog Current;

    public UIButton m_Button_Cancel;
    public SBButton m_Button_Close;
    public SBButton m_Button_DontShowAgain;
    public UIButton m_Button_Okay;

    public static SwitchingToInstructionMakerDialog Instantiate()
    {
        if (Current != null)
        {
            // Callers get null while a dialog is already open and have to check for it.
            return null;
        }

        GameObject instance = (GameObject)Instantiate(Resources.Load("SwitchingInstructionModeDialog"));
        instance.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = instance.transform.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = instance.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        
        Current = instance.GetComponent<SwitchingToInstructionMakerDialog>();

        return Current;
    }

    void Start()
    {
        // add filtering tag
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        EventDelegate.Add(this.m_Button_Close.onClick, HandleCancel);
        EventDelegate.Add(this.m_Button_Okay.onClick, HandleOkay);
        EventDelegate.Add(this.m_Button_Cancel.onClick, HandleCancel);
        EventDelegate.Add(this.m_Button_DontShowAgain.onClick, HandleClickDontShowAgain);

        // The checkbox starts from the stored preference, not from a prefab default.
        this.m_Button_DontShowAgain.IsChecked = Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;

        PanelForOverlay.ShowShadow();

        KeyboardShortCutManager.onKey += HandleOnKey;
    }

    private void HandleOnKey(KeyCode keyCode)
    {
        // Every key that reaches the dialog is flagged as handled, including modifier combinations
        // and unmapped keys.
        KeyboardShortCutManager.IsKeyHandled = true;

        // If there is a modifier key, then return
        if (KeyboardShortCutManager.IsShift
          || KeyboardShortCutManager.IsCommand
          || KeyboardShortCutManager.IsCtrl
          || KeyboardShortCutManager.IsAlt)
        {
            return;
        }

        switch (keyCode)
        {
            case KeyCode.Return:
            case KeyCode.Y:
                HandleOkay();
                break;
            case KeyCode.N:
            case KeyCode.Escape:
            case KeyCode.C:
                HandleCancel();
                break;
            default:
                break;
        }
    }

    // on Destroy
    void OnDestroy()
    {
        // remove filtering tag
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");

        PanelForOverlay.HideShadow();

        KeyboardShortCutManager.onKey -= HandleOnKey;
    }

    void HandleOkay()
    {
        // Unsubscribing here stops further key events before Destroy takes effect at the end of
        // the frame; the repeat in OnDestroy then removes nothing.
        KeyboardShortCutManager.onKey -= HandleOnKey;

        MenuHandler.Current.HandleInstMaker2();
        Destroy(gameObject);
    }

    void HandleCancel()
    {
        KeyboardShortCutManager.onKey -= HandleOnKey;

        Destroy(gameObject);
    }

    void HandleClickDontShowAgain()
    {
        // Flips the stored flag and mirrors the new value onto the button.
        Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2 = !Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
        this.m_Button_DontShowAgain.IsChecked = Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
    }
}
