/*
 * Hosts the host and join tabs of the collaboration dialog and forwards their outcomes. Start
 * wires each tab's close event to OnClose and re-raises the tab's success and failure events
 * through this dialog's own delegates, so a caller subscribes only on the object Instantiate
 * returns. The relaying lambdas read those delegates when a tab fires, not when Start runs.
 * Handlers assigned after Instantiate are therefore still reached.
 */
using PriviNex;
using UnityEngine;

public class BuildTogetherDialog : MonoBehaviour
{
    public static BuildTogetherDialog Instantiate()
    {
        GameObject paniceObject = (GameObject)Instantiate(Resources.Load("UI Elements/BuildTogetherDialog"));
        paniceObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

        paniceObject.transform.localScale = Vector3.one;
        paniceObject.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = paniceObject.transform.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = paniceObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return paniceObject.GetComponent<BuildTogetherDialog>();
    }

    void initEventListener()
    {
        UIButton closeBtn = this.transform.Find("Title").Find("Close").GetComponent<UIButton>();
        // Both tabs and the title close button lead to OnClose, so a finished host or join attempt
        // also removes the whole dialog.
        closeBtn.onClick.Add(new EventDelegate(this.OnClose));

        BuildTogetherTabBar_Host hostTabBar = this.transform.Find("Contents").Find("Content_Host").GetComponent<BuildTogetherTabBar_Host>();
        hostTabBar.onClose += OnClose;
        hostTabBar.onFailHost += (string hostId) =>
        {
            if (onFailHost != null)
            {
                onFailHost(hostId);
            }
        };
        hostTabBar.onSuccessHost += (string hostId) =>
        {
            if (onSuccessHost != null)
            {
                onSuccessHost(hostId);
            }
        };

        BuildTogetherTabBar_Join joinTabBar = this.transform.Find("Contents").Find("Content_Join").GetComponent<BuildTogetherTabBar_Join>();
        joinTabBar.onClose += OnClose;
        // The join failure carries the password that was tried, along with the host id.
        joinTabBar.onFailJoin += (string hostId, string pwd) =>
        {
            if (onFailJoin != null)
            {
                onFailJoin(hostId, pwd);
            }
        };
        joinTabBar.onSuccessJoin += (string hostId) =>
        {
            if (onSuccessJoin != null)
            {
                onSuccessJoin(hostId);
            }
        };
    }

    void Start()
    {
        this.initEventListener();
    }

    public delegate void VoidDelegate();
    public delegate void StringDelegate(string hostInfo);
    public delegate void String2Delegate(string hostInfo, string pwd);

    public StringDelegate onSuccessJoin;
    public StringDelegate onSuccessHost;
    public StringDelegate onFailHost;
    /// <summary>
    /// Unlike the other three callbacks, this one takes the host id and the password.
    /// </summary>
    public String2Delegate onFailJoin;

    /// <summary>
    /// Calls Close on the collaboration manager only when one exists and its isClosed flag is true.
    /// Destroying this object also destroys both child tabs.
    /// </summary>
    public void OnClose()
    {
        if (CollaborationManager.current != null && CollaborationManager.current.isClosed)
        {
            CollaborationManager.current.Close();
        }

        Destroy(this.gameObject);
    }

    
}
