/*
 * Menu item with a text label, a submenu indicator and a check mark, whose checked state is simply
 * whether the check sprite is active. init decides from subPopUpListPreFabName and subItems
 * whether the item has a submenu. ShowChild later builds that submenu once, either from a named
 * prefab or by instantiating one row per SBMenuItemInfo into the child's FlowLayout. It then
 * places the submenu at a corner of this item and moves it under the PanelForOverlay object, and
 * clicks inside it are routed back through the inherited OnClickItem and OnClickSubItemWithHistory
 * handlers.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item TextWithCheckBox : PopUpMenu with child")]
public class SBMenuItem_Style_TextWithCheckBox : SBMenuItem
{
    public UILabel mainTextLabel;
    public UISprite indicatorSprite;
    public UISprite checkSprite;

    /// <summary>
    /// Width given to submenu rows; zero or below keeps this item's own widget width, e.g. an item
    /// 200 wide with childWidth 150 gives 150-wide rows.
    /// </summary>
    public int childWidth = -1;

    public bool IsChecked
    {
        get { return checkSprite.gameObject.activeSelf;}
        set { checkSprite.gameObject.SetActive(value);}
    }

    public Color BackgroundColor
    {
        set
        {
            transform.GetComponent<UIButton>().defaultColor = value;
        }
    }

    public string MainText
    {
        get { return mainTextLabel.text; }
        set { mainTextLabel.text = value; }
    }

    public override void ShowChild()
    {
        // A submenu already exists, so a repeated call such as another hover does not build a
        // second one.
        if (mChild != null)
            return;

        SBPopUpList child = null;
        if (subPopUpListPreFabName != "")
        {
            mChild = UnityEngine.GameObject.Instantiate(Resources.Load(subPopUpListPreFabName)) as UnityEngine.GameObject;
            child = mChild.GetComponent<SBPopUpList>();
        }
        else if (subItems.Count != 0)
        {
            mChild = UnityEngine.GameObject.Instantiate(Resources.Load(defaultPrefabName)) as UnityEngine.GameObject;
            child = mChild.GetComponent<SBPopUpList>();

            int childWidth = transform.GetComponent<UIWidget>().width;
            if (this.childWidth > 0)
                childWidth = this.childWidth;

            child.mWidth = childWidth;

            foreach (SBMenuItemInfo subItem in subItems)
            {
                UnityEngine.GameObject goMenuItem = null;

                // Separators get the submenu width and depth 101; other rows are built from the
                // text-with-checkbox prefab and take their text, name and value from the
                // SBMenuItemInfo.
                if (subItem.IsSeparator)
                {
                    goMenuItem = UnityEngine.GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/Separator")) as UnityEngine.GameObject;
                    goMenuItem.GetComponent<UIWidget>().width = childWidth;
                    goMenuItem.GetComponent<UIWidget>().depth = 101;
                }
                else
                {
                    goMenuItem = UnityEngine.GameObject.Instantiate(Resources.Load(
                        "UI Elements/PopUpList/MenuItem_Style_TextWithCheckBox")) as UnityEngine.GameObject;

                    SBMenuItem_Style4 newMenuItem = goMenuItem.GetComponent<SBMenuItem_Style4>();
                    newMenuItem.OriginalText = subItem.Text;
                    newMenuItem.MainText = subItem.Text;
                    newMenuItem.mValue = subItem.Value;
                    goMenuItem.name = subItem.Text;

                    goMenuItem.GetComponent<UIWidget>().width = childWidth;
                }

                // Rows go into a FlowLayout found either as the first child of the submenu or one
                // level below it; if neither name matches, the row stays unparented.
                if (mChild.transform.GetChild(0).name == "FlowLayout")
                {
                    goMenuItem.transform.SetParent(mChild.transform.GetChild(0));
                }
                else if (mChild.transform.GetChild(0).GetChild(0) != null
                         && mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout")
                {
                    goMenuItem.transform.SetParent(mChild.transform.GetChild(0).GetChild(0));
                }

                goMenuItem.transform.localScale = Vector3.one;
            }
            // Lays out all rows in one pass after every row has been added.
            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            // Neither a prefab name nor sub items: nothing is shown and no handlers are attached.
            return;
        }

        UIWidget widget = transform.GetComponent<UIWidget>();

        mChild.transform.SetParent(transform);
        mChild.transform.localScale = Vector3.one;

        // localCorners are in this widget's local space, ordered bottom-left, top-left, top-right,
        // bottom-right; Position values not listed here leave the local position unchanged.
        if (position == Position.RightBottom)
            mChild.transform.localPosition = widget.localCorners[3];
        else if (position == Position.RightTop)
        {
            mChild.transform.localPosition = widget.localCorners [2];
        }
        else if (position == Position.LeftBottom)
        {
           mChild.transform.localPosition = widget.localCorners [0];
        }


        // SetParent keeps the world position, so the submenu stays at the chosen corner while
        // being moved under the overlay object.
        mChild.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        child.onClickItem += OnClickItem;
        child.onClickItemWithHistory += OnClickSubItemWithHistory;
    }

    public override void enable()
    {
        UILabel[] labels = this.GetComponentsInChildren<UILabel>();

        foreach(UILabel label in labels)
        {
            label.color = Color.black;
        }
        // Labels turn black and the collider is re-enabled so the item receives clicks again;
        // disable reverses both with gray labels.
        this.GetComponent<BoxCollider>().enabled = true;
    }
    public override void disable()
    {
        UILabel[] labels = this.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.gray;
        }
        this.GetComponent<BoxCollider>().enabled = false;
    }
    public override void init()
    {
        // originalText is captured only once, so repeated init calls build from the stored text
        // rather than the shown one: "Open" becomes "Open..." and stays so.
        if (this.originalText == null)
        {
            this.originalText = mainTextLabel.text;
        }

        // Either submenu source shows the indicator and marks the item as having a child; items
        // without a submenu only get the trailing dots when isOpenDialog is set.
        if (subPopUpListPreFabName != "" || subItems.Count != 0)
        {
            indicatorSprite.gameObject.SetActive(true);
            hasChild = true;
        }
        else
        {
            if (this.isOpenDialog)
            {
               mainTextLabel.text = originalText + "...";
            }
        }
    }
}
