/*
 * Edits a free text box on an instruction page: an NGUI input label inside a rectangle that can be
 * dragged, resized and rotated, with an optional rounded border. Events from ItemMeta only raise
 * dirty flags, and Update applies them once per frame. ContentRect stores x and y as fractions of
 * the main widget and width and height in millimetres. Edits from dragging, resizing, rotating,
 * typing and the depth menu are sent through BelleMexWrapper. For text and rotation changes, the
 * old value is put back on the data first and the new value is passed as an argument.
 * ComponentScale multiplies pixel sizes, IsForRendering turns off selection handling, and ItemMeta
 * must be set before Start.
 */
using System;
using UnityEngine;
using Studio.DataModel.Camera;
using Script.InstructionMaker;

using Script.Services;
using Zenject;

public class Ins_PageDesign_TextItem : MonoBehaviour, IDepthSetter {
    public UIWidget m_Rect;
    public UIWidget m_MainWidget;
    public BoxCollider m_Collider_Input;
    public UIInput m_Input;
    public GameObject m_GameObject_ResizeBars;
    public GameObject m_GameObject_RotationHandle;
    public UIEventListener m_EventListener_RotationHandle;
    public GameObject m_GameObject_OverlayPanel;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public SBRoundedRect m_RoundedRect_Border;

    /// <summary>
    /// Starts true so the first Update performs a full refresh.
    /// </summary>
    bool m_IsNeedUpdateAll = true;

    /// <summary>
    /// Snapshots taken at rotation drag-start and at input focus. They are written back onto the
    /// data just before the change is sent.
    /// </summary>
    float prevFloatValue;
    string prevStringValue;

    Ins_PageDesign_TextItemMeta m_ItemMeta;
    
    public Ins_PageDesign_TextItemMeta ItemMeta {
        get {
            return m_ItemMeta;
        }
        set {
            // Swapping metas moves all three event subscriptions over to the new meta and forces a
            // full refresh.
            if (m_ItemMeta == value) {
                return;
            }
            RemoveEventHandler();
            m_ItemMeta = value;
            AddEventHandler();
            IsNeedUpdateAll = true;
        }
    }

    public Ins_PageDesign_PageItem ParentPage { get; set; }

    bool IsHover { get; set; }
    public bool IsForRendering { get; set; }
    /// <summary>
    /// Starts at 0 until a caller assigns it. Every scaled pixel size and the label-height
    /// conversion use this value.
    /// </summary>
    public int ComponentScale { get; set; }

    public bool IsNeedUpdateAll {set{m_IsNeedUpdateAll = value;} get {return m_IsNeedUpdateAll;}}
    public bool IsNeedUpdateDepth { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }

    public int Depth {
        set {
            ItemMeta.ItemData.Depth = value;
        }
    }

    #region Zenject DI
    Ins_FontManager _fontManager;

    [Inject]
    public void Init(Ins_FontManager fontManager)
    {
        _fontManager = fontManager;
    }
    #endregion

    #region Watch Events
    void AddEventHandler() {
        // The null guard lets ItemMeta be set from or to null without touching events.
        if (m_ItemMeta == null) {
            return;
        }
        m_ItemMeta.OnChanged += HandleChanged;
        m_ItemMeta.OnDepthChanged += HandleDepthChanged;
        m_ItemMeta.OnSelectionStateChanged += HandleChangedSelectionState;
    }
    void RemoveEventHandler() {
        if (m_ItemMeta == null) {
            return;
        }
        m_ItemMeta.OnChanged -= HandleChanged;
        m_ItemMeta.OnDepthChanged -= HandleDepthChanged;
        m_ItemMeta.OnSelectionStateChanged -= HandleChangedSelectionState;
    }

    /// <summary>
    /// The three handlers only set flags. The actual work is deferred to the next Update.
    /// </summary>
    void HandleChanged() {
        IsNeedUpdateAll = true;
    }

    void HandleDepthChanged() {
        IsNeedUpdateDepth = true;
    }

    void HandleChangedSelectionState() {
        IsNeedUpdateSelectionState = true;
    }
    #endregion


    void Start () {
        initEventListner ();

        // Copies the stored depth onto the DepthController and flags a recalculation for the first
        // Update.
        GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;
        
        HandleSelectingComponentChanged();
    }

    void OnDestroy() {
        RemoveEventHandler();

        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

    void initEventListner() {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

        m_Rect.GetComponent<UIEventListener>().onDragStart += (obj) => {
            // Marks m_Rect as the page's dragging component until the drag ends.
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_Rect;
        };

        m_Rect.GetComponent<UIEventListener>().onDragEnd += (obj) => {
            // A finished move is committed as a layout change before the dragging marker is
            // cleared.
            HandleUpdateLayout();
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
        };

        m_Rect.GetComponent<UIEventListener>().onHover += (obj, isOver) => {
            IsHover = isOver;
            IsNeedUpdateSelectionState = true;
        };

        m_Rect.GetComponent<UIEventListener>().onClick += (obj) => {
            // The first click selects the item. A click on an already selected item enables the
            // input collider and focuses the text for editing.
            if (!ItemMeta.IsSelected) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
            } else {
                m_Collider_Input.enabled = true;
                m_Input.isSelected = true;
            }
        };

        // Each resize bar commits the new layout when its drag ends.
        foreach (var l in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>()) {
            l.onDragEnd += (obj) => {
                HandleUpdateLayout();
            };
        }

        EventDelegate.Add(m_Input.onChange, delegate() {
            

        });
        EventDelegate.Add(m_Input.onSelected, delegate() {
            // Remembers the text before editing starts. The editing flag lets UpdateContents
            // re-focus the input when it rebuilds.
            prevStringValue = ItemMeta.ItemData.TextValue;
            ItemMeta.IsEditing = true;
        });
        EventDelegate.Add(m_Input.onDeselected, delegate() {
            Ins_TextItemData itemData = ItemMeta.ItemData;

            ItemMeta.IsEditing = false;

            string newValue = m_Input.value;


            // Text that has not changed only refreshes the display and records no edit.
            if (newValue.Equals(ItemMeta.ItemData.TextValue)) {
                UpdateContents();
                return;
            }

            // The rectangle is grown to fit the new text before the old text is restored on the
            // data and the new text is sent.
            Rect exanpedContentRect = this.GetExpandedContentRectToFitText();

            m_ItemMeta.ItemData.TextValue = this.prevStringValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(
                itemData,
                newValue,
                exanpedContentRect,
                itemData.Rotation, itemData.FontFamily, itemData.FontStyle, itemData.FontSize, itemData.FontColor,
                itemData.LetterSpacing, itemData.LineHeight,
                itemData.HorizontalAlignment, itemData.VerticalAlignment,
                itemData.ShowBorder, itemData.BorderThickness, itemData.BorderRadius, itemData.BorderColor,
                true);

            UpdateContents();
        });

        m_EventListener_RotationHandle.onDrag += (obj, delta) => {
            // The rotation is the angle from screen up to the line from the item's screen centre
            // to the mouse. With the mouse directly right of centre, eulerAngles.z reads 270.
            Vector3 npos = UICamera.currentCamera.WorldToScreenPoint(m_Rect.worldCenter);
            npos.z = 0;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up,  Input.mousePosition - npos);
            m_Rect.transform.rotation = rotation;
            ItemMeta.ItemData.Rotation = rotation.eulerAngles.z;
        };

        m_EventListener_RotationHandle.onDragStart += (obj) => {
            // The start angle is kept so that the drag-end handler can restore it before sending
            // the final angle.
            this.prevFloatValue = ItemMeta.ItemData.Rotation;
        };
        m_EventListener_RotationHandle.onDragEnd += (obj) => {
            Ins_TextItemData itemData = ItemMeta.ItemData;
            float newRotation = itemData.Rotation;
            itemData.Rotation = this.prevFloatValue;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(
                itemData,
                itemData.TextValue,
                itemData.ContentRect,
                newRotation, itemData.FontFamily, itemData.FontStyle, itemData.FontSize, itemData.FontColor,
                itemData.LetterSpacing, itemData.LineHeight,
                itemData.HorizontalAlignment, itemData.VerticalAlignment,
                itemData.ShowBorder, itemData.BorderThickness, itemData.BorderRadius, itemData.BorderColor,
                true);
        };

        m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) => {
            var itemString = item.OriginalText;
            // Delete, Copy, Cut and Paste go to the menu handler by their literal text. Any other
            // entry is treated as a depth command.
            if (itemString == "Delete" || itemString == "Copy" || itemString == "Cut" || itemString == "Paste"){
                if (Ins_MenuHandler.Current != null) {
                    Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText, null);
                }
            } else {
                int oldDepth = m_ItemMeta.ItemData.Depth;
                GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                int newDepth = m_ItemMeta.ItemData.Depth;
            
                // Apply Depth
                if (newDepth > oldDepth) {
                    BelleMexWrapper.Instance.Ins_PageDesign_TextItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth - 1, newDepth + 1, true);
                } else {
                    BelleMexWrapper.Instance.Ins_PageDesign_TextItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth + 1, newDepth - 1, true);
                }
            }
            
        };
    }

    /// <summary>
    /// Only grows the rectangle and never shrinks it. If the label is shorter than the rectangle,
    /// the stored rectangle is returned unchanged.
    /// </summary>
    Rect GetExpandedContentRectToFitText() {
        Rect itemRect = ItemMeta.ItemData.ContentRect;
        // The label height is divided by ComponentScale to get unscaled pixels before converting
        // to millimetres.
        float labelHeightInMili = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili((float)m_Input.label.height / ComponentScale);
        if (itemRect.height < labelHeightInMili) {
            float diffHeightInMili = labelHeightInMili - itemRect.height;
            float diffInpixel = Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(diffHeightInMili) * ComponentScale;
            float axisVerticalRatio;
            // The weight decides which edge stays put. Top alignment (1) lowers the bottom edge by
            // the full difference, so the top stays fixed. Center (0.5) moves it half as much.
            // Bottom and unknown values (0) keep the bottom edge.
            switch(m_ItemMeta.ItemData.VerticalAlignment) {
                case Ins_TextItemData.VerticalAlignmentT.Top:
                    axisVerticalRatio = 1;
                    break;

                case Ins_TextItemData.VerticalAlignmentT.Center:
                    axisVerticalRatio = 0.5f;
                    break;

                case Ins_TextItemData.VerticalAlignmentT.Bottom:
                    axisVerticalRatio = 0;
                    break;

                default:
                    axisVerticalRatio = 0;
                    break;
            }
            
            itemRect.height = itemRect.height + diffHeightInMili;
            // The y value is a fraction of the main widget, so the pixel growth is divided by its
            // height. For example, 50 pixels over a 1000-pixel page at weight 1 moves y by 0.05.
            itemRect.y -= diffInpixel / m_MainWidget.height * axisVerticalRatio;
        }
        return itemRect;
    }

	// Update is called once per frame
	void Update () {
        if (m_ItemMeta == null) {
            return;
        }

        // A full update takes priority because UpdateAll already includes the selection refresh.
        // Depth is handled independently in the same frame.
        if (IsNeedUpdateAll) {
            UpdateAll();
        }  else if (IsNeedUpdateSelectionState) {
            UpdateSelectionState();
        }

        if (IsNeedUpdateDepth) {
            IsNeedUpdateDepth = false;
            // The stored depth is reapplied and recalculated once, then the flag is cleared.
            GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecalculateDepth();
        }
    }

    void HandleSelectingComponentChanged() {
        if (IsForRendering == false) {
            // Selection is decided by identity with the page view's SelectingTextItemMeta. Overlay
            // changes are deferred to Update.
            ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingTextItemMeta;
            if (ItemMeta.IsSelected) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            } else {
                // The shared depth controller is cleared only if it still belongs to this item.
                if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
                    Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
                }
            }
            IsNeedUpdateSelectionState = true;
        }
    }

    void UpdateSelectionState() {
        // The flag is cleared first, so a selection change during this call is picked up next
        // frame.
        IsNeedUpdateSelectionState = false;

        if (IsForRendering == false) {
            if (ItemMeta.IsSelected || IsHover) {
                m_GameObject_OverlayPanel.SetActive(true);
                // Hover alone shows only the overlay. The rotation handle and resize bars appear
                // only while selected. Render-only items, or items neither hovered nor selected,
                // hide the overlay and disable the input collider.
                m_GameObject_RotationHandle.SetActive(ItemMeta.IsSelected);
                m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
                return;
            }
        }
        m_GameObject_OverlayPanel.SetActive(false);
        m_Collider_Input.enabled = false;
    }

    void HandleUpdateLayout(){
        if (ItemMeta == null) {
            return;
        }

        Ins_TextItemData itemData = ItemMeta.ItemData;
        // Resize the rect because the size of text has been changed
        Rect lRect = new Rect((m_Rect.transform.localPosition.x - m_Rect.width/2) / m_MainWidget.width, 
                                (m_Rect.transform.localPosition.y - m_Rect.height/2) / m_MainWidget.height, 
                                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width), 
                                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height));

        BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(
            itemData,
            itemData.TextValue,
            lRect,
            itemData.Rotation, itemData.FontFamily, itemData.FontStyle, itemData.FontSize, itemData.FontColor,
            itemData.LetterSpacing, itemData.LineHeight,
            itemData.HorizontalAlignment, itemData.VerticalAlignment,
            itemData.ShowBorder, itemData.BorderThickness, itemData.BorderRadius, itemData.BorderColor,
            true);

        // Set pos&size manually because UI Draggable Script does not update size
        // instantly when its size has been updated
        m_Rect.SetRect(itemData.ContentRect.x * m_MainWidget.width, itemData.ContentRect.y * m_MainWidget.height, 
                        Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.width), Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.height));
    }

	/**
	 * Update Component
	 */
    public void UpdateAll() {
        UpdateContents();
        UpdateSelectionState();
    }

    void UpdateContents() {
        if (m_ItemMeta == null) {
            return;
        }

        // The flag is cleared up front, so an early return from a later error does not trigger a
        // retry every frame.
        IsNeedUpdateAll = false;

        UILabel labelInput = m_Input.label;
        var itemData = m_ItemMeta.ItemData;

        // The font is reloaded only when the family, style or pixel size differs from what the
        // label already has.
        int fontSizeInPx = Ins_FontManager.ConvertFontSizePointsToPixels(itemData.FontSize);
        if (labelInput.ambigiousFont.name.Equals(itemData.FontFamily) == false
            || labelInput.fontStyle != itemData.FontStyle
            || labelInput.fontSize != fontSizeInPx) {
            _fontManager.ChangeFontForLabel(labelInput, itemData.FontFamily, itemData.FontStyle, fontSizeInPx);
        }

        // Scaled copies use the pixel size multiplied by the scale.
        if (ComponentScale != 1) {
            labelInput.fontSize = fontSizeInPx * ComponentScale;
        }

        // Resizing cannot go below one font size in either direction, and width is capped at 4096
        // pixels.
        var resizeScripts = m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIDragResize>();
        foreach (var eachResizeScript in resizeScripts) {
            eachResizeScript.minWidth = fontSizeInPx;
            eachResizeScript.minHeight = fontSizeInPx;
            eachResizeScript.maxWidth = 4096;
        }

        labelInput.color = itemData.FontColor;
        labelInput.pivot = itemData.Pivot();

        // Values not listed leave the label's current alignment unchanged.
        switch(itemData.HorizontalAlignment) {
            case Ins_TextItemData.HorizontalAlignmentT.Left:
                labelInput.alignment = NGUIText.Alignment.Left;
                break;

            case Ins_TextItemData.HorizontalAlignmentT.Center:
                labelInput.alignment = NGUIText.Alignment.Center;
                break;

            case Ins_TextItemData.HorizontalAlignmentT.Right:
                labelInput.alignment = NGUIText.Alignment.Right;
                break;

            case Ins_TextItemData.HorizontalAlignmentT.Justify:
                labelInput.alignment = NGUIText.Alignment.Justified;
                break;
        }

        Vector3 labelPos = labelInput.transform.localPosition;
        // Top pins the label's top to the input, Bottom pins its bottom to the rectangle, and
        // Center leaves it unanchored at y 0. Values not listed leave the label as it was.
        switch(itemData.VerticalAlignment) {
            case Ins_TextItemData.VerticalAlignmentT.Top:
                labelInput.transform.localPosition = new Vector3(labelPos.x, m_Rect.height / 2.0f, 0);
                labelInput.bottomAnchor.target = null;
                labelInput.topAnchor.Set(m_Input.transform, 1f, 0);
                break;

            case Ins_TextItemData.VerticalAlignmentT.Center:
                labelInput.transform.localPosition = new Vector3(labelPos.x, 0, 0);
                labelInput.topAnchor.target = null;
                labelInput.bottomAnchor.target = null;
                break;

            case Ins_TextItemData.VerticalAlignmentT.Bottom:
                labelInput.transform.localPosition = new Vector3(labelPos.x, -m_Rect.height / 2.0f, 0);
                labelInput.topAnchor.target = null;
                labelInput.bottomAnchor.Set(m_Rect.transform, 0f, 0);
                break;
        }
        m_Input.Start();
        m_Input.value = itemData.TextValue;
        m_Input.activeTextColor = itemData.FontColor;
        m_Input.defaultColor = itemData.FontColor;
        m_Input.caretColor = itemData.FontColor;
        labelInput.spacingX = itemData.LetterSpacing;
        labelInput.spacingY = itemData.LineHeight;
        m_Rect.transform.rotation = Quaternion.Euler(new Vector3(0, 0, itemData.Rotation));

        // While the item is being edited, the rebuild re-focuses the input, except while the
        // overlay shadow is showing.
        if (ItemMeta.IsEditing && !PanelForOverlay.IsShowingShadow) {
            m_Input.isSelected = true;
        }

        // A width or height within 0.001 of zero means no layout is stored yet. In that case the
        // current widget size is saved in millimetres without notification, and otherwise the
        // widget is placed from the data at scaled size.
        if (Vertex.FastApproximately(itemData.ContentRect.height, 0, 0.001f) || Vertex.FastApproximately(itemData.ContentRect.width, 0, 0.001f)) {
            itemData.ContentRectWONotification = new Rect(0, 0, Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width), Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height));
        } else {
            m_Rect.SetRect(itemData.ContentRect.x * m_MainWidget.width, itemData.ContentRect.y * m_MainWidget.height, Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.width) * ComponentScale, Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(itemData.ContentRect.height) * ComponentScale);
        }

        UpdateBgColor();

        // Anchors are reset after their targets and the label position change, so the new settings
        // take effect this frame.
        labelInput.ResetAnchors();
        labelInput.UpdateAnchors();
    }

    public void UpdateBgColor() {
        if (m_RoundedRect_Border != null) {
            var width = m_Rect.width;
            var height = m_Rect.height;

            // A hidden border, or a thickness of 0 or less, draws with zero thickness and radius.
            // The fill is always clear, so only the border line is drawn.
            if (ItemMeta.ItemData.ShowBorder == false || ItemMeta.ItemData.BorderThickness <= 0) {
                m_RoundedRect_Border.UpdateTexture(width, height, Color.clear, 0, ItemMeta.ItemData.BorderColor, 0, false, 0);
            } else {
                m_RoundedRect_Border.UpdateTexture(width, height, Color.clear, ItemMeta.ItemData.BorderThickness * ComponentScale, ItemMeta.ItemData.BorderColor, ItemMeta.ItemData.BorderRadius * ComponentScale, false, 4);
            }

            // The border object is active exactly when ShowBorder is on, even when the drawn
            // thickness is zero.
            if(ItemMeta.ItemData.ShowBorder == false) {
                m_RoundedRect_Border.gameObject.SetActive(false);
            } else {
                m_RoundedRect_Border.gameObject.SetActive(true);
            }
            
            // Fill up the parent area
            UITexture textureComponent = m_RoundedRect_Border.GetComponent<UITexture>();
            // Each edge of the border texture extends 8 pixels times ComponentScale beyond the
            // rectangle. At scale 2 that is 16 pixels on every side.
            textureComponent.leftAnchor.absolute = -4 * 2 * ComponentScale;
            textureComponent.rightAnchor.absolute = 4 * 2* ComponentScale;
            textureComponent.topAnchor.absolute = 4 * 2 * ComponentScale;
            textureComponent.bottomAnchor.absolute = -4 * 2 * ComponentScale;
        }
    }
}
