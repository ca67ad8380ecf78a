/*
 * A Yes / No / close popup is created from a prefab by the static Instantiate and hung under an
 * overlay panel. Start wires its buttons, close icon and keyboard keys, adds the "PopUpMessage"
 * tag filter and shows the overlay shadow. Each choice calls onSubmit(true), onSubmit(false) or
 * onCancel and then destroys the window. OnDestroy removes what Start registered.
 */
using UnityEngine;

public class Ins_ExportingSuccessWindow : MonoBehaviour
{

    public delegate void VoidDelegate();
    public delegate void BoolDelegate(bool value);

    public VoidDelegate onCancel;
    public BoolDelegate onSubmit;

    /// <summary>
    /// An overlayIndex of 0 selects "PanelForOverlay"; any other value, such as 1 or -1, selects
    /// "PanelForOverlayDepth1".
    /// </summary>
    public static Ins_ExportingSuccessWindow Instantiate(int overlayIndex = 0)
    {
        GameObject go = GameObject.Instantiate(Resources.Load("UI Elements/InstructionMaker/Ins_ExportingSuccessWindow")) as GameObject;
        var script = go.GetComponent<Ins_ExportingSuccessWindow>();

        GameObject parentGO = null;
        if (overlayIndex == 0)
        {
            parentGO = GameObject.Find("PanelForOverlay");
        }
        else
        {
            parentGO = GameObject.Find("PanelForOverlayDepth1");
        }
        // If the chosen overlay panel does not exist, the window stays unparented and keeps its
        // prefab panel depth.
        if (parentGO != null)
        {
            go.transform.SetParent(parentGO.transform);
        }
        // These are reset after SetParent so the window sits at the parent's origin at unit scale,
        // whatever the prefab transform held.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        // Dragging is clamped inside the panel of the first entry in UIRoot.list, with the
        // window's own widget as the dragged bounds.
        UIDragObject dragObject = go.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = go.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        UIPanel panel = go.transform.Find("Panel").GetComponent<UIPanel>();
        if (parentGO != null)
        {
            // Two above the overlay panel's depth keeps the window drawn over it; an overlay at
            // depth 10 gives 12.
            panel.depth = parentGO.GetComponent<UIPanel>().depth + 2;
        }
        return script;
    }
    /// <summary>
    /// The callback runs before Destroy, so the handler still sees a live window.
    /// </summary>
    void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit(true);
        }
        GameObject.Destroy(gameObject);
    }
    void OnClickNo()
    {
        if (onSubmit != null)
        {
            onSubmit(false);
        }
        GameObject.Destroy(gameObject);
    }

    void OnClickCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        GameObject.Destroy(gameObject);
    }
    /// <summary>
    /// Pairs with Start: the tag filter, the shadow and both keyboard subscriptions are undone,
    /// including the manager that was never subscribed.
    /// </summary>
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();

        KeyboardShortCutManager.onKey -= HandleOnKey;
        Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
    }
    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        UIButton okBtn = transform.Find("Panel").Find("Yes").GetComponent<UIButton>();
        UIButton noBtn = transform.Find("Panel").Find("No").GetComponent<UIButton>();
        EventDelegate.Add(okBtn.onClick, OnClickOkay);
        EventDelegate.Add(noBtn.onClick, OnClickNo);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            OnClickCancel();
        };
        PanelForOverlay.ShowShadow();

        // Only one manager gets the handler, and KeyboardShortCutManager wins when both exist.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey += HandleOnKey;
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }
    }

    void HandleOnKey(KeyCode keyCode)
    {
        // The handled flag is set before the modifier check, so a key such as Shift+Y is flagged
        // but triggers nothing.
        KeyboardShortCutManager.IsKeyHandled = true;
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt) return;

        // Keys other than Esc, C, Y and N are ignored and leave the window open.
        switch (keyCode)
        {
            case KeyCode.Escape:        // Esc            Cancel
            case KeyCode.C:             // C              Cancel
                OnClickCancel();
                break;
            case KeyCode.Y:             // Y              YES
                OnClickOkay();
                break;
            case KeyCode.N:             // N              NO
                OnClickNo();
                break;
        }
    }
}
