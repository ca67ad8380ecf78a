/*
 * Shows a draggable pop-up loaded from the "UI Elements/BecomeAHostSuccessMessage" resource and
 * keeps at most one live instance in the static current field. While the dialog exists, it adds
 * the "PopUpDialog" tag to UICamera's event filter and shows the overlay shadow. Closing it
 * through the title close button or the Okay button destroys it, and OnDestroy then removes the
 * tag and hides the shadow.
 */
using UnityEngine;

public class BecomeAHostSuccessMessage : MonoBehaviour
{
    public static BecomeAHostSuccessMessage current;

    public static BecomeAHostSuccessMessage Instantiate(string hostAddress)
    {
        // A live dialog is returned as it is. After it is destroyed, Unity's overloaded comparison
        // treats current as null, so the next call builds a fresh one.
        if (current != null)
        {
            return current;
        }

        GameObject paniceObject = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/BecomeAHostSuccessMessage"));

        BecomeAHostSuccessMessage returnDialog = paniceObject.GetComponent<BecomeAHostSuccessMessage>();

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");

        // If no PanelForOverlay object is found, parenting is skipped, and the scale and position
        // below apply to the object's own root transform.
        if (panelForOverlay != null)
        {
            paniceObject.transform.SetParent(panelForOverlay.transform);
        }

        paniceObject.transform.localScale = Vector3.one;
        paniceObject.transform.localPosition = Vector3.zero;


        // Dragging is confined to the panel of the first UIRoot, with the dialog's own widget as
        // the dragged bounds.
        UIDragObject dragObject = paniceObject.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = paniceObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = returnDialog;

        return returnDialog;
    }

    void OnClickClose()
    {
        Destroy(this.gameObject);
    }

    void initEventHandler()
    {
        this.transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnClickClose(); };
        EventDelegate.Add(this.transform.Find("Okay").GetComponent<UIButton>().onClick, OnClickClose);
    }

    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        initEventHandler();
        PanelForOverlay.ShowShadow();
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

}
