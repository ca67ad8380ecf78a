/*
 * One step-list row for an LDraw part. Binding a StepList_PartItemMeta through PartItemMeta makes
 * the meta subscribe to its part's events, link back to this row and flag a redraw. The meta's
 * UpdateState then calls UpdateAll, which recomputes the warning icon, indents, title, button
 * colours and colliders, hide and trash icon visibility, and the brick icon's colour and material
 * badge. Clicks go to StepList and double clicks re-aim the camera orbit. Context menu items and
 * the row buttons edit the model through BelleMexWrapper and related services, and hovering feeds
 * SelectionManager.PointingBrickInfo. UpdateAll does nothing until Start has cached the child
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PriviNex.Studio.Common.Runtime;

using Script.Services;

using Studio.DataModel.Info;


public class StepList_PartItem : MonoBehaviour, IStepList_PartItem
{
    /// <summary>
    /// Inspector-assigned row buttons; initEventHandler wires their clicks and hover, and
    /// UpdateActionIcons decides when they are visible.
    /// </summary>
    public SBButton m_HideButton;
    public SBButton m_TrashButton;

    UILabel titleLabel;
    /// <summary>
    /// Two SBButtonColor components on this object, the second taken from GetComponents; every
    /// state change is applied to both.
    /// </summary>
    SBButtonColor buttonColor;
    SBButtonColor buttonColor2;
    UIWidget m_HideWidget;
    UIWidget m_TrashWidget;

    UISprite uiSpriteIcon;
    UISprite uiSpriteIconBackground;
    UISprite uiSpriteMaterialIcon;
    UISprite uiSpriteWarningIcon;

    /// <summary>
    /// Set in OnHover2 and read by UpdateActionIcons to show the buttons while the pointer is on
    /// the row.
    /// </summary>
    bool m_IsHover = false;
    /// <summary>
    /// True from Start until OnDestroy; UpdateAll and updateText do nothing while it is false.
    /// </summary>
    bool m_isStarted = false;

    StepList_PartItemMeta m_partItemMeta;

    public Transform Transform
    {
        get
        {
            return transform;
        }
    }

    public StepList_PartItemMeta PartItemMeta
    {
        get
        {
            return m_partItemMeta;
        }
        set
        {
            // Re-assigning the same meta returns early, which keeps Activate from subscribing the
            // part's handlers a second time. The previous meta is unsubscribed first, and its
            // back-link is cleared only if it still names this row. The new meta is then
            // subscribed, linked and flagged so the next UI update redraws the row.
            if (m_partItemMeta == value)
            {
                return;
            }
            if (m_partItemMeta != null)
            {
                m_partItemMeta.InActivate();
                if (m_partItemMeta.PartItem == this)
                {
                    m_partItemMeta.PartItem = null;
                }
            }
            m_partItemMeta = value;
            if(m_partItemMeta != null)
            {
                m_partItemMeta.Activate();
                m_partItemMeta.PartItem = this;
                m_partItemMeta.IsNeedUpdateState = true;
            }
        }
    }

    public LDrawPart Part
    {
        get
        {
            // Reads through the bound meta, so a meta must be assigned before this is used.
            return PartItemMeta.Part;
        }
    }

    public string Title
    {
        get
        {
            // Title can be used before Start, so the child components are fetched on demand.
            if (titleLabel == null)
            {
                getComponents();
            }
            return titleLabel.text;
        }
        set
        {
            if (titleLabel == null)
            {
                getComponents();
            }
            titleLabel.text = value;
        }
    }

    public bool UpdateAll()
    {
        if (!m_isStarted)
        {
            return false;
        }
        // UpdateLayout runs first because it sets the warning flag, indents and title. A false
        // return tells StepList_PartItemMeta.UpdateState to keep the update pending.
        UpdateLayout();
        updateButtonAndTextColor();
        UpdateActionIcons();
        UpdateBrickIcon();
        return true;
    }
 
    /// <wm>
    ///     Update the color and the material icon of the brick icon
    /// </wm>
    private void UpdateBrickIcon()
    {
        if (!m_isStarted)
        {
            return;
        }
        if (uiSpriteIcon == null)
        {
            return;
        }
        if (Part == null)
        {
            return;
        }
        // The icon is tinted with the part's colour; the badge below marks the colour's material
        // category.
        uiSpriteIcon.color = Part.Color;

        if (uiSpriteMaterialIcon != null)
        {
            StudioColor ldrawColor = Part.LDrawColor;
            // The badge sprite is picked by the exact category name of the part's LDraw colour.
            if (Part.LDrawColor.CategoryName.Equals("Transparent Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Trans";
            }
            else if (ldrawColor.CategoryName.Equals("Glitter Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Glitter";
            }
            else if (ldrawColor.CategoryName.Equals("Chrome Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Chrome";
            }
            else if (ldrawColor.CategoryName.Equals("Metallic Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Metallic";
            }
            else if (ldrawColor.CategoryName.Equals("Pearl Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Pearl";
            }
            else if (ldrawColor.CategoryName.Equals("Rubber Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;
                uiSpriteMaterialIcon.spriteName = "Material_Rubber";
            }
            else if (ldrawColor.CategoryName.Equals("Speckle Colors"))
            {
                uiSpriteMaterialIcon.enabled = true;

                // Within speckle colours, codes 133 and 75 get their own sprites and every other
                // code gets the generic speckle sprite.
                if (Part.ColorCode == 133)
                {
                    uiSpriteMaterialIcon.spriteName = "Material_Speckle_Gold";
                }
                else if (Part.ColorCode == 75)
                {
                    uiSpriteMaterialIcon.spriteName = "Material_Speckle_Copper";
                }
                else
                {
                    uiSpriteMaterialIcon.spriteName = "Material_Speckle";
                }
            }
            else
            {
                // Any other category hides the badge, so a row whose part changes to a colour
                // outside these categories drops a badge it showed earlier.
                uiSpriteMaterialIcon.enabled = false;
            }
        }
    }

    /// <summary>
    /// <wm> Update the visibility (on/off) of the action icons such as the visible(hide) button or delete button
    /// </wm>
    /// </summary>
    private void UpdateActionIcons()
    {
        if(PartItemMeta == null)
        {
            return;
        }

        // The hide button stays visible for a hidden part, and otherwise appears only while
        // hovering over an enabled part; the trash button needs hover on an enabled part. For
        // example, a hidden part that is not hovered shows a checked hide button and no trash
        // button.
        m_HideButton.gameObject.SetActive(PartItemMeta.Part.IsHided || (m_IsHover && PartItemMeta.Part.IsEnabled));
        m_HideButton.IsChecked = Part.IsHided;
        m_TrashButton.gameObject.SetActive(m_IsHover && PartItemMeta.Part.IsEnabled);
    }

    private void updateText()
    {
        if (!m_isStarted)
        {
            return;
        }
        if(PartItemMeta == null)
        {
            return;
        }
        // Modify the anchors of title label
        titleLabel.leftAnchor.absolute = 23 + PartItemMeta.Depth * 15;
        // The title starts 23 + 15 × depth from the left (depth 2 gives 53), and its anchors are
        // refreshed both before and after the text changes.
        titleLabel.UpdateAnchors();
        titleLabel.text = PartItemMeta.Title;
        titleLabel.UpdateAnchors();

        // The button widgets are looked up once and then re-anchored along with the title.
        if (m_HideWidget == null)
            m_HideWidget = m_HideButton.GetComponent<UIWidget>();
        m_HideWidget.UpdateAnchors();

        if (m_TrashWidget == null)
            m_TrashWidget = m_TrashButton.GetComponent<UIWidget>();
        m_TrashWidget.UpdateAnchors();
    }

    private void OnClick()
    {
        // Selection handling is left to StepList, which receives this row's meta.
        StepList.current.HandleOnClickPart(PartItemMeta);
    }

    private void OnDoubleClick()
    {
        Vector3 localPosition = Part.Position;
        // Part.Position is local to the model being edited; the combined parent matrix turns it
        // into the point that the current viewport's orbit control is centred on.
        Vector3 orbitTarget = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(localPosition);

        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl, orbitTarget, null);
    }

    private void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {
        // The switch uses the last entry of the menu history. For "Move to a step", the first
        // entry is the chosen step: the second space-separated word of its text is read as a
        // 1-based step number, so a text ending in " 3" picks Steps[2].
        SBMenuItem menuItem = itemHistory[0];
        bool removed;
        LDrawStep step;
        switch (itemHistory[itemHistory.Count - 1].OriginalText)
        {
            case "Copy":
                Script.Supports.IBuildModeCopyNPasteService.Instance.Copy();
                break;
            case "Delete":
                // Selected reference images are removed after the bricks. When the brick removal
                // reported a change, their removal is recorded as a sub-action, otherwise as a new
                // undo action; Hide and Show follow the same pattern.
                removed = BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);

                Script.Services.ReferenceImageService.Instance
                        .RemoveReferenceImages(SelectionManager.Instance.SelectingListSelectables.OfType<Studio.DataModel.Model.ReferenceImage>(),
                        removed ? Studio.Application.Actions.UndoType.SubAction : Studio.Application.Actions.UndoType.NewAction);
                break;
            case "Hide":
                {
                    bool hidden = BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);

                    SelectableHidingService.Instance.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables,
                                                                          true,
                                                                          hidden ? Studio.Application.Actions.UndoType.SubAction : Studio.Application.Actions.UndoType.NewAction);
                }
                break;
            case "Show":
                {
                    bool showed = BelleMexWrapper.Instance.showBricks(SelectionManager.Instance.SelectingList);

                    SelectableHidingService.Instance.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables,
                                                                          false,
                                                                          showed ? Studio.Application.Actions.UndoType.SubAction : Studio.Application.Actions.UndoType.NewAction);
                }
                break;
            case "Move to a new step":
                // Creates an empty step and assigns the selected parts to it, in sorted order.
                step = BelleMexWrapper.Instance.addEmptyStep(false);
                BelleMexWrapper.Instance.updateStepInfo(step, SelectionManager.Instance.SortedSelectingList);
                break;
            case "Move to a step":
                if (itemHistory.Count > 1){
                    LDrawStep step2 = null;
                    // The target step comes from the model of the part being edited when in that
                    // mode, otherwise from the loaded file's active model.
                    if (SubModelEditingManager.Instance.IsEditingPart)
                    {
                        step2 = SubModelEditingManager.Instance.EditingPart.Model.Steps[int.Parse(menuItem.OriginalText.Split(' ')[1]) - 1];
                    }
                    else
                    {
                        step2 = LoadedFileService.Instance.LoadedFile.ActiveModel.Steps[int.Parse(menuItem.OriginalText.Split(' ')[1]) - 1];
                    }
                    // The step's current parts are kept and the sorted selection is appended after
                    // them, since updateStepInfo receives the step's whole part list.
                    List<LDrawPart> partList = new List<LDrawPart>(step2.SubParts);
                    partList.AddRange(SelectionManager.Instance.SortedSelectingList);
                    BelleMexWrapper.Instance.updateStepInfo(step2, partList);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    ///     When need to update the state, set flag "IsNeedUpdateState" to true,
    ///     it need to update gameobject state on the next UI frame
    /// </summary>
    private void OnHandleMetaInfoModified()
    {
        PartItemMeta.IsNeedUpdateState = true;
    }

    public void OnClickDelete()
    {
        // Clear the selection
        if (StepList.current != null)
        {
            // Both the step selection and the brick selection are cleared, then only this row's
            // part is removed, whatever else was selected.
            StepList.current.clearSelctingStepList();
        }
        SelectionManager.Instance.clearSelection();

        BelleMexWrapper.Instance.removeBrick(Part);
    }

    private void OnToggleHide()
    {
        // The show and hide calls take lists, so the single part is wrapped in one; the part's
        // current hidden state decides which call is made.
        List<LDrawPart> list = new List<LDrawPart>();
        list.Add(Part);

        if (Part.IsHided)
        {
            BelleMexWrapper.Instance.showBricks(list);
        }
        else
        {
            BelleMexWrapper.Instance.hideBricks(list);
        }
    }

    /// <summary>
    ///     Called when mouse is on this gameObject
    /// </summary>
    private void OnHover2(GameObject obj, bool isOver)
    {
        // Shared by the row and both of its buttons (OnHover forwards here). Entering with a bound
        // meta points SelectionManager at this part.
        if(this.gameObject == null)
        {
            return;
        }
        if (isOver && PartItemMeta != null)
        {
            SelectionManager.Instance.PointingBrickInfo = new Script.Supports.PointingBrickInfo(Part, null, null, default(Vector3));
        }
        else
        {
            // When is mouse-out, reset step-list-item's background color to white or SBButtonColor.State.Hover state
            // But, UICamera.currentTouch also is null when canvas is NOT focus state
            if (UICamera.currentTouch == null ||
                (UICamera.currentTouch.current != this &&
                 UICamera.currentTouch.current != m_HideButton.gameObject &&
                 UICamera.currentTouch.current != m_TrashButton.gameObject))
            {
                // Reached when the pointer has really left the row: colours go back to Normal and
                // the pointed brick is cleared. Moving from the row onto one of its own buttons
                // takes the else branch and counts as still hovering, so the buttons stay shown.
                buttonColor.SetState(SBButtonColor.State.Normal, false);
                buttonColor2.SetState(SBButtonColor.State.Normal, false);

                SelectionManager.Instance.PointingBrickInfo = default(Script.Supports.PointingBrickInfo);
            }
            else
            {
                // For show m_TrashButton icons about mouse on this object on this moment
                isOver = true;
            }
        }
        m_IsHover = isOver;
        if (PartItemMeta != null)
        {
            // For an enabled row, Hover comes first, then Pressed for a selected part, then
            // Normal; a disabled row always shows Disabled.
            if (PartItemMeta.IsEnabled)
            {
                if (isOver)
                {
                    // To need to show m_TrashButton icon
                    buttonColor.SetState(SBButtonColor.State.Hover, false);
                    buttonColor2.SetState(SBButtonColor.State.Hover, false);
                }
                else if (Part.IsSelected)
                {
                    buttonColor.SetState(SBButtonColor.State.Pressed, false);
                    buttonColor2.SetState(SBButtonColor.State.Pressed, false);
                }
                else
                {
                    buttonColor.SetState(SBButtonColor.State.Normal, false);
                    buttonColor2.SetState(SBButtonColor.State.Normal, false);
                }
            }
            else
            {
                buttonColor.SetState(SBButtonColor.State.Disabled, false);
                buttonColor2.SetState(SBButtonColor.State.Disabled, false);
            }
        }
        // Refreshed last so the buttons follow the m_IsHover value just stored.
        UpdateActionIcons();
    }

    private void OnHover(bool isOver)
    {
        OnHover2(gameObject, isOver);
    }

    public void updateButtonAndTextColor()
    {
        if (buttonColor == null)
        {
            getComponents();
        }
        // A disabled row also turns off the colliders of the row and its hide button, so neither
        // reacts to the pointer; enabling turns them back on. The trash button's collider is left
        // as it is.
        if (PartItemMeta.IsEnabled)
        {
            if (Part.IsSelected)
            {
                buttonColor.SetState(SBButtonColor.State.Pressed, false);
                buttonColor2.SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                buttonColor.SetState(SBButtonColor.State.Normal, false);
                buttonColor2.SetState(SBButtonColor.State.Normal, false);
            }
            GetComponent<Collider>().enabled = true;
            m_HideButton.transform.GetComponent<Collider>().enabled = true;
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Disabled, false);
            buttonColor2.SetState(SBButtonColor.State.Disabled, false);
            GetComponent<Collider>().enabled = false;
            m_HideButton.transform.GetComponent<Collider>().enabled = false;
        }
    }

    private void UpdateLayout()
    {
        if (Part != null && Part.Model != null)
        {
            // The warning flag starts false on each layout. It is turned on for a BL item with no
            // colour info for its colour, for a null model, or for a BL item whose first mapping's
            // LDraw number differs from the original file name. The last two cases also set the
            // icon type, and the later one wins.
            PartItemMeta.IsShowWarningIcon = false;

            // Check color exist
            if (Part.Model.IsBLItem && Studio.Application.Services.Backend.IBrickMetaInfoService.Instance.GetColorInfo(Part.Model.ModelName,
                Studio.Application.Services.IColorLibrary.Instance.GetBLColorIdFromLDrawId(Part.ColorCode)) == null)
            {
                PartItemMeta.IsShowWarningIcon = true;
            }

            if (Part.Model.isNullModel)
            {
                PartItemMeta.IsShowWarningIcon = true;
                uiSpriteWarningIcon.GetComponent<BrickItem_WarningIcon>().WarningType = BrickItem_WarningIcon.BrickItem_WarningT.ModelingDataUnavailable;
            }

            if (Part.Model.IsBLItem && Part.Model.PartInfo != null)
            {
                // When no mapping exists, the ?. yields null, which differs from any non-null file
                // name and so raises the warning.
                if (PartInfoService.Instance.GetFirstMappingInfoFromBLItemNo(
                        Part.Model.PartInfo.BLItemNo)?.LDrawItemNo !=
                    Part.Model.OriginalFilenameIfExist)
                {
                    PartItemMeta.IsShowWarningIcon = true;
                    uiSpriteWarningIcon.GetComponent<BrickItem_WarningIcon>().WarningType = BrickItem_WarningIcon.BrickItem_WarningT.LDrawAlternative;
                }
            }
        }
        else if (Part != null)
        {
            // A part with no model at all always shows the modeling-data-unavailable warning.
            PartItemMeta.IsShowWarningIcon = true;
            var warningIcon = uiSpriteWarningIcon.GetComponent<BrickItem_WarningIcon>();
            warningIcon.WarningType = BrickItem_WarningIcon.BrickItem_WarningT.ModelingDataUnavailable;
        }

        uiSpriteWarningIcon.gameObject.SetActive(PartItemMeta.IsShowWarningIcon);

        // The icon background spans from 1 + 15 × depth to 15 + 15 × depth, so at depth 1 it
        // covers 16 to 30 and keeps the same width at every depth.
        uiSpriteIconBackground.leftAnchor.absolute = 1 + PartItemMeta.Depth * 15;
        uiSpriteIconBackground.rightAnchor.absolute = 15 + PartItemMeta.Depth * 15;

        uiSpriteWarningIcon.UpdateAnchors();
        uiSpriteIconBackground.UpdateAnchors();

        updateText();
    }

    private void initEventHandler()
    {
        // Requires getComponents to have run, since the onChange subscription below uses
        // titleLabel; a change in the label's size then reruns updateText.
        EventDelegate.Add(m_HideButton.onClick, OnToggleHide);

        EventDelegate.Add(m_TrashButton.onClick, OnClickDelete);

        m_HideButton.GetComponent<UIEventListener>().onHover += OnHover2;

        m_TrashButton.GetComponent<UIEventListener>().onHover += OnHover2;

        // Context menu choices from this row's popup go to OnSelectMenuItem.
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;

        titleLabel.onChange += new UIWidget.OnDimensionsChanged(updateText);
    }

    void getComponents()
    {
        // Expects children named Label, WarningIcon, Icon, Icon/Icon and Icon/Material, plus two
        // SBButtonColor components on this object; a missing one makes these lookups throw.
        titleLabel = transform.Find("Label").GetComponent<UILabel>();
        titleLabel.enabled = true;

        buttonColor = GetComponent<SBButtonColor>();
        buttonColor2 = GetComponents<SBButtonColor>()[1];

        uiSpriteWarningIcon = transform.Find("WarningIcon").GetComponent<UISprite>();
        uiSpriteIcon = transform.Find("Icon").Find("Icon").GetComponent<UISprite>();
        uiSpriteIconBackground = transform.Find("Icon").GetComponent<UISprite>();
        uiSpriteMaterialIcon = transform.Find("Icon").Find("Material").GetComponent<UISprite>();
        uiSpriteIcon.enabled = true;
        uiSpriteIconBackground.enabled = true;
    }

    void Start()
    {
        getComponents();
        initEventHandler();
        // Set last so that UpdateAll only runs after the components and handlers exist.
        m_isStarted = true;
    }

    /// <summary>
    ///     Called when mouse start or stop hovering this object
    /// </summary>
    /// <param name="isShow">True if mouse starts hovering this object.
    ///                      False if the mouse stops hovering this object.
    ///                      This function is NOT called if the the mouse stops hovering and then directly
    ///                          starts hovering another object.</param>
    void OnTooltip(bool isShow)
    {
        // Nothing happens when the tooltip closes, and no tooltip is shown when there is neither a
        // mapping nor a model.
        if (isShow && Part != null)
        {
            // The tooltip shows the PriviNex item number and description when a mapping exists.
            // Otherwise it falls back to the model's name and description.
            string blItemNo = PartInfoService.Instance.GetBLItemNoFromLDraw(Part.PartName);
            string metaInfoDescription = PartInfoService.Instance.GetBLDescriptionFromLDrawItemNo(Part.PartName);
            if (blItemNo != null)
            {
                Services.TooltipService.Instance.ShowTooltip(blItemNo + ": " + metaInfoDescription);
            }
            else if (Part.Model != null)
            {
                Services.TooltipService.Instance.ShowTooltip(Part.Model.ModelName + ": " + Part.Model.Description);
            }
        }
    }

    private void OnDestroy()
    {
        // The back-link is cleared only if the meta still names this row. The hover handlers added
        // in initEventHandler are removed, and the started flag is reset so later UpdateAll calls
        // return false.
        if(m_partItemMeta != null && m_partItemMeta.PartItem == this)
        {
            m_partItemMeta.PartItem = null;
        }
        if(m_HideButton != null)
            m_HideButton.GetComponent<UIEventListener>().onHover -= OnHover2;
        if(m_TrashButton != null)
            m_TrashButton.GetComponent<UIEventListener>().onHover -= OnHover2;
        m_isStarted = false;
    }
}
