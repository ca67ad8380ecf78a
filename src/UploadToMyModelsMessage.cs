/*
 * Shows a single success notice after a model upload, with a button that opens the model's edit
 * link and a title Close button that dismisses it. Instantiate returns the live instance if one
 * exists. Otherwise it loads the prefab, parents it under PanelForOverlay, restricts dragging and
 * records it in the static current, which OnDestroy clears. Initialize fills in the message and
 * link and may run before Start, so the message setter fetches the label itself when needed. Start
 * resolves the link handler from the project container and pairs its popup tag and shadow with
 * OnDestroy.
 */
using Studio.UI.Handler;
using UnityEngine;
using Zenject;


public class UploadToMyModelsMessage : MonoBehaviour
{
    public delegate void VoidDelegate();
    public VoidDelegate onGoView;

    private UILabel label;
    private UIButton goViewButton;
    private UIButton dismissButton;


    /// <summary>
    /// Wraps the name in quotes inside a fixed sentence and resizes the window to the resulting
    /// text.
    /// </summary>
    private string ModelName
    {
        set
        {
            if (label == null)
            {
                getComponents();
            }

            label.text = "\"" + value + "\" was successfully uploaded to My Studio.";

            adjustHeight();
        }
    }
    
    private string EditModelURL { get; set; }

    public void Initialize(string modelName, string editModelURL)
    {
        ModelName = modelName;
        EditModelURL = editModelURL;
    }

    /// <summary>
    /// Uses 45 characters per line: a 90-character message gives 2 lines, an anchor of -60 - 28 =
    /// -88 and a window height of 120 + 28 = 148.
    /// </summary>
    private void adjustHeight()
    {
        UILabel label = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
        label.maxLineCount = (int)Mathf.Ceil((label.text.Length / 45f)); //manual label multiline

        label.bottomAnchor.absolute = -60 - label.maxLineCount * 14;
        GetComponent<UIWidget>().height = 120 + label.maxLineCount * 14;

        SendMessage("UpdateAnchors");
    }

    private ILinkHandler _linkHandler;

    /// <summary>
    /// Opens the URL given to Initialize; _linkHandler is assigned in Start, so this needs Start to
    /// have run.
    /// </summary>
    private void OnGoView()
    {
        _linkHandler.OpenLink(EditModelURL);
        Destroy(gameObject);
    }

    private void OnDismiss()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        current = null;
        PanelForOverlay.HideShadow();
    }

    /// <summary>
    /// Caches the message label and the Okay button, which serves as the view-link button.
    /// </summary>
    private void getComponents()
    {
        Transform panel = transform.Find("Panel");

        label = panel.Find("Msg").GetComponent<UILabel>();
        goViewButton = panel.Find("Okay").GetComponent<UIButton>();
    }


    public static UploadToMyModelsMessage Instantiate()
    {
        // Reuses the live notice instead of creating another one.
        if (current != null) return current;

        GameObject uiPrefab = Instantiate(Resources.Load("UI Elements/UploadToMyBaseplateMessage")) as GameObject;
        UploadToMyModelsMessage message = uiPrefab.GetComponent<UploadToMyModelsMessage>();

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

        current = message;

        return message;
    }

    private void initEventHandler()
    {
        EventDelegate.Add(goViewButton.onClick, OnGoView);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick +=
            delegate(GameObject obj) { OnDismiss(); };
    }

    private void Start()
    {
        getComponents();

        initEventHandler();
        // Resolves the link handler from Zenject's project container rather than through
        // injection.
        _linkHandler = ProjectContext.Instance.Container.Resolve<ILinkHandler>();
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }

    public static UploadToMyModelsMessage current;
}
