/*
 * Base behaviour for one entry in a pop-up menu. init, run from Start, reads the name label and
 * shows a submenu indicator when the item has sub-items or a sub-list prefab name. Otherwise it
 * adds "..." for dialog items or shows a shortcut marker, and it greys the item out when it is
 * flagged disabled. A click goes to onClickItem and to onClickItemWithHistory as a list that
 * starts with the clicked item. Nested items add themselves through OnClickSubItemWithHistory, so
 * the list runs from the innermost item out to the outermost. mChild holds a spawned child object
 * and is destroyed when hidden or when this item is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;

[AddComponentMenu("SB/Menu Item")]
public abstract class SBMenuItem : MonoBehaviour 
{
    public delegate void SBMenuItemBoolDelegate(SBMenuItem menuItem, bool isOver);
    public delegate void SBMenuItemDelegate(SBMenuItem menuItem);
    public delegate void SBMenuItemListDelegate(List<SBMenuItem> menuItem);

    [SerializeField, Tooltip("If set, will show the key for this shortcut.")]
    protected KeyboardShortcut _shortcut;
    public enum Position
    {
        RightTop = 0,
        RightBottom,
        LeftBottom
    }

    public Position position = Position.RightBottom;

    public int initialScrollPosItemIndex = -1;

    public string subPopUpListPreFabName = "";

    public List<SBMenuItemInfo> subItems = new List<SBMenuItemInfo>();

    protected string defaultPrefabName = "UI Elements/PopUpList/PopUpList";
    protected string defaultPrefabName_NewPanel = "UI Elements/PopUpList/PopUpListWithPanel";

    protected bool hasChild = false;
    protected bool isDisable = false;
    public bool UseNewPanel;

    public bool IsDisable
    {
        get { return isDisable; }
        set { isDisable = value; }
    }

    public bool HasChild
    {
        get { return hasChild; }
    }

    public GameObject Child
    {
        get { return mChild; }
    }

    /// <summary>
    /// Uses Unity's overloaded null check. Destroy is deferred, so the value stays true after
    /// HideChild until the end of that frame.
    /// </summary>
    public bool isExpandingChild
    {
        get { return this.mChild != null; }
    }

    protected GameObject mChild = null;

    public object mData = null;

    public string mValue = null;

    public virtual string SpriteName
    {
        get
        {
            // Returns the name of the first active UISprite found on this object or its children,
            // or null if there is none.
            if (GetComponentInChildren<UISprite>() != null)
            {
                return GetComponentInChildren<UISprite>().spriteName;
            }
            return null;
        }
    }

    protected string originalText;

    public virtual string OriginalText
    {
        get
        {
            return originalText;
        }
        set
        {
            originalText = value;
        }
    }

    public SBMenuItemDelegate onClickItem;
    public SBMenuItemListDelegate onClickItemWithHistory;
    public SBMenuItemBoolDelegate onHoverItem;

    public bool isOpenDialog;
    /// <summary>
    /// This item is passed to onClickItem. The history list starts with this item alone, and parent
    /// items can add themselves through OnClickSubItemWithHistory.
    /// </summary>
    protected virtual void OnClick()
    {
        this.OnClickItem(this);
        if (this.onClickItemWithHistory != null)
        {
            List<SBMenuItem> itemHistory = new List<SBMenuItem>();
            itemHistory.Add(this);
            this.onClickItemWithHistory(itemHistory);
        }
    }
    private void OnHover(bool isOver)
    {
        if (this.onHoverItem != null)
        {
            this.onHoverItem(this, isOver);
        }
    }
    /// <summary>
    /// Make this item interactive
    /// </summary>
    public virtual void enable()
    {
        foreach (UILabel l in this.GetComponentsInChildren<UILabel>())
        {
            l.color = Color.black;
        }
        this.GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Make this item non-interactive
    /// </summary>
    public virtual void disable()
    {
        foreach (UILabel l in this.GetComponentsInChildren<UILabel>())
        {
            l.color = Color.gray;
        }
        this.GetComponent<BoxCollider>().enabled = false;
    }

    public virtual void ShowChild()
    {
    }

    protected void OnClickItem(SBMenuItem item)
    {
        if (this.onClickItem != null)
        {
            this.onClickItem(item);
        }
    }

    protected void OnClickSubItemWithHistory(List<SBMenuItem> itemHistory)
    {
        if (this.onClickItemWithHistory != null)
        {
            // Adds this item after the children that were already in the list, then passes the
            // list to this item's own history handler.
            itemHistory.Add(this);
            this.onClickItemWithHistory(itemHistory);
        }
    }

    public void HideChild()
    {
        if (this.mChild != null)
        {
            // mChild keeps its reference after Destroy; isExpandingChild becomes false only once
            // Unity has actually destroyed the object.
            GameObject.Destroy(this.mChild);
        }
    }

    private void OnDestroy()
    {
        if (this.mChild != null)
        {
            GameObject.Destroy(this.mChild);
        }
    }

    public virtual void init()
    {
        UILabel nameLabel = this.transform.Find("name").GetComponent<UILabel>();
        // The label text is captured only once, so calling init again rebuilds "..." from the
        // clean text instead of adding it twice.
        if (this.originalText == null)
        {
            this.originalText = nameLabel.text;
        }

        // The branches are exclusive. Items with sub-items never get "..." or the shortcut marker,
        // and the shortcut marker appears only for items that are neither submenus nor dialog
        // openers.
        if (this.subPopUpListPreFabName != "" || this.subItems.Count != 0)
        {
            this.transform.Find("indicator").Find("indicatoricon").GetComponent<UISprite>().gameObject.SetActive(true);
            this.hasChild = true;
        }
        else if (this.isOpenDialog)
        {
            nameLabel = this.transform.Find("name").GetComponent<UILabel>();
            nameLabel.text = this.originalText + "...";
        }
        else if (_shortcut != default(KeyboardShortcut))
        {
            this.transform.Find("indicator").Find("shortcutkey").gameObject.SetActive(true);
        }

        if (this.isDisable)
        {
            this.disable();
        }
    }

    private void Start()
    {
        this.init();
    }
}

/// <summary>
/// Describes a sub-item through its text, separator, open-window and disabled flags, which are
/// fixed at construction. Value is the only field that can change later. isDisabled is false unless
/// the four-argument constructor is used.
/// </summary>
public class SBMenuItemInfo
{
    bool isSeparator;
    bool isOpenWindow;
    bool isDisabled;
    string text;
    string strValue;
    string mValue;

    public string Value
    {
        get { return mValue; }
        set { mValue = value; }
    }
    public bool IsSeparator
    {
        get { return isSeparator; }
    }

    public bool IsOpenWindow
    {
        get { return isOpenWindow; }
    }

    public bool IsDisabled
    {
        get { return isDisabled; }
    }

    public string Text
    {
        get { return text; }
    }

    public SBMenuItemInfo(string text, bool isSeparator, bool isOpenWindow)
    {
        this.text = text;
        this.isSeparator = isSeparator;
        this.isOpenWindow = isOpenWindow;
    }

    public SBMenuItemInfo(string text, bool isSeparator, bool isOpenWindow, bool isDisabled) : this(text, isSeparator, isOpenWindow)
    {
        this.isDisabled = isDisabled;
    }
}
