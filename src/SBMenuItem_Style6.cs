/*
 * Menu bar item with an icon, a text label, a shortcut label and a submenu indicator, all looked
 * up together by getChildComponents. Setting OriginalText rewrites the label, adding "..." when
 * isOpenDialog is set, and copies the text into the tooltip. ShowChild builds the popup once,
 * guarded by mChild, from a named prefab or from clones of a serialized or Resources item prefab.
 * It then positions the popup at a corner and reparents it to the overlay panel. init marks
 * hasChild, shows the submenu indicator to match it, hides the icon, fills the shortcut label and
 * applies the disabled state. enable and disable also show or hide the indicator while
 * isShowSubMenuIndicator is set.
 */
using UnityEngine;
using keyboardShortcutsMapService = Studio.Application.Services.KeyboardShortcutsMapService;

[AddComponentMenu("SB/Menu Item Style6 : Menubar MenuItem")]
public class SBMenuItem_Style6 : SBMenuItem
{
    UISprite iconSprite;
    UILabel textLabel;
    UILabel shortCutTextLabel;
    UISprite submenuIndicatorSprite;
    [SerializeField]
    private GameObject subItemPrefab;

    private bool isShowIcon = false;
    /// <summary>
    /// Read by enable and disable, so the indicator only returns on enable if
    /// showSubMenuIndicator(true) was called.
    /// </summary>
    private bool isShowSubMenuIndicator = false;
    public string value = null;

    [SerializeField]
    private ToolTipText _tooltipText;

    /// <summary>
    /// The suffix depends on isOpenDialog at the moment of the set, so callers set isOpenDialog
    /// first.
    /// </summary>
    public override string OriginalText
    {
        set
        {
            // The setter can run before init, so it fills the cached children on demand.
            if (textLabel == null)
            {
                this.getChildComponents();
            }

            originalText = value;

            if (isOpenDialog == true)
            {
                textLabel.text = originalText + "...";
            }
            else
            {
                textLabel.text = originalText;
            }

            // The tooltip is optional; when present it gets originalText, which includes any
            // suffix the caller passed in.
            if(_tooltipText != null)
            {
                _tooltipText.Message = originalText;
            }
        }
        get
        {
            return originalText;
        }
    }
    
    public void showIcon(bool flag)
    {
        if (iconSprite == null)
        {
            this.getChildComponents();
        }

        if (flag == true)
        {
            this.iconSprite.gameObject.SetActive(true);
        }
        else
        {
            this.iconSprite.gameObject.SetActive(false);
        }

        isShowIcon = flag;
    }

    public void showSubMenuIndicator(bool flag)
    {
        // iconSprite stands in for all four cached children, because getChildComponents assigns
        // them together.
        if (iconSprite == null)
        {
            this.getChildComponents();
        }

        if (flag == true)
        {
            this.submenuIndicatorSprite.gameObject.SetActive(true);
        }
        else
        {
            this.submenuIndicatorSprite.gameObject.SetActive(false);
        }

        isShowSubMenuIndicator = flag;
    }

    private void UpdateShortcutLabel()
    {
        if (iconSprite == null)
        {
            this.getChildComponents();
        }

        var curShortcut = "";
        keyboardShortcutsMapService.Instance.TryGetShortcutString(_shortcut, out curShortcut);

        // The Boolean result is ignored, and the text is upper-cased before display.
        shortCutTextLabel.text = curShortcut.ToUpper();
    }

    public override void enable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.white;
        }

        GetComponent<BoxCollider>().enabled = true;

        // 메뉴아이템 enable/diable과 관계없이 서브메뉴가 있으면 sub menu indicator를 보여준다.
        if (isShowSubMenuIndicator == true)
        {
            submenuIndicatorSprite.gameObject.SetActive(true);
        }
    }

    public override void disable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.gray;
        }

        GetComponent<BoxCollider>().enabled = false;

        // A disabled item hides its submenu indicator; enable brings it back.
        if (isShowSubMenuIndicator == true)
        {
            submenuIndicatorSprite.gameObject.SetActive(false);
        }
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
                    // The serialized subItemPrefab is used if set; otherwise the Resources path is
                    // used.
                    if (subItemPrefab == null)
                    {
                        clone = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style6"));
                    }
                    else
                    {
                        clone = Instantiate(subItemPrefab);
                    }
                    // The label set here is overwritten by the OriginalText setter just below.
                    clone.transform.Find("Text").GetComponent<UILabel>().text = item.Text;
                    clone.name = item.Text;
                    clone.GetComponent<UIWidget>().width = width;

                    if (item.IsOpenWindow)
                    {
                        clone.GetComponent<SBMenuItem_Style6>().isOpenDialog = true;
                        clone.GetComponent<SBMenuItem_Style6>().OriginalText = item.Text + "...";
                    }
                    else
                    {
                        clone.GetComponent<SBMenuItem_Style6>().OriginalText = item.Text;
                    }

                    if (item.IsDisabled)
                    {
                        clone.GetComponent<SBMenuItem_Style6>().IsDisable = true;
                    }

                    // Each clone carries its item's Value in mValue.
                    clone.GetComponent<SBMenuItem_Style6>().mValue = item.Value;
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

                clone.transform.localScale = Vector3.one;
            }

            mChild.GetComponentInChildren<UIFlow>().Reposition();
        }
        else
        {
            // 보여줄 자식 메뉴가 없다.
            return;
        }

        widget = this.transform.GetComponent<UIWidget>();

        // Temporary parenting gives localCorners a frame; the later reparent keeps the world
        // position.
        mChild.transform.SetParent(this.transform);

        mChild.transform.localScale = Vector3.one;

        // RightBottom, LeftBottom and RightTop map to NGUI corners 3, 0 and 2; other values keep
        // the reparented position.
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

        var popupMenuItem = mChild.GetComponent<SBPopUpList>();

        popupMenuItem.onClickItem += OnClickItem;
        popupMenuItem.onClickItemWithHistory += OnClickSubItemWithHistory;
    }

    private void getChildComponents()
    {
        // Requires children named "Icon", "Text", "ShortCutText" and "SubMenuIndicator".
        this.iconSprite = this.transform.Find("Icon").GetComponent<UISprite>();
        this.textLabel = this.transform.Find("Text").GetComponent<UILabel>();
        this.shortCutTextLabel = this.transform.Find("ShortCutText").GetComponent<UILabel>();
        this.submenuIndicatorSprite = this.transform.Find("SubMenuIndicator").GetComponent<UISprite>();
    }

    public override void init()
    {
        // init always looks the children up again, even if they were cached earlier.
        this.getChildComponents();

        if (originalText == null)
        {
            originalText = textLabel.text;
        }

        if (subPopUpListPreFabName != "" || subItems.Count > 0)
        {
            hasChild = true;
        }
        else
        {
            if (isOpenDialog == true)
            {
                textLabel.text = originalText + "...";
            }
        }

        // This sets isShowSubMenuIndicator, which later enable and disable calls depend on.
        showSubMenuIndicator(hasChild);
        showIcon(false);

        if (_shortcut != Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.None)
        {
            UpdateShortcutLabel();
        }

        // Runs after showSubMenuIndicator, so a disabled item with children starts with its
        // indicator hidden.
        if (isDisable == true)
        {
            disable();
        }
    }
}
