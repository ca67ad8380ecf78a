/*
 * Popup menu item that can open its own child popup, with extra control over width, draw depth and
 * panel layering. ShowChild builds the popup once, guarded by mChild. It builds from a named
 * prefab or from the default or new-panel prefab filled with clones of this same item type. It
 * then shifts sprite depths above this item, positions the popup at a corner and stacks the
 * popup's panels above the caller's panel. init caches the "Text" and "Indicator" children, shows
 * the indicator when children exist and adds "..." to dialog leaf items. enable and disable switch
 * the text colour and toggle the collider.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style4 : PopUpMenu with child")]
public class SBMenuItem_Style4 : SBMenuItem
{
    UISprite indicatorSprite;

    UILabel mainTextLabel;

    /// <summary>
    /// A value of -1 or any other value of 0 or less means the popup uses this item's width; a
    /// positive value overrides it.
    /// </summary>
    public int childWidth = -1;

    /// <summary>
    /// This property can only be written, and it sets the UIButton's defaultColor.
    /// </summary>
    public Color BackgroundColor
    {
		set
		{
            GetComponent<UIButton>().defaultColor = value;
        }
    }

    /// <summary>
    /// Main text를 변경합니다.
    /// </summary>
    public string MainText
    {
        get
        {
            if (mainTextLabel == null)
            {
                this.getComponents();
            }

            return mainTextLabel.text;
        }
        set
        {
            if (mainTextLabel == null)
            {
                this.getComponents();
            }

            mainTextLabel.text = value;
        }
    }

    public override void ShowChild()
    {
        if (mChild != null)
        {
            // 이미 menu가 내려온 상태 UI들을 재생성하지 않도록 한다.
            return;
        }

        SBPopUpList popUpList = null;
        UIWidget widget;
        UIPanel panel;

        if (subPopUpListPreFabName != "")
        {
            mChild = (GameObject)Instantiate(Resources.Load(subPopUpListPreFabName));
            popUpList = mChild.GetComponent<SBPopUpList>();
        }
        else if (subItems.Count > 0)
        {
            // UseNewPanel selects defaultPrefabName_NewPanel over defaultPrefabName; only this
            // branch sets mWidth, the sprite depths and initialScrollPosItemIndex.
            mChild = (GameObject)Instantiate(Resources.Load(UseNewPanel ? defaultPrefabName_NewPanel : defaultPrefabName));
            popUpList = mChild.GetComponent<SBPopUpList>();

            var width = this.transform.GetComponent<UIWidget>().width;
            
            // childWidth가 설정되어 있으면 이 값으로.
            if(childWidth > 0)
            {
                width = childWidth;
            }

            popUpList.mWidth = width;

            // newpanel 구조일 때 판넬깊이 제대로 이해못하겠으니.. 전부 1 씩 올려버리자.
            int offsetDepth = this.GetComponent<UIWidget>().depth / 100;
            
            // panel depth 변경. (새로 생성되는 depth에는 자식들의 depth영향을 주지 않으니..이건 어쩔 수 없다.: newpanel 구조일 때)
            var panels = mChild.GetComponentsInChildren<UISprite>();
            // Only active UISprites already in the popup prefab are shifted. Clones are added
            // afterwards, so their depths, including the separator depth of 101, are not shifted.
            foreach(var pPanel in panels)
            {
                pPanel.depth = (offsetDepth + 1) * 100 + (pPanel.depth % 100);
            }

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
                    clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style4"));

					// MainText goes through the clone's lazy label lookup, so the label is set
					// before the clone's own init has run.
					var clonedMenuItem = clone.GetComponent<SBMenuItem_Style4>();
					clonedMenuItem.OriginalText = item.Text;
					clonedMenuItem.MainText = item.Text;
					
					clonedMenuItem.mValue = item.Value;
                    clone.name = item.Text;
                    clone.GetComponent<UIWidget>().width = width;

                    // init is called right away so that the clone turns grey and loses its
                    // collider as soon as it is created. Clones that are not disabled get no init
                    // call here.
                    if (item.IsDisabled)
                    {
                        clone.GetComponent<SBMenuItem_Style4>().IsDisable = true;
                        clone.GetComponent<SBMenuItem_Style4>().init();
                    }
                }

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

                clone.transform.localScale = Vector3.one;
            }

            mChild.GetComponentInChildren<UIFlow>().Reposition();

            // Only the sub-item branch passes the scroll start index; a named prefab keeps its
            // own.
            popUpList.initialScrollPosItemIndex = initialScrollPosItemIndex;
        }
        else
        {
            // 보여줄 자식 메뉴가 없다.
            return;
        }

        widget = this.transform.GetComponent<UIWidget>();

        // Parenting is skipped when this item has no widget. The corner lookup below is skipped
        // as well.
        if (widget != null)
        {
            mChild.transform.SetParent(this.transform);
        }

        mChild.transform.localScale = Vector3.one;

        // With no widget on this item, the corner placement is skipped along with the parenting.
        if (widget != null)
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

        mChild.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        panel = mChild.GetComponent<UIPanel>();
        if (panel != null)
        {
            // The popup panel sits one level above the panel that contains this item; for example,
            // caller panel 5 gives popup 6, Scroll View 7 and PanelForScrollBar 8.
            // GetComponentInParent looks from this item, not from the reparented popup.
            panel.depth = this.GetComponentInParent<UIPanel>().depth + 1;
        }

        if (UseNewPanel)
        {
            // Each inner panel is adjusted only if both the named child and its UIPanel are
            // present.
            Transform pFoundTransform = mChild.transform.Find("Scroll View");
            if(pFoundTransform != null)
            {
                panel = pFoundTransform.GetComponent<UIPanel>();
                if (panel != null)
                {
                    panel.depth = this.GetComponentInParent<UIPanel>().depth + 2;
                }
            }

            pFoundTransform = mChild.transform.Find("PanelForScrollBar");
            if (pFoundTransform != null)
            {
                panel = pFoundTransform.GetComponent<UIPanel>();
                if (panel != null)
                {
                    panel.depth = this.GetComponentInParent<UIPanel>().depth + 3;
                }
            }
        }

        // popUpList is set only from the popup root's SBPopUpList, in both branches.
        popUpList.onClickItem += OnClickItem;
        popUpList.onClickItemWithHistory += OnClickSubItemWithHistory;
    }

    public override void enable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.black;
        }

        GetComponent<BoxCollider>().enabled = true;
    }

    public override void disable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.gray;
        }

        GetComponent<BoxCollider>().enabled = false;
    }

    public override void init()
    {
        this.getComponents();

        if (originalText == null)
        {
            originalText = mainTextLabel.text;
        }

        // The indicator is only ever turned on here, never hidden, so an item that loses its
        // children keeps showing it.
        if (subPopUpListPreFabName != "" || subItems.Count > 0)
        {
            if (indicatorSprite != null)
            {
                indicatorSprite.gameObject.SetActive(true);
            }
            hasChild = true;
        }
        else
        {
            if (isOpenDialog == true)
            {
                // Changes only the label; originalText stays without the suffix.
                mainTextLabel.text = originalText + "...";
            }
        }

        if (isDisable == true)
        {
            disable();
        }
    }

    private void getComponents()
    {
        this.mainTextLabel = this.transform.Find("Text").GetComponent<UILabel>();
        // Requires both a "Text" child and an "Indicator" child.
        this.indicatorSprite = this.transform.Find("Indicator").GetComponent<UISprite>();
    }
}
