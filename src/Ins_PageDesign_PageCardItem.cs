/*
 * Drives one page thumbnail card in the page design list: it shows an
 * Ins_PageDesign_PageCardItemMeta, redraws when that meta raises change events, and routes clicks
 * and menu commands to Ins_PageDesign_PageCardList.Current. Assigning ItemMeta moves the event
 * subscriptions to the new meta and marks the card dirty. Update then consumes IsNeedUpdateAll and
 * IsNeedUpdateSelectionState to refresh the selection sprites, thumbnail, delete button and lock
 * icon. Thumbnails come from the meta's cached texture or from a render request whose callback
 * stores the texture back on the meta. A single-page menu, a multi-page menu and a popup context
 * menu each enable their actions from the list's current selection.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Ins_PageDesign_PageCardItem : MonoBehaviour
{
    public SBPopupListRoot m_PopUpListRoot;//Sets the Popup List.

    public UITexture m_texture; // texture of page.
    public GameObject m_loadingGO; // loading ball.
    public UISprite m_highlight; // highlight sprite.
    public UILabel m_pageNumber; // text of page number.

    public GameObject m_pageNumberSelectionSprite_Go;

    public UIWidget m_lockIcon;

    public SBButton m_moreButton;

    public UIWidget m_moreMenuWidget;//Context Menu Widget
    public SBButton m_insertBeforeButton;
    public SBButton m_insertAfterButton;
    public SBButton m_deleteButton;

    [SerializeField]
    private UIWidget _moreMenuForMultiplePagesWidget;//Context Menu Widget used for multi-selections
    [SerializeField]
    private SBButton _deleteMultiplePagesButton;

    /// <summary>
    /// Starts true so a card gets one full refresh as soon as it has a meta.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;
    private Ins_PageDesign_PageCardItemMeta m_meta;
    public Ins_PageDesign_PageCardItemMeta ItemMeta {
        get { return m_meta; }
        set {
            // Reassigning the same meta is a no-op, so a visible thumbnail is not blanked for
            // nothing.
            if (m_meta == value) { return; }

            // Unsubscribe before replacing, so the old meta's events stop marking this card dirty
            // once the card shows another page.
            RemoveEventHander();
            m_meta = value;
            AddEventHandler();

            // Shows the loading ball instead of the previous page's thumbnail until UpdateTexture
            // supplies the new one.
            m_texture.enabled = false;
            m_loadingGO.SetActive(true);

            IsNeedUpdateAll = true;
        }
    }

    public bool IsNeedUpdateAll {
        get { return m_IsNeedUpdateAll; }
        set { m_IsNeedUpdateAll = value; }
    }

    /// <summary>
    /// Set from the meta's onSelectionStateChanged; Update consumes it with UpdateSelection alone,
    /// which is cheaper than a full refresh.
    /// </summary>
    public bool IsNeedUpdateSelectionState {get;set;}

    private void AddEventHandler()
    {
        if ( m_meta == null) {return;}
        m_meta.onChanged += HandleChanged;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    private void RemoveEventHander()
    {
        if ( m_meta == null) {return;}
        m_meta.onChanged -= HandleChanged;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    private void HandleChanged() { IsNeedUpdateAll = true; }
    private void HandleChangedSelectionState() { IsNeedUpdateSelectionState = true; }

    public void Start()
    {
        initEventHandler();

        // UICamera.onClick fires for clicks anywhere, which lets the card close its menus on
        // outside clicks; this and the static onScroll subscription are undone in OnDestroy so
        // they stop calling into a destroyed card.
        UICamera.onClick += HandleClickForMoreMenu;
        m_moreMenuWidget.gameObject.SetActive(false);

        Ins_PageDesign_PageCardList.onScroll += HideMoreMenu;
    }

    private void OnDestroy()
    {
        UICamera.onClick -= HandleClickForMoreMenu;
        Ins_PageDesign_PageCardList.onScroll -= HideMoreMenu;
        RemoveEventHander();
    }

    /// <summary>
    /// Frame number of the last full refresh; it starts at 0, so nothing is drawn before frame 10.
    /// </summary>
    private int LastDrawingTime { get; set; }

    private void Update()
    {
        if ( ItemMeta == null) {return;}

        // After a full refresh all work pauses for 10 frames: with LastDrawingTime 100, frames 101
        // to 109 return here, pending selection updates included, and frame 110 proceeds. Only
        // full refreshes restart this window.
        if ( Time.frameCount - LastDrawingTime < 10) {
            return;
        }

        if ( IsNeedUpdateAll ) {
            UpdateAll();

            LastDrawingTime = Time.frameCount;

            var pageItemData = ItemMeta.PageItemMeta.PageItemData;
            // Delete is allowed only for a page that cannot hold a step and is not locked.
            m_deleteButton.isEnabled = pageItemData.CanHaveStep == false && pageItemData.IsLocked == false;

            // Set the alignment of the delete button based the activation state
            if (m_deleteButton.isEnabled)
            {
                // The "Background" and "Label" children are found by name on each call, so
                // renaming either makes Find return null and this line throw. When delete is
                // enabled, the background's bottom anchor sits at 0 and the label is hidden; when
                // it is disabled, the anchor is offset by -8 and the label is shown.
                m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = 0;
                m_deleteButton.transform.Find("Label").gameObject.SetActive(false);
            }
            else
            {
                m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = -8;
                m_deleteButton.transform.Find("Label").gameObject.SetActive(true);
            }

            if ( pageItemData.IsLocked) {
                m_lockIcon.gameObject.SetActive(true);
            } else {
                m_lockIcon.gameObject.SetActive(false);
            }
        }

        // Also runs in a frame where UpdateAll ran, but UpdateAll already cleared this flag, so
        // the selection is not redrawn twice.
        if ( IsNeedUpdateSelectionState) {
            UpdateSelection();
        }
    }

    private void initEventHandler()
    {
        // Needs a UIEventListener on this GameObject. The button lambdas below read ItemMeta at
        // click time, so they act on whatever page the card holds then. EventDelegate.Set replaces
        // any delegates already on each button's onClick.
        GetComponent<UIEventListener>().onClick += HandleOnClick;

        //Popup List.
        m_PopUpListRoot.onSelectMenuItem += HandleOnSelectMenuItem;
        m_PopUpListRoot.onPopup += UpdateContextMenuItems;

        // Attach functionality to more menu actions
        EventDelegate.Set(m_moreButton.onClick, HandleClickMoreButton);
        EventDelegate.Set(m_insertBeforeButton.onClick, () => Ins_PageDesign_PageCardList.Current.AddEmptyPageBefore(ItemMeta.PageItemMeta));
        EventDelegate.Set(m_insertAfterButton.onClick, () => Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(ItemMeta.PageItemMeta, true, false));
        EventDelegate.Set(m_deleteButton.onClick, () => Ins_PageDesign_PageCardList.Current.DeleteSelectingPages());

        EventDelegate.Set(_deleteMultiplePagesButton.onClick, () => Ins_PageDesign_PageCardList.Current.DeleteSelectingPages());
    }

    /// <summary>
    /// The More button on an unselected card first sends it to the list's HandleOnClick, so the
    /// menu acts on a selection that includes this card. The selection count then picks the
    /// multi-page or the single-page menu.
    /// </summary>
    private void HandleClickMoreButton()
    {
        if (!Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Contains(ItemMeta))
        {
            HandleOnClickWithCtrlOfCommand(ItemMeta);
        }

        if (Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Count > 1)
        {
            _moreMenuForMultiplePagesWidget.gameObject.SetActive(true);

            bool IsABuildingStep = false;

            // One selected page with a step slot or a lock disables multi-delete. The inner break
            // only leaves the slot loop, and the check after it stops the outer loop. Example:
            // with pages A (no step slots) and B (locked), the flag is set at B and delete is
            // disabled.
            foreach(var aPageCardMeta in Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList)
            {
                foreach (var aSlotMeta in aPageCardMeta.PageItemMeta.SlotMetaList)
                {
                    if (aSlotMeta.IsForStep)
                    {
                        IsABuildingStep = true;
                        break;
                    }
                }
                if (aPageCardMeta.PageItemMeta.PageItemData.IsLocked)
                {
                    IsABuildingStep = true;
                }
                if (IsABuildingStep)
                {
                    break;
                }
            }

            _deleteMultiplePagesButton.isEnabled = !IsABuildingStep;

            // Set the alignment of the delete button based the activation state
            if (_deleteMultiplePagesButton.isEnabled)
            {
                _moreMenuForMultiplePagesWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = 0;
                _deleteMultiplePagesButton.transform.Find("Label").gameObject.SetActive(false);
            }
            else
            {
                _moreMenuForMultiplePagesWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = -8;
                _deleteMultiplePagesButton.transform.Find("Label").gameObject.SetActive(true);
            }
        }
        else
        {
            // The single-page branch repeats the rule from Update, using CanHaveStep rather than a
            // scan of the slots.
            m_moreMenuWidget.gameObject.SetActive(true);

            var pageItemData = ItemMeta.PageItemMeta.PageItemData;
            m_deleteButton.isEnabled = pageItemData.CanHaveStep == false && pageItemData.IsLocked == false;

            // Set the alignment of the delete button based the activation state
            if (m_deleteButton.isEnabled)
            {
                m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = 0;
                m_deleteButton.transform.Find("Label").gameObject.SetActive(false);
            }
            else
            {
                m_moreMenuWidget.transform.Find("Background").GetComponent<UISprite>().bottomAnchor.absolute = -8;
                m_deleteButton.transform.Find("Label").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs on the popup's onPopup. It finds entries under PopUpGO's "FlowLayout" child by the
    /// names "Delete" and "New page", which must match the labels handled in
    /// HandleOnSelectMenuItem. A disabled entry is dimmed to half alpha.
    /// </summary>
    private void UpdateContextMenuItems()
    {
        // Only show the enabled options if they could effect the item
        bool IsABuildingStep = false;
        // Like the more menu, this scan checks step slots and locked pages.
        foreach (var aPageCardMeta in Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList)
        {
            foreach (var aSlotMeta in aPageCardMeta.PageItemMeta.SlotMetaList)
            {
                if (aSlotMeta.IsForStep)
                {
                    IsABuildingStep = true;
                    break;
                }
            }
            if (aPageCardMeta.PageItemMeta.PageItemData.IsLocked)
            {
                IsABuildingStep = true;
            }
            if (IsABuildingStep)
            {
                break;
            }
        }

        if (IsABuildingStep)
        {
            var deleteButtonTransform = m_PopUpListRoot.PopUpGO.transform.Find("FlowLayout").Find("Delete");
            deleteButtonTransform.GetComponent<UIButton>().isEnabled = false;
            deleteButtonTransform.Find("Text").GetComponent<UILabel>().alpha = 0.5f;
        }

        // Only show the enabled options if they could effect the item
        if (Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Count > 1)
        {
            // "New page" inserts before this one page, so it is disabled once more than one page
            // is selected.
            var newPageButtonTransform = m_PopUpListRoot.PopUpGO.transform.Find("FlowLayout").Find("New page");
            newPageButtonTransform.GetComponent<UIButton>().isEnabled = false;
            newPageButtonTransform.Find("Text").GetComponent<UILabel>().alpha = 0.5f;
        }
    }

    /// <summary>
    /// Closes both menus whenever the list scrolls.
    /// </summary>
    private void HideMoreMenu()
    {
        m_moreMenuWidget.gameObject.SetActive(false);
        _moreMenuForMultiplePagesWidget.gameObject.SetActive(false);
    }

    private void HandleClickForMoreMenu(GameObject go)
    {
        // This local function overloads the outer name. The bounds are centred on the widget and
        // sized from its bottom-left corner (index 0) to its top-right corner (index 2). The mouse
        // position is converted to world space with the UI camera before the test.
        void HandleClickForMoreMenu(UIWidget widget) {
            var bounds = new Bounds(widget.worldCenter, widget.worldCorners[2] - widget.worldCorners[0]);
            var mousePos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
            if (bounds.Contains(mousePos) == false) {
                widget.gameObject.SetActive(false);
            }
        }

        // Each menu is tested on its own, so a click inside one menu still closes the other.
        HandleClickForMoreMenu(m_moreMenuWidget);
        HandleClickForMoreMenu(_moreMenuForMultiplePagesWidget);
    }

    private void HandleOnSelectMenuItem(SBMenuItem item)
    {
        // Labels other than these two are ignored.
        var label = item.OriginalText;
        switch (label)
        {
            case "Delete":
                Ins_PageDesign_PageCardList.Current.DeleteSelectingPages();
                break;

            case "New page":
                Ins_PageDesign_PageCardList.Current.AddEmptyPageBefore(ItemMeta.PageItemMeta);
                break;
        }
    }

    public void Resize(int itemWidth, int itemHeight)
    {
        // Needs a UIWidget on the same GameObject.
        GetComponent<UIWidget>().width = itemWidth;
        GetComponent<UIWidget>().height = itemHeight;
    }

    public void PageNumber(int value)
    {
        if(m_pageNumber != null)
        {
            m_pageNumber.text = value.ToString();
        }
    }

    private void UpdateTexture()
    {
        // Without a RenderTextureWorld or a meta nothing happens, yet UpdateAll still clears
        // IsNeedUpdateAll, so the card waits for the next change.
        if (RenderTextureWorld.Current != null && ItemMeta != null)
        {
            // Renders again when there is no cached texture, or when the meta changed in or after
            // the frame of the last render. Example: LastChangedTime 50 and LastRenderTime 50 give
            // 50 >= 50, so the page renders again.
            if (ItemMeta.CachedTexture == null || ItemMeta.LastChangedTime >= ItemMeta.LastRenderTime)
            {
                Ins_RenderTextureWorldExtension.Current.RenderPageThumbnail(ItemMeta.PageItemMeta, HandleRenderComplete);
            } else {
                m_texture.enabled = true;
                m_loadingGO.SetActive(false);
                m_texture.mainTexture = ItemMeta.CachedTexture;
            }
        }
    }

    private void HandleRenderComplete(Ins_PageDesign_PageItemMeta pageItemMeta, Texture texture)
    {
        // Drops the result when the card now shows another page, or when the card has been
        // destroyed, since Unity's == treats destroyed objects as null.
        if (ItemMeta.PageItemMeta != pageItemMeta || this == null) {return;}

        // Stamping the render frame lets UpdateTexture reuse CachedTexture until the meta changes
        // again.
        ItemMeta.LastRenderTime = Time.frameCount;

        m_texture.enabled = true;
        m_loadingGO.SetActive(false);
        m_texture.mainTexture = texture;

        ItemMeta.CachedTexture = texture;
    }

    public bool UpdateAll()
    {
        UpdateSelection();
        UpdateTexture();

        // Always returns true and clears the flag, whether or not a render was started.
        IsNeedUpdateAll = false;
        return true;
    }

    public void UpdateSelection()
    {
        // Assumes ItemMeta is set, as Update guarantees. The null checks let cards without a
        // highlight or page-number selection sprite still work.
        IsNeedUpdateSelectionState = false;
        if (m_highlight != null)
        {
            m_highlight.gameObject.SetActive(ItemMeta.IsSelected);
        }

        if (m_pageNumberSelectionSprite_Go != null)
        {
            m_pageNumberSelectionSprite_Go.SetActive(ItemMeta.IsSelected);
        }
    }

    private void HandleOnClick(GameObject obj)
    {
        // A right click on a card that is already selected leaves the selection unchanged, so the
        // context menu covers the whole selection. Touch IDs other than -1 and -2 are ignored.
        if (UICamera.currentTouchID == -2) //Right click.
        {
            if (!Ins_PageDesign_PageCardList.Current.SelectedPageCardMetaList.Contains(ItemMeta))
            {
                HandleOnLeftClick(obj);
            }
        }
        else if (UICamera.currentTouchID == -1) //Left click.
        {
            HandleOnLeftClick(obj);
        }
    }

    private void HandleOnLeftClick(GameObject obj)
    {
        // obj is the clicked GameObject, which is expected to carry this component.
        var curComponent = obj.GetComponent<Ins_PageDesign_PageCardItem>();
        var meta = curComponent.ItemMeta;

        if (curComponent == null) { return; }

        //Check Mouse Click with Ctrl key
        var tCtrlWin = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        //Check Mouse Click with Shift key
        var tShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        var tCommand = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        var tAlt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        // On macOS only Command alone takes the Ctrl/Command path, and Ctrl counts as an extra
        // modifier that gives a plain click. Elsewhere Command is not checked, so Ctrl with
        // Command still takes the Ctrl path. Any other mix, such as Shift with Alt, is a plain
        // click.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (tCommand && !tShift && !tAlt && !tCtrlWin) //Command pressed
            {
                HandleOnClickWithCtrlOfCommand(meta);
            }
            else if (!tCommand && tShift && !tAlt && !tCtrlWin) //Shift pressed
            {
                HandleOnClickWithShift(meta);
            }
            else
            {
                HandleOnClickWithNoOptionKey(meta);
            }
        }
        else
        {
            if (!tShift && !tAlt && tCtrlWin) //Ctrl pressed
            {
                HandleOnClickWithCtrlOfCommand(meta);
            }
            else if (tShift && !tAlt && !tCtrlWin) //Shift pressed
            {
                HandleOnClickWithShift(meta);
            }
            else
            {
                HandleOnClickWithNoOptionKey(meta);
            }
        }
    }

    private void HandleOnClickWithCtrlOfCommand(Ins_PageDesign_PageCardItemMeta meta)
    {
        // This handler and the plain-click handler both pass ItemMeta to the list's HandleOnClick;
        // only Shift calls a different list method.
        Ins_PageDesign_PageCardList.Current.HandleOnClick(ItemMeta);
    }
    private void HandleOnClickWithShift(Ins_PageDesign_PageCardItemMeta meta)
    {
        Ins_PageDesign_PageCardList.Current.HandleOnClickWithShift(meta);
    }
    private void HandleOnClickWithNoOptionKey(Ins_PageDesign_PageCardItemMeta meta)
    {
        Ins_PageDesign_PageCardList.Current.HandleOnClick(ItemMeta);
    }
}
