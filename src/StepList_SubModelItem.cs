/*
 * Drives one submodel row of the step list, drawing its title, indentation, folder icon, lock,
 * hide and trash buttons and colour states from a StepList_SubModelItemMeta that holds the row's
 * state. Start fetches components, wires the UI event listeners and only then marks the row
 * started. The refresh paths check that flag, so UpdateAll reports false until Start has run, and
 * the meta keeps asking. User actions either flip meta flags (collapse, lock) or go through
 * BelleMexWrapper and SelectionManager to change the model. Drag-and-drop calls are forwarded to
 * the public delegates for the owning list to handle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.Supports;
using System.Text;
using Script.Services;

public class StepList_SubModelItem : MonoBehaviour, IStepList_PartItem
{
    /// <summary>
    /// Colour controllers taken from this object's first and second SBButtonColor components; each
    /// colour change here sets both to the same state.
    /// </summary>
    SBButtonColor buttonColor;
    SBButtonColor buttonColor2;
    UIDragDropItem_StepList_Item dragDropItem;
    public SBButton m_HideButton;
    /// <summary>
    /// True while the pointer is over the title or one of the action buttons; it widens which
    /// action icons UpdateActionIcons shows.
    /// </summary>
    bool m_IsHover;
    /// <summary>
    /// Set at the end of Start; UpdateAll, updateButtonAndTextColor and UpdateExpandingIcon return
    /// early while it is false.
    /// </summary>
    bool m_isStarted = false;
    public SBButton m_LockButton;
    StepList_SubModelItemMeta m_subModelItemMeta;
    public UILabel m_title_Label;
    public SBButton m_TrashButton;
    /// <summary>
    /// Widgets of the action buttons, looked up on first use in UpdateActionIcons.
    /// </summary>
    UIWidget m_TrashWidget;
    UIWidget m_HideWidget;
    UIWidget m_LockWidget;
    public PartBoolDelegate onChangedCollapsing;
    public ItemDelegate onClickItem;
    public ItemDelegate onDragDropBricksToBrick;
    public SubModelDelegate onDragDropBricksToStep;
    public StepModelDelegate onDragDropStepsToSubModel;
    public VoidDelegate onUpdateLayout;
    public Collider title_Collider;
    public Transform title_tr;
    public UISprite uiSpriteExpand;
    public UISprite uiSpriteExpand_Background;

    /// <summary>
    /// Links row and meta both ways. The old meta is detached only if it still points at this row,
    /// and the new one gets this row as PartItem and is flagged for a state refresh. Assigning the
    /// same meta again does nothing.
    /// </summary>
    public StepList_SubModelItemMeta SubModelItemMeta
    {
        get => m_subModelItemMeta;
        set
        {
            if (m_subModelItemMeta == value)
                return;

            if (m_subModelItemMeta != null && m_subModelItemMeta.PartItem == this)
            {
                m_subModelItemMeta.PartItem = null;
            }

            m_subModelItemMeta = value;

            if (m_subModelItemMeta != null)
            {
                m_subModelItemMeta.PartItem = this;
                m_subModelItemMeta.IsNeedUpdateState = true;
            }

        }
    }
    /// <summary>
    /// Lock state is stored in the meta; this property only forwards to it.
    /// </summary>
    public bool IsLock
    {
        get => SubModelItemMeta.IsLock;
        set => SubModelItemMeta.IsLock = value;
    }

    public Transform Transform => this.transform;

    /// <summary>
    /// Interface view of the meta. The setter accepts only a StepList_SubModelItemMeta and ignores
    /// other types. It assigns the field directly, without the back-link that SubModelItemMeta sets
    /// up.
    /// </summary>
    public StepList_PartItemMeta PartItemMeta
    {
        get => m_subModelItemMeta;
        set
        {
            if (value is StepList_SubModelItemMeta)
            {
                m_subModelItemMeta = (StepList_SubModelItemMeta)value;
            }
        }
    }

    public LDrawPart Part
    {
        get => PartItemMeta.Part;
    }

    public string Title
    {
        get
        {
            if (title_tr == null)
            {
                getComponents();
            }

            return m_title_Label.text;
        }
        set
        {
            if (title_tr == null)
            {
                getComponents();
            }

            m_title_Label.text = value;
        }
    }

    /// <summary>
    /// Full refresh of icons, indentation, title text and colours from the meta. Returns false
    /// before Start, so StepList_SubModelItemMeta.UpdateState leaves IsNeedUpdateState set and
    /// tries again later.
    /// </summary>
    public bool UpdateAll()
    {
        if (!m_isStarted)
        {
            return false;
        }

        UpdateActionIcons();
        UpdateExpandingIcon();

        UpdateLayout();
        updateText();

        updateButtonAndTextColor();

        return true;
    }

    void OnClickCollapse(GameObject obj)
    {
       // Toggling the meta flag is enough, because the meta marks itself for update and raises its
       // collapsing event.
       SubModelItemMeta.IsCollapsed = !SubModelItemMeta.IsCollapsed;
    }

    void OnClickHide()
    {
        // Hide and show take a list, so the single part is wrapped; the part's current IsHided
        // decides which way to toggle.
        List<LDrawPart> selectingList = new List<LDrawPart>();
        selectingList.Add(this.Part);

        if (this.Part.IsHided)
        {
            BelleMexWrapper.Instance.showBricks(selectingList);
        }
        else
        {
            BelleMexWrapper.Instance.hideBricks(selectingList);
        }
    }

    void OnClickLock()
    {
        // The editing target is reset first and, when the row is locked, set again along the path
        // down to this submodel.
        SubModelEditingManager.Instance.EditingPart = null;

        if (SubModelItemMeta.IsLock == true)
        {
            // Walks up from this meta through its parent step and that step's parent model,
            // stopping at a meta without a Part, such as one built from an LDrawModel. Insert(0)
            // puts the outermost part first: root > A > B gives [A, B], so EditingPart is set to A
            // and finally to B.
            List<LDrawPart> list = new List<LDrawPart>();

            var meta = PartItemMeta;

            while (meta.Part != null)
            {
                list.Insert(0, meta.Part);

                meta = meta.ParentStepItemMeta.ParentModelItemMeta;
            }

            for (int i = 0; i < list.Count; i++)
            {
                SubModelEditingManager.Instance.EditingPart = list[i];
            }
        }
        // Unlocked rows are collapsed and locked rows expanded.
        if (SubModelItemMeta.IsLock == false)
        {
            SubModelItemMeta.IsCollapsed = true;
        }
        else
        {
            SubModelItemMeta.IsCollapsed = false;
        }
    }

	public void OnClickDelete()
	{
        // Step selection and brick selection are both cleared before the part is removed.
        if (StepList.current != null)
        {
            StepList.current.clearSelctingStepList();
        }

        SelectionManager.Instance.clearSelection();

		BelleMexWrapper.Instance.removeBrick(this.Part);
	}

	/// <summary>
	/// Drop handlers only forward to whichever delegate the owning list assigned; with none
	/// assigned, the drop does nothing.
	/// </summary>
	public void dropStep(StepList_StepItem dragItem)
	{
        if (onDragDropStepsToSubModel != null)
        {
            onDragDropStepsToSubModel(dragItem, this);
        }
    }

	public void dropBrickItems()
	{
		if (onDragDropBricksToStep != null)
		{
			onDragDropBricksToStep(this);
		}
	}

    public void dropItems()
    {
        if (onDragDropBricksToBrick != null)
        {
            onDragDropBricksToBrick(this);
        }
    }

    void OnClickTitle(GameObject obj)
    {
		// Selection goes through the step list first; SendMessage then raises OnClick on this
		// GameObject's scripts.
		StepList.current.HandleOnClickPart(this.PartItemMeta);

        SendMessage("OnClick");
    }

    void OnDoubleClickTitle(GameObject obj)
    {
        // Converts the part's local position to world space with the combined matrix of the
        // submodel being edited, and passes it as the new origin for the current viewport's orbit
        // control.
        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(this.Part.Position), null);      
    }

    void OnHoverTitle(GameObject obj, bool isOver)
    {
        // Entering sets this part as the pointed brick. Leaving clears hover only when the touch
        // is not over the row or one of its buttons; moving onto a button sets isOver true so the
        // buttons stay visible.
        if (isOver && PartItemMeta != null)
        {
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(Part, null, null, Vector3.zero);
        }
        else  if (UICamera.currentTouch == null || (UICamera.currentTouch.current != this &&
                                                    UICamera.currentTouch.current != m_HideButton.gameObject &&
                                                    UICamera.currentTouch.current != m_TrashButton.gameObject &&
                                                    UICamera.currentTouch.current != m_LockButton.gameObject)
                                                    )
        {
            buttonColor.SetState(SBButtonColor.State.Normal);
            buttonColor2.SetState(SBButtonColor.State.Normal);
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo() ;

        }
        else
        {
            isOver = true;
        }

        m_IsHover = isOver;
        // With the title collider off (turned off by updateButtonAndTextColor for disabled rows)
        // the colours show Disabled; otherwise hover takes precedence over selection, which takes
        // precedence over normal.
        if (title_tr.GetComponent<Collider>().enabled == true)
        {
            if (isOver == true)
            {
                buttonColor.SetState(SBButtonColor.State.Hover);
                buttonColor2.SetState(SBButtonColor.State.Hover);
            }
            else if (Part.IsSelected == true)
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
        else
        {
            buttonColor.SetState(SBButtonColor.State.Disabled);
            buttonColor2.SetState(SBButtonColor.State.Disabled);
        }

        // Icon visibility depends on m_IsHover, so the icons are refreshed after it changes.
        UpdateActionIcons();
    }

    void OnDrag(GameObject obj, Vector2 delta)
    {
        // Drag and press events from the title are forwarded to the drag-drop component fetched in
        // getComponents.
        this.dragDropItem.OnDrag(delta);
    }
    void OnPressTitle(GameObject obj, bool isPressed)
    {
        OnPress(isPressed);
    }

    void OnPress(bool isPressed)
    {
        this.dragDropItem.OnPress(isPressed);
    }
    void OnDragStart(GameObject obj)
    {
        this.dragDropItem.OnDragStart();
    }
    void OnDragEnd(GameObject obj)
    {
        this.dragDropItem.OnDragEnd();
    }

    /// <summary>
    /// Enabled rows show Pressed when the part is selected and Normal otherwise. Disabled rows show
    /// Disabled and turn off the colliders that receive title and hide-button input.
    /// </summary>
    public void updateButtonAndTextColor()
    {
        if (!this.m_isStarted)
            return;

        if (this.Part == null)
            return;

        if (buttonColor == null)
        {
            this.getComponents();
        }

        if (PartItemMeta.IsEnabled)
        {
            if (Part.IsSelected)
            {
                buttonColor.SetState(SBButtonColor.State.Pressed);
                buttonColor2.SetState(SBButtonColor.State.Pressed);
            }
            else
            {
                buttonColor.SetState(SBButtonColor.State.Normal);
                buttonColor2.SetState(SBButtonColor.State.Normal);
            }

            title_Collider.enabled = true;
            m_HideButton.transform.GetComponent<Collider>().enabled = true;
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Disabled);
            buttonColor2.SetState(SBButtonColor.State.Disabled);

            title_Collider.enabled = false;
            m_HideButton.transform.GetComponent<Collider>().enabled = false;
        }
    }

    void UpdateActionIcons()
    {            
        // Lock shows when the row is unlocked or hovered. Hide shows only on a locked row that is
        // hidden or hovered, and trash only on a locked, hovered row. For a locked, visible,
        // unhovered row all three are inactive.
        m_LockButton.gameObject.SetActive(!SubModelItemMeta.IsLock || m_IsHover);
        m_LockButton.IsChecked = !SubModelItemMeta.IsLock;

        m_HideButton.gameObject.SetActive((Part.IsHided || m_IsHover) && SubModelItemMeta.IsLock);
        m_HideButton.IsChecked = Part.IsHided;

        m_TrashButton.gameObject.SetActive(m_IsHover && SubModelItemMeta.IsLock);

        // Anchors are updated after the SetActive changes so the widgets are laid out again.
        if (m_HideWidget == null)
        {
            m_HideWidget = m_HideButton.GetComponent<UIWidget>();
        }

        m_HideWidget.UpdateAnchors();

        if (m_TrashWidget == null)
        {
            m_TrashWidget = m_TrashButton.GetComponent<UIWidget>();
        }

        m_TrashWidget.UpdateAnchors();

        if (m_LockWidget == null)
        {
            m_LockWidget = m_LockButton.GetComponent<UIWidget>();
        }

        m_LockWidget.UpdateAnchors();
    }
	void UpdateExpandingIcon()
    {
        if (!m_isStarted)
        {
            return;
        }

        // Collapsed rows show the closed folder sprite and expanded ones the open folder, on both
        // the icon and its background.
        if (m_subModelItemMeta.IsCollapsed)
        {
            uiSpriteExpand.spriteName = "folder";
            uiSpriteExpand_Background.spriteName = "folder";
        }
        else
        {
            uiSpriteExpand.spriteName = "folder-open";
            uiSpriteExpand_Background.spriteName = "folder-open";
        }
    }
    void OnSubmitRenameSubModel(string text)
    {
        // Trims, round-trips through UTF-8, then collapses runs of spaces. For example, 'a    b'
        // becomes 'a  b' on the first pass and then 'a b'.
        text = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text.Trim()));

        while (text.Contains("  "))
        {
            text = text.Replace("  ", " ");
        }

        // Names that ModelLibrary does not report as new are dropped without renaming.
        if (ModelLibrary.Instance.isNewFileName(text))
        {
            // For a submodel placed more than once the user chooses. Yes unlinks this part first
            // and then renames this.Part.Model; No renames the shared model directly.
            if (this.Part.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                 YesNoWindow window = YesNoWindow.Instantiate("The selected is a linked SubModel. Do you want to rename \nthe selected only? It'll unlink the selected SubModel.", "Rename a Linked SubModel", "Yes", "No, rename all");
                 window.OnSubmit = (bool isYes) =>
                 {
                    if (isYes)
                    { 
                        BelleMexWrapper.Instance.unlinkSubModel(this.Part, true);
                        BelleMexWrapper.Instance.renameModel(this.Part.Model, text);
                    }
                    else
                    {
                        BelleMexWrapper.Instance.renameModel(this.Part.Model, text);
                    }
                 };
            }
            else
            {
                BelleMexWrapper.Instance.renameModel(this.Part.Model, text);
            }
        }
    }

    void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {
        if(itemHistory.Count == 0)
        {
            return;
        }

        // The last history entry's text picks the action; the first entry supplies the step for
        // 'Move to a step'.
        SBMenuItem item = itemHistory[0];
        switch(itemHistory[itemHistory.Count-1].OriginalText)
        {
            case "View":
                // Apart from View and the Rename default text, these actions use the current
                // selection rather than only this row's part.
                SubModelViewManager.Instance.ViewSubModel(this.Part.Model);
                break;
            case "Copy":
                Script.Supports.IBuildModeCopyNPasteService.Instance.Copy();
                break;
            case "Rename":
                // The default name comes from the selection's header brick. The checker and
                // invalid characters constrain input before OnSubmitRenameSubModel runs.
                TextInputWindow window = TextInputWindow.Instantiate("New submodel name", "Rename submodel", "", 0);
                window.DefaultText = SelectionManager.Instance.HeaderBrick.Model.ModelName;
                window.onSubmit += OnSubmitRenameSubModel;
                window.textChecker = ModelLibrary.Instance.isNewFileName;
                window.InvalidCharacters = LDrawModel.InvalidSubmodelNameChars;
                break;
            case "Delete":
                BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
                break;
            case "Hide":
                BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);
                break;
            case "Show":
                BelleMexWrapper.Instance.showBricks(SelectionManager.Instance.SelectingList);
                break;
            case "Move to a new step":
                // Creates an empty step and assigns the sorted selection to it.
                LDrawStep newStep = BelleMexWrapper.Instance.addEmptyStep(false);
                BelleMexWrapper.Instance.updateStepInfo(newStep, SelectionManager.Instance.SortedSelectingList);
                break;
            case "Move to a step":
                // The second word of the chosen item's text is read as a 1-based step number, so
                // 'Step 3' selects Steps[2]. The step comes from the submodel being edited, or
                // else from the active model, and keeps its parts with the selection appended.
                if(itemHistory.Count > 1)
                {
                    LDrawStep newStep2 = null;
                    if(SubModelEditingManager.Instance.IsEditingPart)
                    {
                        newStep2 = SubModelEditingManager.Instance.EditingPart.Model.Steps[int.Parse(item.OriginalText.Split(' ')[1]) - 1];
                    }
                    else
                    {
                        newStep2 = LoadedFileService.Instance.LoadedFile.ActiveModel.Steps[int.Parse(item.OriginalText.Split(' ')[1]) - 1];
                    }

                    List<LDrawPart> newList = new List<LDrawPart>(newStep2.SubParts);
                    newList.AddRange(SelectionManager.Instance.SortedSelectingList);

                    BelleMexWrapper.Instance.updateStepInfo(newStep2, newList);
                }
                break;
        }
    }

    void updateText()
    {
        m_title_Label.text = PartItemMeta.Title;
    }

    void UpdateLayout()
    {
        // Indents by 15 units per depth level: at depth 2 the folder icon spans 31 to 45 and the
        // title starts at 53.
        uiSpriteExpand.leftAnchor.absolute = 1 + PartItemMeta.Depth * 15;
        uiSpriteExpand.rightAnchor.absolute = 15 + PartItemMeta.Depth * 15;

        m_title_Label.leftAnchor.absolute = 23 + PartItemMeta.Depth * 15;
        m_title_Label.UpdateAnchors();
        uiSpriteExpand.UpdateAnchors();
    }

    void initEventHandler()
    {
        // Buttons use EventDelegate lists, while the title and expand icon use UIEventListener.
        // The hide and trash buttons share OnHoverTitle, so moving onto them keeps the row
        // hovered.
        EventDelegate.Add(this.m_HideButton.onClick, this.OnClickHide);
        EventDelegate.Add(this.m_LockButton.onClick, this.OnClickLock);
        EventDelegate.Add(this.m_TrashButton.onClick, this.OnClickDelete);
        this.m_HideButton.GetComponent<UIEventListener>().onHover += this.OnHoverTitle;
        this.m_TrashButton.GetComponent<UIEventListener>().onHover += this.OnHoverTitle;

        // The expand icon toggles collapse only while a step list is current.
        this.uiSpriteExpand.GetComponent<UIEventListener>().onClick += (obj) =>
        {
            if (StepList.current == null)
                return;
            SubModelItemMeta.IsCollapsed = !SubModelItemMeta.IsCollapsed;
        };

        UIEventListener titleEventListener = title_tr.GetComponent<UIEventListener>();
        // Drag, press and hover handlers are assigned with =, replacing any earlier ones, while
        // click handlers are added.
        titleEventListener.onDragStart = OnDragStart;
        titleEventListener.onDragEnd = OnDragEnd;
        titleEventListener.onPress = OnPressTitle;
        titleEventListener.onDrag = OnDrag;
        titleEventListener.onClick += OnClickTitle;
        titleEventListener.onDoubleClick += OnDoubleClickTitle;
        titleEventListener.onHover = OnHoverTitle;
        // Context-menu selections from this object's SBPopupListRoot arrive in OnSelectMenuItem.
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;
    }

    void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        // Needs at least two SBButtonColor components on this object, since the second is taken by
        // index. Also routes the title's tooltip event to OnTooltip.
        buttonColor2 = GetComponents<SBButtonColor>()[1];
        dragDropItem = GetComponent<UIDragDropItem_StepList_Item>();
        title_tr.GetComponent<StepList_SubModelItem_Title>().onToolTip = this.OnTooltip;
    }

    /// <summary>
    /// Order matters: components come before handlers, and m_isStarted is set last so refreshes run
    /// only once both are in place.
    /// </summary>
    void Start()
    {
        getComponents();
        initEventHandler();
        m_isStarted = true;
    }

    /// <summary>
    /// Only showing is handled, with the part name as text; a hide request does nothing here.
    /// </summary>
    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            if (Part != null)
            {
                Services.TooltipService.Instance.ShowTooltip(Part.PartName);
            }
        }
    }

    void OnDestroy()
    {
        // Clears the meta's back-link only if it still points here, so a meta already handed to
        // another row keeps its link.
        if (m_subModelItemMeta != null && m_subModelItemMeta.PartItem == this)
        {
            m_subModelItemMeta.PartItem = null;
        }
    }

    /// <summary>
    /// Callback signatures for the public hooks above; 'to' is the row receiving a drop and 'from'
    /// is the dragged step.
    /// </summary>
    public delegate void BoolDelegate(bool flag);

    public delegate void ItemDelegate(IStepList_PartItem to);

    public delegate void PartBoolDelegate(LDrawPart part, bool isCollapsed);

    public delegate void StepModelDelegate(StepList_StepItem from, StepList_SubModelItem to);

    public delegate void SubModelDelegate(StepList_SubModelItem to);

    public delegate void VoidDelegate();
}
