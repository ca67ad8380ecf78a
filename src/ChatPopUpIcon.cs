/*
 * Shows the chat icon. Clicking it opens the chat window, and it swaps to the "chat-new" sprite
 * when a message arrives while it is not hidden. Start publishes the instance as current, caches
 * the child sprite, subscribes to collaboration and layout events and positions the icon.
 * OnDestroy clears current and removes the same handlers. iconSprite must be cached before setHide
 * or a message handler runs.
 */
using UnityEngine;


public class ChatPopUpIcon : MonoBehaviour
{
    #region Logic

    #region Static Variable
    public static ChatPopUpIcon current;
    #endregion


    #region Static Function
    public static ChatPopUpIcon Instantiate()
    {
        GameObject iconObject = Instantiate(Resources.Load("UI Elements/ChatIcon")) as GameObject;
        ChatPopUpIcon script = iconObject.GetComponent<ChatPopUpIcon>();

        iconObject.transform.localScale = Vector3.one;

        return script;
    }


    #endregion

    #region Member Variables
    UISprite iconSprite = null;
    private bool isHided = false;
    #endregion

    #region Methods

    /// <summary>
    /// The second null check is needed because a freshly instantiated window sets
    /// ChatWindow.current only in its own Start. Right after Instantiate it is still null, and that
    /// Start sets the focus itself.
    /// </summary>
    private void OnClick(GameObject obj)
    {
        gameObject.SetActive(false);
        if (ChatWindow.current == null)
        {
            ChatWindow.Instantiate();
        }
        else
        {
            ChatWindow.current.gameObject.SetActive(true);
        }


        if (ChatWindow.current != null)
        {
            ChatWindow.current.setFocus();
        }
    }

    private void handleCloseCollaboration()
    {
        Destroy(gameObject);
    }
    private void handleReceiveChatMsg(Collaboration_Chat msg)
    {
        // While setHide(true) is in effect, the sprite is left unchanged.
        if (isHided == false)
        {
            iconSprite.spriteName = "chat-new";
        }
    }

    public void setHide(bool isHide)
    {
        isHided = isHide;
        if (isHided == true)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
            iconSprite.spriteName = "chat-default";
        }
    }

    private void getChildComponents()
    {
        iconSprite = transform.Find("Panel").Find("Sprite").GetComponent<UISprite>();
    }

    private void initEventHandler()
    {
        iconSprite.GetComponent<UIEventListener>().onClick += OnClick;

        CollaborationManager.current.onClosed += handleCloseCollaboration;
        CollaborationManager.current.OnReceiveChatMsg += handleReceiveChatMsg;


        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += resetPosition;

    }


    /// <summary>
    /// The icon is 32 pixels wide and its right edge sits 10 pixels left of the right panel. For
    /// example, RightWidth 250 gives right -260 and left -292. Top and bottom are 30 pixels apart
    /// and placed 30 pixels higher on macOS.
    /// </summary>
    private void resetPosition()
    {
        UIWidget widget = gameObject.GetComponent<UIWidget>();

        widget.SetAnchor(UIRoot.list[0].transform);
        widget.rightAnchor.Set(1, -(Preferences.Instance.LayoutInfo.RightWidth + 10));
        widget.leftAnchor.Set(1, widget.rightAnchor.absolute - 32);


        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            widget.topAnchor.Set(1, -100);
            widget.bottomAnchor.Set(1, -130);

        }
        else
        {
            widget.topAnchor.Set(1, -130);
            widget.bottomAnchor.Set(1, -160);

        }


        widget.ResetAndUpdateAnchors();


    }

    #endregion

    #region UnityMethods
    // Use this for initialization
    void Start()
    {
        current = this;

        getChildComponents();
        initEventHandler();
        resetPosition();

    }


    void OnDestroy()
    {
        current = null;
        CollaborationManager.current.onClosed -= handleCloseCollaboration;
        CollaborationManager.current.OnReceiveChatMsg -= handleReceiveChatMsg;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= resetPosition;
    }
    





    #endregion

    #endregion

}
