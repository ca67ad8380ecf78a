/*
 * Displays an update prompt with Update now and Not now choices, calls onSubmit or onCancel to
 * match and then closes. Instantiate loads the prefab, sets optional texts, parents it under
 * PanelForOverlay and restricts dragging. Setting Text also resizes the window to fit the message.
 * Start wires the two buttons, with the title Close button acting as Not now, and OnDestroy
 * reverses the popup tag and shadow.
 */
using UnityEngine;

public class UpdateCancelWindow : MonoBehaviour {

    public delegate void VoidDelegate();
    /// <summary>
    /// Either callback may be null; the window still closes when its button is pressed.
    /// </summary>
    public VoidDelegate onSubmit, onCancel;


    public static UpdateCancelWindow Instantiate(string msg = "", string title = "")
    {
        GameObject uiPrefab = Instantiate(Resources.Load("UI Elements/UpdateCancelWindow")) as GameObject;
        UpdateCancelWindow window = uiPrefab.GetComponent<UpdateCancelWindow>();

        if (!string.IsNullOrEmpty(msg))
        {
            window.Text = msg;
        }
        if (!string.IsNullOrEmpty(title))
        {
            window.Title = title;
        }

        GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            uiPrefab.transform.parent = gameObjectForOverlay.transform;
        }
        uiPrefab.transform.localScale = Vector3.one;
        uiPrefab.transform.localPosition = Vector3.zero;

        UIDragObject drag = uiPrefab.GetComponent<UIDragObject>();
        drag.restrictWithinPanel = true;
        drag.contentRect = uiPrefab.GetComponent<UIWidget>();
        drag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return window;
    }

    public string Title
    {
        set
        {
            transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
        }
    }
    /// <summary>
    /// Resizes through adjustHeight after every assignment, so the height follows the latest
    /// message.
    /// </summary>
    public string Text
    {
        set
        {
            transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
            adjustHeight();
        }
    }
    public string CancelText
    {
        set
        {
            transform.Find("Panel").Find("Not now").Find("Label").GetComponent<UILabel>().text = value;
        }
    }
    public string UpdateNowText
    {
        set
        {
            transform.Find("Panel").Find("Update now").Find("Label").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Estimates wrapped lines at 45 characters each. A 100-character message gives ceil(2.22) = 3
    /// lines, which moves the label's bottom anchor to -60 - 42 = -102 and sets the window height
    /// to 120 + 42 + 10 = 172. An empty message gives 0 lines and a height of 130.
    /// </summary>
    void adjustHeight()
    {
        UILabel label = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
        label.maxLineCount = (int)Mathf.Ceil((label.text.Length / 45f));         //manual label multiline

        label.bottomAnchor.absolute = -60 - label.maxLineCount * 14;
        GetComponent<UIWidget>().height = 120 + label.maxLineCount * 14 + 10;

        // Asks components on this object to recompute their anchors so the new label anchor and
        // height take effect.
        SendMessage("UpdateAnchors");
    }

    void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit();
        }
        Destroy(gameObject);
    }
    void OnClickCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        Destroy(gameObject);
    }
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(transform.Find("Panel").Find("Update now").GetComponent<UIButton>().onClick, OnClickOkay);
        EventDelegate.Add(transform.Find("Panel").Find("Not now").GetComponent<UIButton>().onClick, OnClickCancel);
        // Closing from the title bar is reported as a cancel.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnClickCancel();
        };
        PanelForOverlay.ShowShadow();
    }
}
