/*
 * Join tab: lists hosts found by discovery, lets the user pick one or type a host id and password,
 * then verifies and connects through CollaborationManager.current. Discovery results arrive
 * through the static OnFoundHost event, which only sets a flag. Update rebuilds the list on the
 * next frame, so many reports within one frame cause a single rebuild. Verification errors keep
 * the tab open with a warning, while a connection attempt reports through onSuccessJoin or
 * onFailJoin and then raises onClose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildTogetherTabBar_Join : MonoBehaviour
{
    public delegate void VoidDelegate();

    public delegate void StringDelegate(string hostInfo);

    public delegate void String2Delegate(string hostInfo, string pwd);

    public VoidDelegate onClose;

    public StringDelegate onSuccessJoin;
    public String2Delegate onFailJoin;

    public UIInput hostTextInput;
    public UIButton joinButton;
    public UIButton cancelButton;

    public UIFlow flowlayout;
    public GameObject hostItemPref;

    public UILabel m_Label_Warning;
    public UIInput m_Input_Password;
    public SBTabControl m_TabControl_Type;
    public SBButtonColor m_ButtonColor_HostId;

    void Start()
    {
        initEventHandler();
    }

    void Update()
    {
        // The flag is cleared before rebuilding, so a host found during the rebuild schedules
        // another pass.
        if (IsNeedUpdateHostList)
        {
            IsNeedUpdateHostList = false;
            UpdateHostList();
        }
    }

    void OnDestroy()
    {
        
        // Removes this instance from the static event; otherwise the event would keep calling into
        // a destroyed component.
        CollaborationManager.OnFoundHost -= OnDiscoveredHost;
        
    }

    /// <summary>
    /// Each time the tab becomes visible, it restarts discovery and schedules a list refresh. The
    /// relay's online state sets the host-id button colour and enables or disables the collider of
    /// the second tab button, so that tab cannot be clicked while the relay is offline.
    /// </summary>
    void OnEnable()
    {
        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.DiscoverHost();
        }

        IsNeedUpdateHostList = true;
        var state = CollaborationManager.current.IsRelayServiceOnline;
        m_ButtonColor_HostId.SetState(state ? SBButtonColor.State.Normal : SBButtonColor.State.Disabled, false);
        m_TabControl_Type.m_tabButtonList[1].GetComponent<BoxCollider>().enabled = state;
    }

    void initEventHandler()
    {
        EventDelegate.Add(joinButton.onClick, OnClickJoin);
        EventDelegate.Add(cancelButton.onClick, OnCancel);
        EventDelegate.Add(hostTextInput.onSubmit, OnClickJoin);
        
        CollaborationManager.OnFoundHost += OnDiscoveredHost;
        
        m_TabControl_Type.onActived += HandleTabControl;
    }
    
    bool IsNeedUpdateHostList { get; set; }
    
    void OnDiscoveredHost()
    {
        IsNeedUpdateHostList = true;
    }

    void HandleTabControl(int index)
    {
        // Only tab 0 reruns discovery, but switching to any tab hides the warning.
        if (index == 0 && CollaborationManager.current != null)
        {
            CollaborationManager.current.DiscoverHost();
        }
        m_Label_Warning.gameObject.SetActive(false);
    }

    void OnClickJoin()
    {
        string hostId = this.hostTextInput.value;
        string hostPwd = this.m_Input_Password.value;
        // VerifyHost results: -1 means no session, -2 means a wrong id or password, and any other
        // negative value shows the warning with whatever text it last had. Zero or more moves on
        // to SetupClient.
        int result = CollaborationManager.current.VerifyHost(hostId, hostPwd);
        switch (result)
        {
            case -1:
                m_Label_Warning.text = "*No session exists under the host id you entered.";
                m_Label_Warning.gameObject.SetActive(true);
                return;
            case -2:
                m_Label_Warning.text = "*Failed to join. Please check the host ID and password info.";
                m_Label_Warning.gameObject.SetActive(true);
                return;
            default:
                if (result < 0)
                {
                    m_Label_Warning.gameObject.SetActive(true);
                    return;
                }
                break;
        }
        if (CollaborationManager.current.SetupClient(hostId, hostPwd))
        {
            if (this.onSuccessJoin != null)
            {
                this.onSuccessJoin(hostId);
            }
        }
        else
        {
            // A failed connection raises onFailJoin with both the id and the password that were
            // tried.
            onFailJoin(hostId, hostPwd);
        }

        // The tab closes after a connection attempt, whether it succeeded or failed.
        if (this.onClose != null)
        {
            this.onClose();
        }        
    }

    void OnCancel()
    {
        if (this.onClose != null)
        {
            this.onClose();
        }
    }

    /// <summary>
    /// Reconciles the list with the host names in LocalHostNameToInfoDic. Widgets whose name is not
    /// a key are destroyed, and matched names are struck from the list so only new hosts remain to
    /// be added. Example: keys {A, B} and widgets A and C give C destroyed, A kept and B added.
    /// </summary>
    void UpdateHostList()
    {
        var inviteHostIdToInfoList = new List<string>(CollaborationManager.current.LocalHostNameToInfoDic.Keys);
        
        var widgetList = this.flowlayout.GetChildList();
        
        // widgetList is fetched before the loop, so destroying children inside it does not shift
        // the indices being walked.
        for (int i = 0; i < widgetList.Count; i++)
        {
            if (inviteHostIdToInfoList.Contains(widgetList[i].name) == false)
            {
                DestroyImmediate(widgetList[i].gameObject);
            }
            else
            {
                inviteHostIdToInfoList.Remove(widgetList[i].name);
            }
        }

        foreach (string inviteHostIdName in inviteHostIdToInfoList)
        {
            GameObject localBldPalletItemObj = GameObject.Instantiate(hostItemPref);
            localBldPalletItemObj.GetComponent<SBMenuItem>().onClickItem += HandleOnClickHostItem;
            localBldPalletItemObj.GetComponent<SBMenuItem_Style3>().MainText = inviteHostIdName;
            // An item starts out selected when its host name equals the typed host id.
            localBldPalletItemObj.GetComponent<SBMenuItem_Style3>().IsSelecting = inviteHostIdName.Equals(hostTextInput.value);
            flowlayout.AddChild(localBldPalletItemObj.transform);

            localBldPalletItemObj.transform.localScale = Vector3.one;
            localBldPalletItemObj.transform.localPosition = Vector3.zero;
        }

        // Lays out the list once, after all removals and additions.
        flowlayout.Reposition();
    }

    /// <summary>
    /// Copies the clicked host into the id field and schedules a rebuild, so the new items'
    /// selection is set against the new id.
    /// </summary>
    private void HandleOnClickHostItem(SBMenuItem item)
    {
        hostTextInput.Set(item.OriginalText);
        IsNeedUpdateHostList = true;
    }
}
