/*
 * A draggable three-way save prompt. Yes calls onSubmit(true) and Don't Save calls
 * onSubmit(false). Cancel, the title bar close button, Escape and C call onCancel(false). Each
 * path then destroys the dialog. Start wires the buttons, adds the "PopUpMessage" event filter
 * tag, shows the overlay shadow and subscribes to the key events of whichever shortcut manager has
 * a current instance. OnDestroy undoes these steps.
 */
using UnityEngine;

public class SaveNoCancelMessageDialog : MonoBehaviour {

    /// <summary>
    /// Both callbacks share this one-bool signature, and onCancel always receives false.
    /// </summary>
    public delegate void BoolDelegator(bool result);
    public BoolDelegator onCancel;
    public BoolDelegator onSubmit;

    public string Text
    {
        set { this.transform.Find("descriptionLabel").GetComponent<UILabel>().text = value; }
    }

    public static SaveNoCancelMessageDialog Instantiate()
    {
        GameObject instance = Instantiate(Resources.Load("UI Elements/SaveNoCancelMessageDialog")) as GameObject;
        SaveNoCancelMessageDialog dialog = instance.GetComponent<SaveNoCancelMessageDialog>();
        // If no overlay panel is found, the dialog stays at the scene root, but its scale and
        // position are still reset.
        GameObject panelForOverlay = GameObject.Find("PanelForOverlayDepth1");
        if (panelForOverlay != null)
        {
            instance.transform.SetParent(panelForOverlay.transform);
        }
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = instance.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = instance.GetComponent<UIWidget>();
        // Dragging is kept inside the panel of the first UI root.
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return dialog;
    }

    void OnClickYes()
    {
        if (onSubmit != null)
        {
            onSubmit(true);
        }
        Destroy(gameObject);
    }

    void OnClickNo()
    {
        if (onSubmit != null)
        {
            onSubmit(false);
        }
        Destroy(gameObject);
    }

    void OnClickCancel()
    {
        if (onCancel != null)
        {
            onCancel(false);
        }
        Destroy(gameObject);
    }

    void Start()
    {
        EventDelegate.Add(this.transform.Find("Yes").GetComponent<UIButton>().onClick, OnClickYes);
        EventDelegate.Add(this.transform.Find("Don't Save").GetComponent<UIButton>().onClick, OnClickNo);
        EventDelegate.Add(this.transform.Find("Cancel").GetComponent<UIButton>().onClick, OnClickCancel);

        this.transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            OnClickCancel();
        };

        // add filtering tag
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        PanelForOverlay.ShowShadow();

        // Only one manager is subscribed; KeyboardShortCutManager takes precedence when both have
        // a current instance.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey += HandleOnKey;
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }
    }

    private void HandleOnKey(KeyCode keyCode)
    {
        // The key is marked handled on KeyboardShortCutManager before any filtering, even when the
        // handler was attached to Ins_KeyboardShortCutManager. Modifier combinations and unmapped
        // keys are flagged as handled too.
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
            case KeyCode.Escape:
            case KeyCode.C:
                OnClickCancel();
                break;
            case KeyCode.N:
                OnClickNo();
                break;
            case KeyCode.S:
                OnClickYes();
                break;
            default:
                return;
        }
    }

    // on Destroy
    void OnDestroy()
    {
        // remove filtering tag
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");

        PanelForOverlay.HideShadow();

        // Removal repeats the choice of manager made in Start. A new delegate wrapping the same
        // method and target compares equal, so it removes the handler added there.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey -= new KeyboardShortCutManager.KeyCodeDelegate(HandleOnKey);
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey -= new Ins_KeyboardShortCutManager.KeyCodeDelegate(HandleOnKey);
        }
    }
}
