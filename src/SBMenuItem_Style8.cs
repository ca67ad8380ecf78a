/*
 * Instruction-maker drop-down item with a "name" label and an "icon" child, which can also act as
 * a selection marker. showIcon(string) shows the icon only on the item whose label matches the
 * given text. ShowChild builds the popup once, guarded by mChild. It builds from a named prefab or
 * from the default prefab filled with Style8 clones and separators, then places it at a corner and
 * reparents it to the overlay panel. enable and disable switch the labels between white and grey
 * and toggle the BoxCollider. init records originalText, marks hasChild, adds "..." to dialog leaf
 * items and applies the disabled state. Children are found by name on every call instead of being
 * cached.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style8 : Instruction Maker Drop Down")]
public class SBMenuItem_Style8 : SBMenuItem
{
    /// <summary>
    /// Each access searches for the "icon" child again; nothing is cached.
    /// </summary>
    public UISprite Icon
    {
        get { return this.transform.Find("icon").GetComponent<UISprite>(); }
    }

    /// <summary>
    /// flag true shows the icon and swaps its sprite only when a name is given; flag false hides
    /// it.
    /// </summary>
    public void showIcon(bool flag, string spriteName = null)
    {
        if (flag)
        {
            this.transform.Find("icon").gameObject.SetActive(true);
            if (spriteName != null)
            {
                this.transform.Find("icon").GetComponent<UISprite>().spriteName = spriteName;
            }
        }
        else
        {
            this.transform.Find("icon").gameObject.SetActive(false);
        }
    }
    // Check
    public void showIcon(string currentSelected)
    {
        var curTextLabel = this.transform.Find("name").GetComponent<UILabel>();
        this.transform.Find("icon").gameObject.SetActive(currentSelected.Equals(curTextLabel.text));
    }
    public void showShortCutKey(bool flag)
    {
    }

    public override void enable()
    {
		UILabel[] components = GetComponentsInChildren<UILabel>();
		foreach (UILabel label in components)
		{
			label.color = Color.white;
		}

		// Re-enabling the collider makes the item clickable again.
		GetComponent<BoxCollider>().enabled = true;

    }

	public override void disable()
	{
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.gray;
        }

        // The collider is switched off so the greyed item stops receiving clicks.
        GetComponent<BoxCollider>().enabled = false;
    }

    public void setShortCutkey(string key)
    {
    }

    public override void ShowChild()
    {
        if (mChild != null)
        {
            // 이미 menu가 내려온 상태 UI들을 재생성하지 않도록 한다.
            return;
        }

        UIWidget widget;

        // A named prefab takes priority, and subItems is ignored in that case.
        if (subPopUpListPreFabName != "")
        {
            mChild = (GameObject)Instantiate(Resources.Load(subPopUpListPreFabName));
        }
        else if (subItems.Count > 0)
        {
            mChild = (GameObject)Instantiate(Resources.Load(defaultPrefabName));

            // Clones and separators all take this item's width.
            var width = this.transform.GetComponent<UIWidget>().width;

            foreach (var item in subItems)
            {
                GameObject clone = null;

                if (item.IsSeparator)
                {
                    clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/Separator"));
                    clone.GetComponent<UIWidget>().width = width;
                    clone.GetComponent<UIWidget>().depth = 101;
                }
                else
                {
                    clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
                    clone.transform.Find("name").GetComponent<UILabel>().text = item.Text;
                    clone.name = item.Text;
                    clone.GetComponent<UIWidget>().width = width;

                    // isOpenDialog is set before OriginalText receives the text with its "..."
                    // suffix.
                    if (item.IsOpenWindow)
                    {
                        clone.GetComponent<SBMenuItem_Style8>().isOpenDialog = true;
                        clone.GetComponent<SBMenuItem_Style8>().OriginalText = item.Text + "...";
                    }
                    else
                    {
                        clone.GetComponent<SBMenuItem_Style8>().OriginalText = item.Text;
                    }

                }

                // The clone is placed under a "FlowLayout" found as the first child or the first
                // grandchild of the popup; otherwise it is not reparented.
                if (mChild.transform.GetChild(0).name == "FlowLayout")
                {
                    clone.transform.SetParent(mChild.transform.GetChild(0));
                }
                else if (mChild.transform.GetChild(0).GetChild(0) != null)
                {
                    if (mChild.transform.GetChild(0).GetChild(0).name == "FlowLayout")
                    {
                        clone.transform.SetParent(mChild.transform.GetChild(0).GetChild(0));
                    }
                }

                // The scale is reset because SetParent keeps the world transform.
                clone.transform.localScale = Vector3.one;
            }

            // All rows are laid out in one pass after cloning.
            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            // 보여줄 자식 메뉴가 없다.
            return;
        }

        widget = this.transform.GetComponent<UIWidget>();

        // Temporary parenting puts the corner position in this widget's local space; the overlay
        // reparent keeps the resulting world position.
        mChild.transform.SetParent(this.transform);

        mChild.transform.localScale = Vector3.one;

        // Indices 3, 0 and 2 are NGUI's bottom-right, bottom-left and top-right corners.
        switch (position)
        {
            case Position.RightBottom:
                mChild.transform.localPosition = widget.localCorners[3];
                break;
            case Position.LeftBottom:
                mChild.transform.localPosition = widget.localCorners[0];
                break;
            case Position.RightTop:
                mChild.transform.localPosition = widget.localCorners[2];
                break;
        }

        // Requires a scene object named "PanelForOverlay".
        mChild.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

        // The handlers are subscribed once per popup instance.
        var popupMenuItem = mChild.GetComponent<SBPopUpList>();
        popupMenuItem.onClickItem += OnClickItem;
        popupMenuItem.onClickItemWithHistory += OnClickSubItemWithHistory;
    }

    public override void init()
    {
        var nameLabel = this.transform.Find("name").GetComponent<UILabel>();

        // An originalText that is already set is kept.
        if (originalText == null)
        {
            originalText = nameLabel.text;
        }

        // hasChild is only ever set to true here.
        if (subPopUpListPreFabName != "" || subItems.Count > 0)
        {
            hasChild = true;
        }
        else
        {
            if (isOpenDialog == true)
            {
                nameLabel = this.transform.Find("name").GetComponent<UILabel>();
                // For example, originalText "Rename" shows as "Rename..."; originalText itself
                // stays without the suffix.
                nameLabel.text = originalText + "...";
            }
        }

        if (isDisable == true)
        {
            // Applied last so the grey colour overrides earlier label changes.
            disable();
        }
    }
}
