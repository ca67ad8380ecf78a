/*
 * Runs the collaboration chat window. It holds a scrolling list of session builders, a scrolling
 * message list, and an input whose text goes to CollaborationManager. Start caches children, wires
 * events, publishes current, fills the builder list, positions the window, focuses the input and
 * replays chatMsgList. The close button only deactivates the window and shows the icon again,
 * while a closed collaboration destroys it. OnDestroy removes the same handlers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ChatWindow : MonoBehaviour
{
    /// <summary>
    /// Holds the box colliders under the panel, including those under the title, which is itself
    /// under the panel and so is added twice. They are switched off while a brick is dragged.
    /// </summary>
    List<BoxCollider> childColliderList = new List<BoxCollider>();

    #region Logic


    #region Static Variables
    public static ChatWindow current;
    #endregion


    #region Static Functions

    /// <summary>
    /// The title becomes a drag handle that keeps the window inside the first UI root's panel.
    /// </summary>
    public static ChatWindow Instantiate()
    {
        GameObject gameObj = Instantiate(Resources.Load("UI Elements/ChatWindow")) as GameObject;
        ChatWindow script = gameObj.GetComponent<ChatWindow>();

        gameObj.transform.localScale = Vector3.one;


        UIDragObject dragScript = gameObj.transform.Find("Panel").transform.Find("Title").GetComponent<UIDragObject>();
        dragScript.restrictWithinPanel = true;
        dragScript.contentRect = gameObj.GetComponent<UIWidget>();
        dragScript.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();


        return script;
    }

    #endregion


    #region Member Variables

    Transform titleTrs = null;
    // Builder List
    Transform builderListTrs = null;
    UIScrollView builderListScrollView = null;
    UIFlow builderListFlowLayout = null;

    // Chat Message Area
    UIScrollView chatAreaScrollView = null;

    // Chat Input Area
    UIInput chatInputField = null;

    UIFlow chatAreaFlowLayout = null;

    public SBButton m_Button_Send;
    #endregion






    #region Methods

    /// <summary>
    /// Rebuilds the list from scratch. Old entries are destroyed immediately rather than at the end
    /// of the frame, so they are gone before Reposition. Then one Builder is added per id, with
    /// that client's colour and name, and the scroll bar returns to the start.
    /// </summary>
    void handleChangesOfBuilders()
    {
        foreach (Transform itemTrs in builderListFlowLayout.GetChildList
        ())
        {
            builderListFlowLayout.RemoveChild(itemTrs);
            DestroyImmediate(itemTrs.gameObject);
        }

        foreach (string id in CollaborationManager.current.idToBuilderNameDic.Keys)
        {
            Builder builder = Builder.Instantiate();
            builderListFlowLayout.AddChild(builder.transform
            );
            builder.transform.localScale = Vector3.one;
            builder.transform.localPosition = Vector3.zero;
            builder.BuilderColor = CollaborationManager.current.getColorForClientByID(id);
            builder.BuilderName = CollaborationManager.current.idToBuilderNameDic[id];
            builder.updateSize();
        }

        builderListFlowLayout.Reposition();

        builderListScrollView.horizontalScrollBar.value = 0;
        builderListScrollView.horizontalScrollBar.ForceUpdate();
    }

    void OnSubmitChat()
    {
        CollaborationManager.current.sendChatMessage(chatInputField.value);
        chatInputField.value = "";
    }

    void handleCloseCollaboration()
    {
        Destroy(gameObject);
    }

    void handleReceiveChatMsg(Collaboration_Chat msg)
    {
        addAMessage(msg);
    }

    /// <summary>
    /// The header carries the local time when the entry is added, so replayed history shows the
    /// replay time. After sizing to the window width minus 32, the scroll bar is set to 1 so the
    /// newest message is visible.
    /// </summary>
    void addAMessage(Collaboration_Chat msg)
    {
        ChatMsg chatMsg = ChatMsg.Instantiate();
        chatAreaFlowLayout.AddChild(chatMsg.transform);
        chatMsg.transform.localScale = Vector3.one;
        chatMsg.transform.localPosition = Vector3.zero;
        chatMsg.Header = msg.builderName + "(" + System.DateTime.Now.ToString("h:mm:ss tt")+")";
        chatMsg.Msg = msg.chatString;

        chatMsg.updateSize(GetComponent<UIWidget>().width - 32);

        chatAreaFlowLayout.Reposition();
        chatAreaScrollView.UpdatePosition();
        chatAreaScrollView.verticalScrollBar.value = 1;
        chatAreaScrollView.verticalScrollBar.ForceUpdate();

    }

    public void setFocus()
    {
        chatInputField.isSelected = true;
    }

    void initReceivedMessages()
    {
        foreach (Collaboration_Chat msg in CollaborationManager.current.chatMsgList)
        {
            addAMessage(msg);
        }
    }

    /// <summary>
    /// The window is 300 wide with its right edge 10 left of the right panel, and its bottom 390
    /// below the root top. That gives a height of 300 on macOS (top -90) and 270 elsewhere (top
    /// -120).
    /// </summary>
    void resetPosition()
    {
        UIWidget widget = gameObject.GetComponent<UIWidget>();
        widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;


        widget.SetAnchor(UIRoot.list[0].transform);
        widget.rightAnchor.Set(1, -(Preferences.Instance.LayoutInfo.RightWidth + 10));
        widget.leftAnchor.Set(1, widget.rightAnchor.absolute - 300);

        if (Application.platform == RuntimePlatform.OSXEditor ||
           Application.platform == RuntimePlatform.OSXPlayer)
        {
            widget.topAnchor.Set(1, -90);
        }
        else
        {
            widget.topAnchor.Set(1, -120);

        }

        widget.bottomAnchor.Set(1, -390);
        widget.ResetAndUpdateAnchors();

    }

    bool IsNeedUpdateSize { get; set; }

    /// <summary>
    /// Only raises the flag; the resize runs once in the next Update.
    /// </summary>
    private void UpdateAnchors()
    {
        IsNeedUpdateSize = true;
    }

    void OnHandlePostDraggingStateChanged()
    {
        foreach (BoxCollider collider in childColliderList)
        {
            collider.enabled = !SelectionManager.Instance.IsOnDraggingBrick;
        }
    }


    /// <summary>
    /// Children are found by fixed names, so a renamed prefab child makes Find return null and the
    /// following call throw.
    /// </summary>
    void getChildComponents()
    {
        Transform panelTrs = transform.Find("Panel");
        titleTrs = panelTrs.Find("Title");

        //Builder List Area
        builderListTrs = panelTrs.Find("BuilderList");
        builderListScrollView = builderListTrs.Find("Scroll View").GetComponent<UIScrollView>();
        builderListFlowLayout = builderListScrollView.transform.Find("FlowLayout").GetComponent<UIFlow>();


        //Chat Message Area
        chatAreaScrollView = panelTrs.Find("ChatMessageArea").Find("Scroll View").GetComponent<UIScrollView>();

        //Chat Input Area
        chatInputField = panelTrs.Find("MessageInputArea").GetComponent<UIInput>();

        chatAreaFlowLayout = chatAreaScrollView.transform.Find("FlowLayout").GetComponent<UIFlow>();

        // Add Drag Events
        childColliderList.AddRange(panelTrs.GetComponentsInChildren<BoxCollider>());
        childColliderList.AddRange(titleTrs.GetComponentsInChildren<BoxCollider>());
    }



    void initEventHandler()
    {
        // Deactivating keeps the messages; ChatPopUpIcon.current must exist here.
        EventDelegate.Add(titleTrs.Find("Close").GetComponent<SBButton>().onClick, () =>
        {
            this.gameObject.SetActive(false);
            ChatPopUpIcon.current.setHide(false);
        });


        EventDelegate.Add(chatInputField.onSubmit, OnSubmitChat);

        EventDelegate.Add(m_Button_Send.onClick, OnSubmitChat);

        transform.Find("Panel").Find("ChatMessageArea").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            setFocus();
        };

        // The input label grows with its text. Its top offset is its height but at least 24, so a
        // 40-pixel text gives 40 and an 18-pixel line gives 24.
        EventDelegate.Add(chatInputField.onChange, () =>
        {
            UILabel label = chatInputField.transform.Find("Panel").Find("Label").GetComponent<UILabel>();
            label.overflowMethod = UILabel.Overflow.ResizeHeight;
            label.ProcessText();
            label.topAnchor.absolute = Math.Max(label.height, 24);
            label.bottomAnchor.absolute = 0;
            label.UpdateAnchors();
        });


        CollaborationManager.current.onJoinOrLeaveBuilder += handleChangesOfBuilders;
        CollaborationManager.current.onClosed += handleCloseCollaboration;
        CollaborationManager.current.OnReceiveChatMsg += handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += resetPosition;


        SelectionManager.Instance.onPostChangeDraggingState += OnHandlePostDraggingStateChanged;

    }


    #endregion

    #region Untiy Methods
    // Use this for initialization
    void Start()
    {
        getChildComponents();
        initEventHandler();

        current = this;
        handleChangesOfBuilders();
        resetPosition();
        setFocus();
        // Replayed after resetPosition, so each message is sized against the anchored width.
        initReceivedMessages();



    }

 
    void OnDestroy()
    {
        current = null;
        CollaborationManager.current.onJoinOrLeaveBuilder -= handleChangesOfBuilders;
        CollaborationManager.current.onClosed -= handleCloseCollaboration;
        CollaborationManager.current.OnReceiveChatMsg -= handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= resetPosition;

        SelectionManager.Instance.onPostChangeDraggingState -= OnHandlePostDraggingStateChanged;

    }

    // Update is called once per frame
    void Update()
    {
        if (IsNeedUpdateSize)
        {
            IsNeedUpdateSize = false;

            // This width is 20 less than the window, while addAMessage uses 32.
            int msgWidth = transform.
            GetComponent<UIWidget>().width - 20;

            foreach (Transform trs in chatAreaFlowLayout.GetChildList()
            )
            {
                if (trs.GetComponent<ChatMsg>() != null)
                {
                    trs.GetComponent<ChatMsg>().updateSize(msgWidth);
                }
            }
        }
    }
    #endregion


    #endregion

}
