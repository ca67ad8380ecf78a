/*
 * Toolbar submenu item that greys out and blocks its own input when disabled, and builds a
 * drop-down popup of child items the first time ShowChild runs. init records the label text as
 * originalText, marks hasChild when a popup prefab name or sub items exist, adds "..." to
 * dialog-opening leaf items, fills the shortcut label and applies the disabled state last.
 * ShowChild either instantiates a named prefab as-is or fills the default prefab with one clone
 * per sub item. It then places the popup at a corner of this widget, moves it under the overlay
 * panel and subscribes this item's click handlers. mChild is the shared state: while it is set,
 * ShowChild does nothing.
 */
using UnityEngine;
using keyboardShortcutsMapService = Studio.Application.Services.KeyboardShortcutsMapService;

[AddComponentMenu("SB/Menu Item Style1 : Toolbar SubMenuItem")]
public class SBMenuItem_Style1 : SBMenuItem
{
    /// <summary>
    /// Optional label for the shortcut text; when it is unassigned, UpdateShortcutLabel returns
    /// without doing anything.
    /// </summary>
    [SerializeField]
    private UILabel _shortcutLabel;

    /// <summary>
    /// flag true shows the "icon" child and swaps its sprite only when a name is passed, so null
    /// keeps the current sprite; flag false hides the icon and ignores spriteName.
    /// </summary>
    public void showIcon(bool flag,string spriteName = null)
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

    /// <summary>
    /// Behaves like SetActive(flag) on the "indicator" child, which must exist.
    /// </summary>
    public void showIndicator(bool flag)
    {
        if (flag)
        {
            this.transform.Find("indicator").gameObject.SetActive(true);
        }
        else
        {
            this.transform.Find("indicator").gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// GetComponentsInChildren without includeInactive skips labels on inactive children, so those
	/// keep their old colour until they are shown and enable runs again.
	/// </summary>
	public override void enable()
	{
		UILabel[] components = GetComponentsInChildren<UILabel>();
		foreach (UILabel label in components)
		{
			label.color = Color.white;
		}

		// NGUI delivers pointer events through colliders, so turning the BoxCollider back on makes
		// the item clickable again.
		GetComponent<BoxCollider>().enabled = true;
	}
	
	/// <summary>
	/// Mirror of enable: labels go grey and the collider is switched off, so the item stops
	/// receiving clicks.
	/// </summary>
	public override void disable()
	{
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.gray;
        }

		GetComponent<BoxCollider>().enabled = false;
	}

    public override void ShowChild()
    {
        // A non-null mChild means a popup already exists, so a second call does not stack a
        // duplicate popup on top of it.
        if (mChild != null)
        {
            // 이미 menu가 내려온 상태 UI들을 재생성하지 않도록 한다.
            return;
        }

        UIWidget widget;

        // A named prefab takes priority, and subItems is ignored in that case. Only an exact ""
        // falls through to the sub-item branch.
        if (subPopUpListPreFabName != "")
        {
            mChild = (GameObject)Instantiate(Resources.Load(subPopUpListPreFabName));
        }
        else if (subItems.Count > 0)
        {
            mChild = (GameObject)Instantiate(Resources.Load(defaultPrefabName));

            // Every clone is given this item's width, so the popup rows line up with the item that
            // opened them.
            var width = this.transform.GetComponent<UIWidget>().width;

            foreach (var item in subItems)
            {
                GameObject clone = null;

                if (item.IsSeparator)
                {
                    clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/Separator"));
                    clone.GetComponent<UIWidget>().width = width;
                    // Separators get a fixed depth of 101, whatever depth this item has.
                    clone.GetComponent<UIWidget>().depth = 101; 
                }
                else
                {
                    // For an IsOpenWindow item, OriginalText is given the text with the suffix
                    // added (for example "Export" becomes "Export..."), and isOpenDialog is set
                    // first.
                    clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
                    clone.transform.Find("name").GetComponent<UILabel>().text = item.Text;
                    clone.name = item.Text;
                    clone.GetComponent<UIWidget>().width = width;
                    
                    if (item.IsOpenWindow)
                    {
                        clone.GetComponent<SBMenuItem_Style1>().isOpenDialog = true;
                        clone.GetComponent<SBMenuItem_Style1>().OriginalText = item.Text + "...";
                    }
                    else
                    {
                        clone.GetComponent<SBMenuItem_Style1>().OriginalText = item.Text;
                    }
                }

                // The FlowLayout container is expected either as the popup's first child or as
                // that child's first child. If neither is named "FlowLayout", the clone is not
                // reparented into the popup.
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

                // SetParent keeps the world transform by default, which can change localScale, so
                // the scale is reset after parenting.
                clone.transform.localScale = Vector3.one;
            }

            // The rows are laid out in one pass after all clones have been added, in subItems
            // order.
            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            // 보여줄 자식 메뉴가 없다.
            return;
        }

        widget = this.transform.GetComponent<UIWidget>();
        
        // Parenting to this item first makes the corner below a position in this widget's local
        // space. The later reparent keeps that world position, so the popup opens at the chosen
        // corner while living under the overlay panel.
        mChild.transform.SetParent(this.transform);
        
        mChild.transform.localScale = Vector3.one;

        // NGUI localCorners are ordered bottom-left, top-left, top-right, bottom-right, so
        // RightBottom uses index 3. Any other Position leaves the popup where the reparenting put
        // it.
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

        // The popup root must carry SBPopUpList. The handlers are added once per popup instance,
        // because mChild blocks rebuilding.
        var popupMenuItem = mChild.GetComponent<SBPopUpList>();
        popupMenuItem.onClickItem += OnClickItem;
        popupMenuItem.onClickItemWithHistory += OnClickSubItemWithHistory;
    }

    public override void init()
    {
        var nameLabel = this.transform.Find("name").GetComponent<UILabel>();

        // An originalText that is already set is kept, so only the first init reads it from the
        // label.
        if (originalText == null)
        {
            originalText = nameLabel.text;
        }

        // hasChild is only ever set to true here, never reset to false.
        if (subPopUpListPreFabName != "" || subItems.Count > 0)
        {
            hasChild = true;
        }
        else
        {
            // The dialog suffix is added only to leaf items; for example, originalText "Save As"
            // shows as "Save As...".
            if (isOpenDialog == true)
            {
                nameLabel = this.transform.Find("name").GetComponent<UILabel>();
                nameLabel.text = originalText + "...";
            }
        }

        // Without an assigned shortcut, the shortcut label keeps whatever text the prefab gave it.
        if (_shortcut != Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.None)
        {
            UpdateShortcutLabel();
        }

        // disable runs last so that its grey colour wins over any earlier label changes.
        if (isDisable == true)
        {
            disable();
        }
    }

    private void UpdateShortcutLabel()
    {
        if (_shortcutLabel == null)
        {
            return;
        }

        var curShortcut = "";
        // The Boolean result is ignored, and the text is upper-cased before display; for example,
        // "ctrl+s" becomes "CTRL+S".
        keyboardShortcutsMapService.Instance.TryGetShortcutString(_shortcut, out curShortcut);
        _shortcutLabel.text = curShortcut.ToUpper();
    }
}
