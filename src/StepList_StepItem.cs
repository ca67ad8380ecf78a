/*
 * Displays one step row of an NGUI step list and turns input on that row into edits of its LDraw
 * step. Display state lives in the bound StepList_StepItemMeta, which the properties below read
 * and write. The meta calls UpdateAll to push that state into the widgets, but UpdateAll does
 * nothing until Start has cached the components and wired the listeners. Title clicks, drags and
 * hovers, and the edit, camera and trash buttons, each lead to a handler that changes the step,
 * the selection or the loaded file's dirty flag.
 */
using System.Collections.Generic;
using Script.Services;
using Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

public class StepList_StepItem : MonoBehaviour
{
    #region Properties

    private SBButtonColor buttonColor;
    private SBButtonColor buttonColor2;
    private UIDragDropItem_StepList_Item dragDropItem;
    public SBButton m_CameraBtn;

    public UIWidget m_CameraWidget;

    public SBButton m_EditBtn;

    public UIWidget m_EditWidget;

    /// <summary>
    /// Set at the end of Start. Until then UpdateAll, UpdateButtonAndTextColor and
    /// UpdateCollapsingIcon return early, so no widget is touched before the components are cached.
    /// </summary>
    private bool m_isStarted;

    private StepList_StepItemMeta m_stepItemMeta;

    public SBButton m_TrashBtn;

    public UIWidget m_TrashWidget;

    public Transform title_tr;

    public UIWidget title_Widget;

    public UISprite uiSpriteIndicator;

    public StepList_StepItemMeta StepItemMeta
    {
        get => m_stepItemMeta;
        // Keeps the two-way link with the meta. The old meta loses its back-reference only if it
        // still points at this row. The new meta gains the back-reference and is flagged, so its
        // next UpdateState refreshes this row.
        set
        {
            if (m_stepItemMeta == value)
            {
                return;
            }

            if (m_stepItemMeta != null && m_stepItemMeta.StepItem == this)
            {
                m_stepItemMeta.StepItem = null;
            }

            m_stepItemMeta = value;

            if (m_stepItemMeta != null)
            {
                m_stepItemMeta.StepItem = this;
                m_stepItemMeta.IsNeedUpdateState = true;
            }
        }
    }

    public StepList_SubModelItem ParentModelItem { get; set; }

    /// <summary>
    /// These pass-through properties need StepItemMeta to be set; they keep no state of their own.
    /// </summary>
    public bool IsCollapsed
    {
        get => StepItemMeta.IsCollapsed;
        set => StepItemMeta.IsCollapsed = value;
    }

    public bool IsEnabled => StepItemMeta.IsEnabled;

    public bool IsSelected
    {
        get => StepItemMeta.IsSelected;
        set
        {
            if (StepItemMeta.IsSelected == value)
            {
                return;
            }

            StepItemMeta.IsSelected = value;
        }
    }

    public string Title
    {
        get
        {
            if (title_tr == null)
            {
                getComponents();
            }

            return title_Widget.GetComponent<UILabel>().text;
        }
        set
        {
            if (title_tr == null)
            {
                getComponents();
            }

            title_Widget.GetComponent<UILabel>().text = value;
        }
    }

    public int Depth
    {
        get => StepItemMeta.Depth;
        set => StepItemMeta.Depth = value;
    }

    public StepList_PartItemMeta LastPartItemMeta
    {
        get
        {
            // Returns null for a step with no part rows, otherwise the last row in list order.
            if (StepItemMeta.SubItemMetaList.Count == 0)
            {
                return null;
            }

            return StepItemMeta.SubItemMetaList[StepItemMeta.SubItemMetaList.Count - 1];
        }
    }

    public LDrawStep Step
    {
        get => StepItemMeta.Step;
        set => StepItemMeta.Step = value;
    }

    #endregion
    #region Methods

    private void OnDoubleClickTitle(GameObject obj)
    {
        SelectionManager.Instance.clearSelection();

        // Replaces the scene selection with every part held directly in this step; other primitive
        // kinds are skipped.
        foreach (var primitive in Step.SubPrimitives)
        {
            if (primitive is LDrawPart)
            {
                SelectionManager.Instance.addToSelection(primitive as LDrawPart, false);
            }
        }
    }

    private void OnClickTitle(GameObject obj)
    {
        // The step list handles the click first. Touch ID -2 is NGUI's right mouse button; that
        // click is re-sent as OnClick to this GameObject's components so they respond to it too.
        StepList.current.HandleOnClickStep(StepItemMeta);
        if (UICamera.currentTouchID == -2)
        {
            this.SendMessage("OnClick");
        }
    }

    private void OnHoverTitle(GameObject obj, bool isOver)
    {
        // The three buttons forward their hover here as well. While the touch is over the row or
        // any of its buttons, isOver is forced true, so moving from the title onto a button keeps
        // the highlight. Otherwise both colors reset and the pointed brick info is cleared.
        if (UICamera.currentTouch == null ||
            (UICamera.currentTouch.current != this &&
             UICamera.currentTouch.current != m_TrashBtn.gameObject &&
             UICamera.currentTouch.current != m_CameraBtn.gameObject &&
             UICamera.currentTouch.current != m_EditBtn.gameObject))
        {
            buttonColor.SetState(SBButtonColor.State.Normal);
            buttonColor2.SetState(SBButtonColor.State.Normal);
            SelectionManager.Instance.PointingBrickInfo = default;
        }
        else
        {
            isOver = true;
        }

        // A disabled title collider marks a disabled step (see UpdateEnableState). Its buttons
        // then hide and both colors show Disabled, whatever the hover state.
        if (title_tr.GetComponent<Collider>().enabled == true)
        {
            if (isOver == true)
            {
                buttonColor.SetState(SBButtonColor.State.Hover);
                buttonColor2.SetState(SBButtonColor.State.Hover);
            }
            else
            {
                // When not hovered, a selected row falls back to Pressed, the same look
                // UpdateSeletedState gives it.
                if (StepItemMeta.IsSelected)
                {
                    buttonColor.SetState(SBButtonColor.State.Pressed);
                    buttonColor2.SetState(SBButtonColor.State.Pressed);
                }
                else
                {
                    buttonColor.SetState(SBButtonColor.State.Normal);
                    buttonColor2.SetState(SBButtonColor.State.Normal);
                }
            }

            m_EditBtn.gameObject.SetActive(isOver);
            m_TrashBtn.gameObject.SetActive(isOver);
        }
        else
        {
            m_EditBtn.gameObject.SetActive(false);
            m_TrashBtn.gameObject.SetActive(false);
            buttonColor.SetState(SBButtonColor.State.Disabled);
            buttonColor2.SetState(SBButtonColor.State.Disabled);
        }

        UpdateActionIcons();
    }

    private void UpdateActionIcons()
    {
        // The camera button shows only when the show-by-step preference is on and the step is
        // enabled. Its checked state always follows whether the step holds camera control info.
        if (Preferences.Instance.BelleMexConfig.IsShowByStep && IsEnabled)
        {
            m_CameraBtn.gameObject.SetActive(true);
        }
        else
        {
            m_CameraBtn.gameObject.SetActive(false);
        }

        m_CameraBtn.IsChecked = Step.CameraControlInfo != null;
    }

    private void OnDrag(GameObject obj, Vector2 delta) => dragDropItem.OnDrag(delta);

    private void OnPress(GameObject obj, bool isPressed) => dragDropItem.OnPress(isPressed);

    private void OnDragStart(GameObject obj) => dragDropItem.OnDragStart();

    private void OnDragEnd(GameObject obj) => dragDropItem.OnDragEnd();

    private void OnSelectMenuItem(SBMenuItem item)
    {
        // Menu items are matched on OriginalText, so these strings must equal the items'
        // OriginalText exactly.
        if (item.OriginalText.Equals("Delete"))
        {
            MenuHandler.Current.HandleRemoveStep(null);
        }
        else if (item.OriginalText.Equals("Set Rotation"))
        {
            SetCameraAngleWindow.Instantiate(Step);
        }
        else if (item.OriginalText.Equals("Clear Rotation"))
        {
            Step.RemoveCameraRotation();
            // Like the right-click camera path: alpha 0.3 dims the camera button once the rotation
            // is gone, and the loaded file is flagged dirty.
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, .3f);
            LoadedFileService.Instance.SetLoadedFileDirty(true);
        }

    }

    private void UpdateCollapsingIcon()
    {
        if (!m_isStarted)
        {
            return;
        }

        if (IsCollapsed)
        {
            uiSpriteIndicator.spriteName = "expand-collapsed";
        }
        else
        {
            uiSpriteIndicator.spriteName = "expand-down";
        }
    }

    private void UpdateSeletedState(bool isSelected)
    {
        // Disabled rows keep the Disabled look set by UpdateEnableState. buttonColor is fetched
        // lazily in case this runs before Start.
        if (!IsEnabled)
        {
            return;
        }

        if (buttonColor == null)
        {
            getComponents();
        }

        if (isSelected)
        {
            buttonColor.SetState(SBButtonColor.State.Pressed);
            buttonColor2.SetState(SBButtonColor.State.Pressed);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal);
            buttonColor2.SetState(SBButtonColor.State.Normal);
        }
    }

    private void UpdateEnableState(bool enable)
    {
        if (buttonColor == null)
        {
            getComponents();
        }

        // The title collider follows the enabled state, and OnHoverTitle later reads it to decide
        // whether hovering may highlight the row or show its buttons.
        if (!enable)
        {
            buttonColor.SetState(SBButtonColor.State.Disabled);
            buttonColor2.SetState(SBButtonColor.State.Disabled);
            title_tr.GetComponent<Collider>().enabled = false;
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal);
            buttonColor2.SetState(SBButtonColor.State.Normal);

            title_tr.GetComponent<Collider>().enabled = true;
        }
    }

    private void UpdateTitleText()
    {
        // For example, meta title "Step 3" with description "Wheels" gives "Step 3: Wheels"; a
        // null or empty description leaves "Step 3".
        Title = StepItemMeta.Title + (string.IsNullOrEmpty(Step.Desc) ? "" : ": " + Step.Desc);
    }

    public void UpdateButtonAndTextColor()
    {
        if (!m_isStarted)
        {
            return;
        }

        // Enable state is applied first, then selection. An enabled selected row ends Pressed, and
        // a disabled row stays Disabled because UpdateSeletedState returns early.
        UpdateEnableState(IsEnabled);
        UpdateSeletedState(IsSelected);
    }

    public bool UpdateAll()
    {
        // Returning false makes StepList_StepItemMeta.UpdateState keep its update flag, so the
        // refresh is retried after Start.
        if (!m_isStarted)
        {
            return false;
        }

        UpdateCollapsingIcon();
        UpdateActionIcons();
        UpdateTitleText();

        // Indents by 15 units per nesting level. At depth 2 the indicator spans 46 to 60 and the
        // title starts at 68.
        uiSpriteIndicator.leftAnchor.absolute = 16 + (StepItemMeta.Depth * 15);
        uiSpriteIndicator.rightAnchor.absolute = 30 + (StepItemMeta.Depth * 15);
        title_Widget.leftAnchor.absolute = 38 + StepItemMeta.Depth * 15;

        // Anchors are recomputed after the offsets change so the new indent takes effect.
        title_Widget.UpdateAnchors();
        uiSpriteIndicator.UpdateAnchors();
        m_CameraWidget.UpdateAnchors();
        m_TrashWidget.UpdateAnchors();

        UpdateButtonAndTextColor();
        return true;
    }

    #endregion

    #region EventHandlers

    private void OnHandleClickCameraSprite()
    {
        // A right click (touch ID -2) clears the stored rotation and dims the button. Any other
        // click stores the current viewport's orbit rotation and shows the button at full alpha.
        if (UICamera.currentTouchID == -2)
        {
            Step.RemoveCameraRotation();
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, .3f);
        }
        else
        {
            Step.ApplyCurrentCameraRotation(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl);
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, 1f);
        }

        LoadedFileService.Instance.SetLoadedFileDirty(true);
    }

    private void OnHandleClickEdit()
    {
        // The dialog starts with the current description. Only on submit is the step changed, the
        // file marked modified and the title rebuilt.
        var dialog = TextInputWindow.Instantiate("Description: ", "Step Description", Step.Desc);
        dialog.onSubmit += (text) =>
            {
                Step.Desc = text;
                LoadedFileService.Instance.LoadedFile.IsModified = true;
                UpdateTitleText();
            };
    }

    private void OnHandleClickTrash()
    {
        // Both the step-list selection and the scene selection are cleared before the step is
        // removed through BelleMexWrapper.
        if (StepItemMeta != null)
        {
            if (StepList.current != null)
            {
                StepList.current.clearSelctingStepList();
            }
            SelectionManager.Instance.clearSelection();

            BelleMexWrapper.Instance.removeStep(StepItemMeta.Step);
        }
    }

    private void OnHandleChangedShowByStep()
    {
        UpdateActionIcons();
    }

    #endregion


    #region MonoBehaviour

    private void initEventHandler()
    {
        // Toggles collapse on the meta, whose setter raises its change event and flags the row for
        // an update.
        uiSpriteIndicator.GetComponent<UIEventListener>().onClick += (obj) =>
        {
            IsCollapsed = !IsCollapsed;
        };

        UIEventListener title_trUIEventListener = title_tr.GetComponent<UIEventListener>();
        // Drag and press handlers are assigned, replacing any earlier ones, and forward to the
        // drag-drop component; the other handlers are added alongside existing ones.
        title_trUIEventListener.onDragStart = OnDragStart;
        title_trUIEventListener.onDragEnd = OnDragEnd;
        title_trUIEventListener.onPress = OnPress;
        title_trUIEventListener.onDrag = OnDrag;
        title_trUIEventListener.onClick += OnClickTitle;
        title_trUIEventListener.onHover += OnHoverTitle;
        title_trUIEventListener.onDoubleClick += OnDoubleClickTitle;
        title_trUIEventListener.onTooltip += OnTooltip;

        GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;

        // Hover on the three buttons reuses OnHoverTitle, so moving onto a button keeps the row
        // highlighted.
        m_EditBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;
        m_CameraBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;
        m_TrashBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;

        EventDelegate.Add(m_EditBtn.onClick, OnHandleClickEdit);
        EventDelegate.Add(m_CameraBtn.onClick, OnHandleClickCameraSprite);
        EventDelegate.Add(m_TrashBtn.onClick, OnHandleClickTrash);
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedShowByStep, OnHandleChangedShowByStep);
    }

    private void getComponents()
    {
        title_Widget.enabled = true;
        dragDropItem = GetComponent<UIDragDropItem_StepList_Item>();
        uiSpriteIndicator.enabled = true;

        buttonColor = GetComponent<SBButtonColor>();
        // Requires a second SBButtonColor on this GameObject; index 1 is that second component.
        buttonColor2 = GetComponents<SBButtonColor>()[1];
    }

    void Start()
    {
        // Components are cached before the listeners are wired. The camera icon then gets its
        // initial state, and only after that is the row marked started.
        getComponents();
        initEventHandler();
        OnHandleChangedShowByStep();

        m_isStarted = true;
    }

    void OnDestroy()
    {
        // Unlinks from the meta and from the preference event so neither calls into this destroyed
        // row.
        if (m_stepItemMeta != null && m_stepItemMeta.StepItem == this)
        {
            m_stepItemMeta.StepItem = null;
        }

        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedShowByStep, OnHandleChangedShowByStep);
    }

    private void OnTooltip(GameObject obj, bool isShow)
    {
        // Only steps with a description get a tooltip, and it shows the full title including that
        // description.
        if (m_stepItemMeta != null &&
            m_stepItemMeta.Step != null &&
            !string.IsNullOrEmpty(m_stepItemMeta.Step.Desc))
        {
            TooltipService.Instance.ShowTooltip(Title, KeyboardShortcut.none, ExternalLinkKeyEnum.none);
        }
    }

    #endregion
}
