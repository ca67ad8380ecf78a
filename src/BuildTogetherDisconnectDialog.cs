/*
 * Shows whether this client is hosting or joined, along with the session's host address. It offers
 * buttons to copy the address, cancel, or go on to the disconnect confirmation. Start fills the
 * label and the address from CollaborationManager.current before wiring the buttons, so the
 * manager must exist when this dialog starts. The "PopUpDialog" filter and the overlay shadow live
 * from Start until OnDestroy.
 */
using UnityEngine;

public class BuildTogetherDisconnectDialog : MonoBehaviour
{
    private UILabel messageLabel;
    private UIInput ipAddressTextInput;

    public static BuildTogetherDisconnectDialog Instantiate()
    {
        GameObject paniceObject = (GameObject)Instantiate(Resources.Load("UI Elements/BuildTogetherDisconnectDialog"));
        paniceObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

        paniceObject.transform.localScale = Vector3.one;
        paniceObject.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = paniceObject.transform.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = paniceObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return paniceObject.GetComponent<BuildTogetherDisconnectDialog>();
    }

    void getComponents()
    {
        this.messageLabel = this.transform.Find("Text").GetComponent<UILabel>();

        // mIsServer picks the wording: hosting when this side runs the server, joined otherwise.
        if (CollaborationManager.current.mIsServer)
        {
            this.messageLabel.text = "You are currently hosting:";
        }
        else
        {
            this.messageLabel.text = "You are currently joined to:";
        }

        this.ipAddressTextInput = this.transform.Find("IPAddressInputField").GetComponent<UIInput>();
        // Copy to Clipboard reads this field, not the manager, so it copies whatever the field
        // currently holds.
        this.ipAddressTextInput.value = CollaborationManager.current.CachedHostAddress;
    }

    void initEventListener()
    {
        // As in the confirm dialog, submitButton is the "Cancel" object and cancelButton is the
        // "Disconnect" object. Each runs the handler that matches its object name.
        UIButton submitButton = this.transform.Find("Cancel").GetComponent<UIButton>();
        UIButton cancelButton = this.transform.Find("Disconnect").GetComponent<UIButton>();
        UIButton copyToClipboardButton = this.transform.Find("Copy to Clipboard").GetComponent<UIButton>();
        EventDelegate.Add(submitButton.onClick, OnCancel);
        EventDelegate.Add(cancelButton.onClick, OnDisconnect);
        EventDelegate.Add(copyToClipboardButton.onClick, OnClickCopyToClipboard);
        this.transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => { OnCancel(); };
    }

    void Start()
    {
        this.getComponents();
        this.initEventListener();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    public void OnCancel()
    {
        Destroy(this.gameObject);
    }


    /// <summary>
    /// This dialog does not touch the session. It hands over to the confirmation dialog, which
    /// performs the actual disconnect, and then removes itself.
    /// </summary>
    public void OnDisconnect()
    {
        BuildTogetherDisconnectConfirmDialog.Instantiate();
        Destroy(this.gameObject);
    }

    void OnClickCopyToClipboard()
    {
        // Copies through NGUITools.clipboard.
        NGUITools.clipboard = this.ipAddressTextInput.value;
    }
}
