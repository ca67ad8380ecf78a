/*
 * Edits the style of one selected size guide item through a property panel. It copies the item's
 * values into buttons, sprites, popup menus and text fields, and turns user edits into calls on
 * _belleMexWrapper. HandleOnSelectingComponentChanged binds the item from the page view and hooks
 * the item's DataChanged and StyleChanged events to InitComponents, which rebuilds the controls.
 * InitEventHandlers wires every control, and each edit ends in one
 * Ins_PageDesign_StepItem_ChangePartSizeGuide call that carries the full set of values. Text
 * fields and colour pickers preview by writing to the item, then put the captured old values back
 * just before that call. CleanUp detaches from the static events and from the bound item.
 */
using InstructionMaker;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Start, InitComponents, InitEventHandlers and CleanUp overrides plug into
/// Base_PageDesign_Property. _belleMexWrapper and CurrentStyleData are used here without being
/// declared in this class, so they are inherited members.
/// </summary>
public class Ins_PageDesign_Properties_SizeGuide     
    : Base_PageDesign_Property
{
    /// <summary>
    /// Layout root for the panel's rows. It is laid out again on Start and after each new
    /// selection, but not on every InitComponents refresh, so a refresh that changes text length
    /// does not move rows by itself.
    /// </summary>
    public UIFlow m_Flow;
    /// <summary>
    /// Scroll view around the flow. Reposition resets it after the flow has laid out, so its bounds
    /// match the rows.
    /// </summary>
    public UIScrollView m_ScrollView;

    /// <summary>
    /// InitComponents disables both buttons while IsPartSizeGuideUseGlobalStyle is true. Revert
    /// resends the item's own values with the revert flag set. UpdateGlobal sends them together
    /// with CurrentStyleData to Ins_PageDesign_Style_PartSizeGuide.
    /// </summary>
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;
    /// <summary>
    /// Fill controls for the guide itself. The checkbox toggles IsPartSizeGuideUseBackground, the
    /// tile opens a colour picker, and InitComponents tints the sprite inside the tile with
    /// PartSizeGuideBgColor.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    /// <summary>
    /// Border controls for the guide itself. The checkbox toggles IsPartSizeGuideUseBorder, and the
    /// tile and sprite handle PartSizeGuideBorderColor. Thickness is edited by the menu and the
    /// text field that follow.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    /// <summary>
    /// Thickness text is the integer followed by "px", for example 2 shown as "2px". Its onChange
    /// handler strips every "px" before int.Parse.
    /// </summary>
    public UIInput m_Input_Colors_Border;
    /// <summary>
    /// The radius menu and text field both edit PartSizeGuideBorderRadius, an int shown without any
    /// suffix.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Border_Radius;
    /// <summary>
    /// Font controls for the guide text. InitComponents only sets the menu labels. A menu choice is
    /// read from the chosen item's OriginalText, taken as is for the typeface, parsed as a
    /// FontStyle name for the weight and as an int for the size.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Weight;
    public SBPopupListRoot m_PopUpRoot_Size;
    /// <summary>
    /// Font size field. It holds plain integer text, which its onChange handler parses with
    /// int.Parse.
    /// </summary>
    public UIInput m_Input_Size;
    /// <summary>
    /// Font colour tile. Clicking it opens a picker, and the sprite shows PartSizeGuideFontColor.
    /// </summary>
    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;
    /// <summary>
    /// Padding fields for left, right, bottom and top, which are stored in x, y, z and w of
    /// PartSizeGuidePaddingInMm. They show values in PaddingUnit while the item keeps millimetres,
    /// and every read and write converts between the two.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Padding unit menu. Its OriginalText must parse as an Ins_StyleHelper.LengthUnitT member
    /// name.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Unit;
    /// <summary>
    /// Spacing fields edit x and y of PartSizeGuideAssemblyMarginInMm and are shown in PaddingUnit.
    /// m_PopUpRoot_SpacingUnit writes that same PaddingUnit rather than a unit of its own.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;
    /// <summary>
    /// Visibility of the length label: tab 0 shows it and tab 1 hides it. The On and Off buttons
    /// drive this tab control and send no change themselves.
    /// </summary>
    public SBTabControl m_TabControl_Visible;
    public SBButton m_Button_Visible_On;
    public SBButton m_Button_Visible_Off;
    /// <summary>
    /// The length label controls mirror the guide's own fill, border and font controls but edit the
    /// PartSizeGuideLength* values. Every commit from them also sends true for
    /// IsPartSizeGuideUseLengthIndicator, so editing the label makes it visible.
    /// </summary>
    public SBButton m_Button_Length_Fill_CheckBox;
    public SBButton m_Button_Length_Fill_Tile;
    public UISprite m_Sprite_Length_Fill_Tile;
    public SBButton m_Button_Length_Border_CheckBox;
    public SBButton m_Button_Length_Border_Tile;
    public UISprite m_Sprite_Length_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Length_Border;
    public UIInput m_Input_Length_Border;
    public SBPopupListRoot m_PopUpRoot_Length_Typeface;
    public SBPopupListRoot m_PopUpRoot_Length_Weight;
    public SBPopupListRoot m_PopUpRoot_Length_Size;
    public UIInput m_Input_Length_Size;
    public SBButton m_Button_Length;
    public UISprite m_Sprite_Length;

    /// <summary>
    /// The item being edited, or null until a size guide with meta has been selected. Only
    /// HandleOnSelectingComponentChanged replaces it, and it moves the DataChanged and StyleChanged
    /// subscriptions to the new item at the same time.
    /// </summary>
    private InstructionMaker.DataV2.SizeGuideItemData _currentSizeGuideItemData;
    /// <summary>
    /// These snapshots are taken in a text field's onSelected and read back in its onDeselected.
    /// They are shared: prevUseGlobal by every text field, prevUseBorder and prevBorderThickness by
    /// both border fields, and prevFontSize by both size fields. Colour pickers use locals instead.
    /// </summary>
    private bool prevUseGlobal;
    private bool prevUseBorder;
    private int prevBorderThickness;
    /// <summary>
    /// Written and read only by the radius field.
    /// </summary>
    private int prevBorderRadius;
    private float prevScale;
    private int prevFontSize;
    private Vector4 prevPadding;
    private Vector2 prevAssemblyMargin;

    /// <summary>
    /// Selection is picked up before base.Start. Going by the override names, base.Start runs
    /// InitComponents and InitEventHandlers, and InitComponents returns early while no item is
    /// bound.
    /// </summary>
    public override void Start()
    {
        // The static selection event reports only later changes, and it is subscribed only in
        // InitEventHandlers. This direct call is what binds a size guide that was already selected
        // when the panel started.
        HandleOnSelectingComponentChanged();
        base.Start();
        // If an item was bound above, Reposition has already run once. This call also covers the
        // case where nothing was bound, after base.Start has run.
        Reposition();
    }

    /// <summary>
    /// Copies the bound item's values into every control. This runs on selection, on item or style
    /// change events, and on global style changes, so it must be repeatable without side effects.
    /// </summary>
    protected override void InitComponents()
    {
        // Nothing is bound until a size guide has been selected, and every control keeps its
        // previous contents until then.
        if (_currentSizeGuideItemData == null)
            return;

        // Revert and Update Global only make sense once the item has diverged from the global
        // style, so both are disabled while it still follows it.
        if (!_currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        // The fill checkbox handler never reads IsChecked back. This assignment is what keeps the
        // box in line with the item after each commit.
        m_Button_Colors_Fill_CheckBox.IsChecked = _currentSizeGuideItemData.IsPartSizeGuideUseBackground;
        m_Sprite_Colors_Fill_Tile.color = _currentSizeGuideItemData.PartSizeGuideBgColor;

        // The border flag and the thickness text are set independently. The thickness is shown
        // even while the border is off, so the field keeps the stored value, for example 2 as
        // "2px".
        m_Button_Colors_Border_CheckBox.IsChecked = _currentSizeGuideItemData.IsPartSizeGuideUseBorder;
        // Fields that have focus are skipped. This method also runs while the user types, through
        // the item's change events, and rewriting the text would fight the caret and the partial
        // input.
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set($"{_currentSizeGuideItemData.PartSizeGuideBorderThickness.ToString()}px", false);        
        m_Sprite_Colors_Border_Tile.color = _currentSizeGuideItemData.PartSizeGuideBorderColor;

        // Radius text has no suffix, matching the radius onChange handler, which parses the raw
        // text.
        if (!m_Input_Border_Radius.isSelected)
            m_Input_Border_Radius.Set(_currentSizeGuideItemData.PartSizeGuideBorderRadius.ToString() ?? "", false);

        // Only the menu labels are set here, and the menus' own selection is left alone. Their
        // handlers read the chosen item's OriginalText instead.
        m_PopUpRoot_Typeface.valueLabel.text = _currentSizeGuideItemData.PartSizeGuideFontFamily;
        // FontStyle.ToString gives the enum member name, the same text the weight menu handler
        // passes to Enum.Parse.
        m_PopUpRoot_Weight.valueLabel.text = _currentSizeGuideItemData.PartSizeGuideFontStyle.ToString();
        // Written as a plain integer, the form the size onChange handler accepts.
        if (!m_Input_Size.isSelected)
            m_Input_Size.Set(_currentSizeGuideItemData.PartSizeGuideFontSize.ToString() ?? "", false);
        m_Sprite_Color.color = _currentSizeGuideItemData.PartSizeGuideFontColor;

        // Padding is stored in millimetres and shown in the item's PaddingUnit. Each field
        // converts from Millimeters to that unit with the same arguments OnChangeUnit uses, so
        // both paths show identical text.
        if (!m_Input_PaddingLeft.isSelected)
            m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        // The right side comes from y, the same index mapping that OnChangeUnit and the padding
        // onChange handlers use.
        if (!m_Input_PaddingRight.isSelected)
            m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        // The bottom side comes from z.
        if (!m_Input_PaddingBottom.isSelected)
            m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        // The top side comes from w.
        if (!m_Input_PaddingTop.isSelected)
            m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        // Spacing uses the same unit as padding; there is no separate spacing unit on the item.
        if (!m_Input_SpacingX.isSelected)
            m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        // Spacing Y comes from y of the assembly margin, converted with the same arguments as
        // padding.
        if (!m_Input_SpacingY.isSelected)
            m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentSizeGuideItemData.PaddingUnit, 3).ToString() ?? "", false);

        // Both labels are written from the one PaddingUnit value, so the two menus cannot show
        // different units after a refresh.
        m_PopUpRoot_Unit.valueLabel.text = _currentSizeGuideItemData.PaddingUnit.ToString();
        m_PopUpRoot_SpacingUnit.valueLabel.text = _currentSizeGuideItemData.PaddingUnit.ToString();

        // Tab 0 means the length label is shown and tab 1 means hidden. The false argument is
        // assumed to stop onActived from firing, so a refresh does not send a change.
        m_TabControl_Visible.SetActiveTab(_currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator ? 0 : 1, false);
        // The length label's fill, border and font values are shown whether the label is visible
        // or not, so the user can edit them while it is hidden.
        m_Button_Length_Fill_CheckBox.IsChecked = _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground;
        m_Sprite_Length_Fill_Tile.color = _currentSizeGuideItemData.PartSizeGuideLengthBgColor;

        m_Button_Length_Border_CheckBox.IsChecked = _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
        // The length border uses the same "px" format and the same focus check as the guide's own
        // border field.
        if (!m_Input_Length_Border.isSelected)
            m_Input_Length_Border.Set($"{_currentSizeGuideItemData.PartSizeGuideLengthBorderThickness.ToString()}px", false);
        m_Sprite_Length_Border_Tile.color = _currentSizeGuideItemData.PartSizeGuideLengthBorderColor;

        m_PopUpRoot_Length_Typeface.valueLabel.text = _currentSizeGuideItemData.PartSizeGuideLengthFontFamily;
        m_PopUpRoot_Length_Weight.valueLabel.text = _currentSizeGuideItemData.PartSizeGuideLengthFontStyle.ToString();
        // Skipped while it has focus, like the other text fields.
        if (!m_Input_Length_Size.isSelected)
            m_Input_Length_Size.Set(_currentSizeGuideItemData.PartSizeGuideLengthFontSize.ToString() ?? "", false);        
        m_Sprite_Length.color = _currentSizeGuideItemData.PartSizeGuideLengthFontColor;
    }

    /// <summary>
    /// Every handler below follows one of two patterns. Immediate controls (checkboxes and menus)
    /// send one ChangePartSizeGuide call that carries all fields, with the edited one replaced.
    /// Live controls (text fields and colour pickers) write straight to the item for preview, then
    /// on commit restore the old values and send the new one in a single call. That restore is what
    /// lets the change call see a real before and after state.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // This subscription is static. CleanUp removes it, and without that a destroyed panel
        // would still receive selection changes.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

        EventDelegate.Add(m_Button_Revert.onClick,
            () => 
            {
                // The second argument is true only here, and every field is passed back unchanged.
                // The change call is assumed to handle the revert itself, based on that flag.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, true, _currentSizeGuideItemData.ContentRect, 
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor, 
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Unlike the item change calls, this one takes CurrentStyleData before the item and has no
        // revert flag or ContentRect. All values are read from the item when the button is
        // clicked.
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, 
            () =>
            {
                // Pushes this item's current values into CurrentStyleData, so they become the
                // global part size guide style.
                _belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(CurrentStyleData, _currentSizeGuideItemData, 
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Global style and unit changes can alter what this item shows while it follows the global
        // style, so both trigger a rebuild.
        EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide, InitComponents);
        // InitComponents skips focused fields, so a global unit change does not overwrite text
        // that is being typed. OnChangeUnit, used by this panel's own unit menus, does overwrite
        // it.
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // Example: with the fill on, a click sends UseBackground false and every other value
        // unchanged, including PartSizeGuideBgColor, so turning the fill back on later restores
        // the same colour.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick,
            () =>
            {
                // The checkbox sends the inverse of the stored flag rather than reading IsChecked,
                // so the model stays the single source of truth.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    !_currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });
        // Each click creates a new dialog and a new set of locals, and the onColorChange and
        // onClose closures below share that set. A second dialog therefore cannot overwrite the
        // first one's snapshot.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick,
            () =>
            {
                // Values from before the picker opens are captured in locals per dialog. This is
                // deliberate, because they shadow the prev* fields that the text fields share.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideBgColor;
                bool prevUseBG = _currentSizeGuideItemData.IsPartSizeGuideUseBackground;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

                // Opening the picker turns the background on at once so the live preview is
                // visible, even if the fill was off.
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground = true;

                // The dialog is anchored to the tile's UIWidget and starts at the item's current
                // colour, which is still the committed colour at this point.
                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), 
                                                    _currentSizeGuideItemData.PartSizeGuideBgColor,
                                                    true);

                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        // Live preview only: the item is mutated directly with no change call, so
                        // dragging the picker does not record one entry per colour.
                        _currentSizeGuideItemData.PartSizeGuideBgColor = newColor;
                        // The flag is written on every change as well as before the dialog opens,
                        // so the fill stays on in the preview for the whole session.
                        _currentSizeGuideItemData.IsPartSizeGuideUseBackground = true;
                    };

                dialog.onClose = 
                    () => 
                    {
                        // Read the last picked colour first, then restore the pre-dialog state.
                        // The single change call then records the full transition from the old
                        // colour to the new one. Closing always commits, so closing without
                        // picking still enables the background.
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideBgColor;

                        _currentSizeGuideItemData.PartSizeGuideBgColor = prevColor;
                        // Example: the fill was off, so prevUseBG is false. The item returns to
                        // off, and the call below then carries true, so it records the switch from
                        // off to on together with the colour.
                        _currentSizeGuideItemData.IsPartSizeGuideUseBackground = prevUseBG;
                        // IsPartSizeGuideUseGlobalStyle is restored as well. Other code reacting
                        // to the live mutation may have cleared it, and the change call needs the
                        // original value.
                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        // Only the UseBackground and BgColor arguments differ from the restored
                        // item. The others are read after the restore, so they are the values from
                        // before the dialog opened.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            true, newColor, 
                            _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius, 
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
                    };
            });

        // Example: with the border off, a click sends UseBorder true and passes the stored
        // thickness and radius unchanged, so the border comes back as it was.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick,
            () =>
            {
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    !_currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick,
            () =>
            {
                // These snapshots are taken before the border is switched on for preview, so
                // prevUseBorder holds the user's real setting and not the forced true.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideBorderColor;
                bool prevUseBorder = _currentSizeGuideItemData.IsPartSizeGuideUseBorder;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

                // Same pattern as the fill picker: enable the border for preview, then commit the
                // new colour with the border forced on when the dialog closes.
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder = true;

                // Opened at the current border colour. IsPartSizeGuideUseBorder has already been
                // forced on by this point.
                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Colors_Border_Tile.GetComponent<UIWidget>(),
                                                    _currentSizeGuideItemData.PartSizeGuideBorderColor,
                                                    true);

                // The border flag is set again on every colour change, so the border stays visible
                // in the preview until the dialog closes.
                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        _currentSizeGuideItemData.PartSizeGuideBorderColor = newColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseBorder = true;
                    };

                dialog.onClose =
                    () =>
                    {
                        // The last previewed colour must be read before the restore below
                        // overwrites it with prevColor.
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideBorderColor;

                        _currentSizeGuideItemData.PartSizeGuideBorderColor = prevColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseBorder = prevUseBorder;
                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        // Commits the border as on with the new colour. Thickness and radius come
                        // from the restored item.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                            true, newColor,
                            _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
                    };
            });

        // Example: choosing an entry whose OriginalText is "4" sends thickness 4 and UseBorder
        // true even if the border was off. The radius and every other value pass through from the
        // item.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) =>
            {
                // Choosing a thickness from the menu also enables the border, because the call
                // passes true as UseBorder. Menu texts must be plain integers for int.Parse.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    true, _currentSizeGuideItemData.PartSizeGuideBorderColor, int.Parse(item.OriginalText), _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            };

        // Runs on every keystroke while the field has focus and only updates the item for preview.
        // The commit happens in onDeselected.
        EventDelegate.Add(m_Input_Colors_Border.onChange,
            () =>
            {
                // Set(..., false) and model refreshes also raise onChange. Only user typing, while
                // the field has focus, may write to the item.
                if (m_Input_Colors_Border.isSelected == false)
                    return;

                // Example: "5px" becomes "5" and parses to 5. "5.5px" becomes "5.5", which
                // int.Parse rejects, so the preview shows 0.
                try
                {
                    // The "px" suffix is removed first. Text that does not parse, such as an empty
                    // field or a minus sign, is treated as 0 for the live preview. On deselect, 0
                    // is what gets committed.
                    _currentSizeGuideItemData.PartSizeGuideBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
                }
                catch
                {
                    _currentSizeGuideItemData.PartSizeGuideBorderThickness = 0;
                }

                // Typing a thickness turns the border on for the preview, to match the commit
                // below, which always sends true.
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder = true;
            });

        EventDelegate.Add(m_Input_Colors_Border.onSelected,
            () =>
            {
                // The prev* fields are shared by several inputs. This is only correct because a
                // single UIInput holds focus at a time, so each onSelected fully overwrites them
                // before its own onDeselected reads them.
                prevUseBorder = _currentSizeGuideItemData.IsPartSizeGuideUseBorder;
                prevBorderThickness = _currentSizeGuideItemData.PartSizeGuideBorderThickness;
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
            });

        EventDelegate.Add(m_Input_Colors_Border.onDeselected,
            () =>
            {
                // Take the typed value, put back the values captured on select, then commit once.
                // Each focus session becomes one change instead of one per keystroke.
                int newValue = _currentSizeGuideItemData.PartSizeGuideBorderThickness;

                // Example: the field was selected at thickness 2 with the border off, and the user
                // typed "5px". newValue is 5, the item goes back to 2 and off, and the call then
                // carries true and 5.
                _currentSizeGuideItemData.PartSizeGuideBorderThickness = prevBorderThickness;
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder = prevUseBorder;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    true, _currentSizeGuideItemData.PartSizeGuideBorderColor, newValue, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Unlike the thickness menu, the radius menu passes IsPartSizeGuideUseBorder through as it
        // is, so choosing a radius does not turn the border on.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, int.Parse(item.OriginalText),
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        // Radius preview while typing. Unlike the thickness field, it leaves the border flag
        // alone.
        EventDelegate.Add(m_Input_Border_Radius.onChange,
            () =>
            {
                if (m_Input_Border_Radius.isSelected == false)
                    return;

                // Example: "8" parses to 8, while "8px" or an empty field throws and previews as
                // 0, because no suffix is stripped here.
                try
                {
                    // Radius text is shown without a unit suffix, so valid integers parse
                    // directly. Anything else previews as 0.
                    _currentSizeGuideItemData.PartSizeGuideBorderRadius = int.Parse(m_Input_Border_Radius.value);
                }
                catch
                {
                    _currentSizeGuideItemData.PartSizeGuideBorderRadius = 0;
                }
            });

        // Captures only the radius and the global flag, because the radius preview changes nothing
        // else on the item.
        EventDelegate.Add(m_Input_Border_Radius.onSelected,
            () =>
            {
                prevBorderRadius = _currentSizeGuideItemData.PartSizeGuideBorderRadius;
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
            });

        EventDelegate.Add(m_Input_Border_Radius.onDeselected,
            () =>
            {
                // Same select, restore and commit sequence as the thickness field, without the
                // border flag.
                int newValue = _currentSizeGuideItemData.PartSizeGuideBorderRadius;

                // Example: the field was selected at 4 and the user typed "10". newValue is 10,
                // the item is set back to 4, and the call sends 10 in the radius slot.
                _currentSizeGuideItemData.PartSizeGuideBorderRadius = prevBorderRadius;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, newValue,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // The typeface text is passed through as the family name with no parsing, so this handler
        // cannot throw because of the menu text.
        m_PopUpRoot_Typeface.onSelectMenuItem += (SBMenuItem item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                item.OriginalText, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        // Enum.Parse is case-sensitive here. It throws ArgumentException for text that is not a
        // FontStyle member name while the arguments are evaluated, so nothing is sent.
        m_PopUpRoot_Weight.onSelectMenuItem += (SBMenuItem item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText), _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };
        // int.Parse runs while the arguments are evaluated, so a non-integer menu text throws
        // FormatException and nothing is sent.
        m_PopUpRoot_Size.onSelectMenuItem += (SBMenuItem item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, int.Parse(item.OriginalText), _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        // Font size preview while typing. It only runs its write while the field has focus.
        EventDelegate.Add(m_Input_Size.onChange,
            () =>
            {
                if (m_Input_Size.isSelected == false)
                    return;

                // A value int.Parse rejects, such as an empty field, is ignored, and the item keeps
                // the last valid size.
                try
                {
                    // Example: "12" sets 12. An empty field or "12.5" throws inside the try, and
                    // the item keeps the size it last had.
                    _currentSizeGuideItemData.PartSizeGuideFontSize = int.Parse(m_Input_Size.value);
                }
                catch
                {
                }
            });

        EventDelegate.Add(m_Input_Size.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                prevFontSize = _currentSizeGuideItemData.PartSizeGuideFontSize;
            });

        EventDelegate.Add(m_Input_Size.onDeselected,
            () =>
            {
                // Commits the typed size once on deselect, after restoring the values captured on
                // select.
                int newValue = _currentSizeGuideItemData.PartSizeGuideFontSize;

                // Example: the field was selected at 10 and the user typed 14. newValue is 14, the
                // item goes back to 10, and 14 is sent in the font size slot.
                _currentSizeGuideItemData.PartSizeGuideFontSize = prevFontSize;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, newValue, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        EventDelegate.Add(m_Button_Color.onClick,
            () =>
            {
                // The font colour picker does not toggle any enable flag. Only the colour itself
                // is previewed and then committed on close.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideFontColor;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                
                // Opened at the current font colour. No flag on the item is changed before or
                // during this picker.
                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Color.GetComponent<UIWidget>(),
                                                    _currentSizeGuideItemData.PartSizeGuideFontColor,
                                                    true);

                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        _currentSizeGuideItemData.PartSizeGuideFontColor = newColor;
                    };

                dialog.onClose =
                    () =>
                    {
                        // Read before the restore, as in the other pickers, so the previewed
                        // colour is not lost.
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideFontColor;

                        // The restore order does not matter here, because both writes must finish
                        // before the change call reads the item.
                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        _currentSizeGuideItemData.PartSizeGuideFontColor = prevColor;
                        // newColor goes in the font colour slot. Every other argument comes from
                        // the restored item.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, newColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
                    };
            });

        //Padding and Spacing
        EventDelegate.Add(m_Input_PaddingLeft.onChange,
            () =>
            {
                // A parse failure leaves numValue at 0. Clearing a padding field therefore
                // previews as zero padding.
                float numValue = 0f;
                // float.Parse uses the current culture, so which decimal separator it accepts
                // depends on the system settings.
                try                
                {
                    numValue = float.Parse(m_Input_PaddingLeft.value);
                }                         
                catch
                {
                }

                // The typed number is in the current display unit and is converted to millimetres
                // before storage. The stored vector is always in mm whatever the unit.
                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Vector4 is a struct, so only x is replaced and a whole new vector is assigned.
                // Writing .x on the property's value would change a copy.
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = new Vector4(numValue, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.y,
                                                                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm.z, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.w);
            });

        EventDelegate.Add(m_Input_PaddingLeft.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                // The whole padding vector is captured, so the restore on deselect also undoes any
                // change made to the other sides during the same focus.
                prevPadding = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;
            });

        EventDelegate.Add(m_Input_PaddingLeft.onDeselected,
            () =>
            {
                // The committed vector holds the live values of all four sides; only the edited
                // side differs from prevPadding.
                Vector4 newValue = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;

                // Example: padding was (1, 2, 3, 4) mm on select, and the left side was typed so
                // that the live vector is (5, 2, 3, 4). The item goes back to (1, 2, 3, 4), and
                // (5, 2, 3, 4) is sent.
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = prevPadding;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    newValue, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Right padding follows the same flow as left, writing y, with its own onSelected snapshot
        // taken into the shared prevPadding.
        EventDelegate.Add(m_Input_PaddingRight.onChange,
            () =>
            {
                // Empty or unparsable text previews as zero right padding.
                float numValue = 0f;
                try
                {
                    numValue = float.Parse(m_Input_PaddingRight.value);
                }
                catch
                {
                }

                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Right is stored in y.
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = new Vector4(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.x, numValue,
                                                                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm.z, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.w);
            });

        EventDelegate.Add(m_Input_PaddingRight.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                prevPadding = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;
            });

        // Commits the whole vector, of which only y was edited during this focus session.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected,
            () =>
            {
                Vector4 newValue = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;

                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = prevPadding;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    newValue, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Bottom padding follows the same flow as left and right, writing z.
        EventDelegate.Add(m_Input_PaddingBottom.onChange,
            () =>
            {
                float numValue = 0f;
                try
                {
                    numValue = float.Parse(m_Input_PaddingBottom.value);
                }
                catch
                {
                }

                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Bottom is stored in z.
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = new Vector4(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.x, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.y,
                                                                            numValue, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.w);
            });

        EventDelegate.Add(m_Input_PaddingBottom.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                prevPadding = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;
            });

        // newValue differs from prevPadding only in z, unless another side was changed during the
        // same focus session.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected,
            () =>
            {
                Vector4 newValue = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;

                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = prevPadding;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    newValue, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Top padding follows the same flow, writing w, which InitComponents and OnChangeUnit read
        // as the top side.
        EventDelegate.Add(m_Input_PaddingTop.onChange,
            () =>
            {
                float numValue = 0f;
                try
                {
                    numValue = float.Parse(m_Input_PaddingTop.value);
                }
                catch
                {
                }

                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Top is stored in w.
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = new Vector4(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.x, _currentSizeGuideItemData.PartSizeGuidePaddingInMm.y,
                                                                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm.z, numValue);
            });

        EventDelegate.Add(m_Input_PaddingTop.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                prevPadding = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;
            });

        EventDelegate.Add(m_Input_PaddingTop.onDeselected,
            () =>
            {
                // Example: typing 6 for the top with the other sides unchanged sends (x, y, z, 6),
                // all in millimetres after conversion from the display unit.
                Vector4 newValue = _currentSizeGuideItemData.PartSizeGuidePaddingInMm;

                _currentSizeGuideItemData.PartSizeGuidePaddingInMm = prevPadding;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    newValue, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // OriginalText must be an exact LengthUnitT member name, or Enum.Parse throws before
        // anything is sent. The padding and spacing millimetre values are passed through
        // unchanged.
        m_PopUpRoot_Unit.onSelectMenuItem += (SBMenuItem item) =>
        {
            // The unit change is committed first, then OnChangeUnit reformats the fields. Only the
            // display unit changes; the stored millimetre values stay the same.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);

            // Refreshes the text at once, including focused fields that InitComponents would skip.
            OnChangeUnit();
        };

        // Spacing X preview. The typed number is converted from PaddingUnit to millimetres before
        // it is stored.
        EventDelegate.Add(m_Input_SpacingX.onChange,
            () =>
            {
                float numValue = 0f;
                try
                {
                    numValue = float.Parse(m_Input_SpacingX.value);
                }
                catch
                {
                }

                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Spacing X is stored in x of the assembly margin, in millimetres.
                _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm = new Vector2(numValue, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.y);
            });

        EventDelegate.Add(m_Input_SpacingX.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                // Both spacing components are captured together, as with padding.
                prevAssemblyMargin = _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm;
            });

        // Commits both spacing components, of which only x was edited during this focus session.
        EventDelegate.Add(m_Input_SpacingX.onDeselected,
            () =>
            {
                Vector2 newValue = _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm;

                // Example: the margin was (3, 5) mm on select, and x was typed so that the live
                // value is (7, 5). The item goes back to (3, 5), and (7, 5) is sent.
                _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm = prevAssemblyMargin;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, newValue, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        // Spacing Y follows the same flow as X, writing y.
        EventDelegate.Add(m_Input_SpacingY.onChange,
            () =>
            {
                float numValue = 0f;
                try
                {
                    numValue = float.Parse(m_Input_SpacingY.value);
                }
                catch
                {
                }

                numValue = Ins_StyleHelper.LengthUnit.ConvertUnits(numValue, _currentSizeGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
                // Spacing Y is stored in y.
                _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm = new Vector2(_currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.x, numValue);
            });

        EventDelegate.Add(m_Input_SpacingY.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                prevAssemblyMargin = _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm;
            });

        EventDelegate.Add(m_Input_SpacingY.onDeselected,
            () =>
            {
                // newValue differs from prevAssemblyMargin only in y.
                Vector2 newValue = _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm;

                _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm = prevAssemblyMargin;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, newValue, _currentSizeGuideItemData.PaddingUnit,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        m_PopUpRoot_SpacingUnit.onSelectMenuItem += (SBMenuItem item) =>
        {
            // This shares PaddingUnit with the padding unit menu, so it switches the padding unit
            // too.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthIndicator, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);

            // Reformats padding and spacing together, because both follow PaddingUnit.
            OnChangeUnit();
        };

        //Label
        m_TabControl_Visible.onActived += (int index) =>
        {
            // Tab 0 maps to showing the length label. Every other index hides it.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                index == 0, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };
        // The single-argument SetActiveTab is used here, unlike the refresh in InitComponents,
        // which passes false. The commit itself is sent from the onActived handler above, not from
        // these buttons.
        EventDelegate.Add(m_Button_Visible_On.onClick,
            () =>
            {
                // The On button selects tab 0 and the Off button selects tab 1.
                m_TabControl_Visible.SetActiveTab(0);
            });
        EventDelegate.Add(m_Button_Visible_Off.onClick,
            () =>
            {
                m_TabControl_Visible.SetActiveTab(1);
            });

        // Example: with the label fill off and the label hidden, one click sends
        // UseLengthBackground true and UseLengthIndicator true, so the label appears with its
        // fill.
        EventDelegate.Add(m_Button_Length_Fill_CheckBox.onClick,
            () =>
            {
                // Editing any length label property also forces the label visible by passing true
                // for UseLengthIndicator, so the user sees the result.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    true, !_currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });
        // The outer fill flag is left alone. Only the length background flag is switched on for
        // preview.
        EventDelegate.Add(m_Button_Length_Fill_Tile.onClick,
            () =>
            {
                // These snapshots are taken before the preview switch-on, so prevUseBG holds the
                // real setting.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideLengthBgColor;
                bool prevUseBG = _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

                // The length fill picker follows the outer fill picker: enable for preview,
                // restore on close, then commit with both the label and its fill forced on.
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = true;

                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Length_Fill_Tile.GetComponent<UIWidget>(),
                                                    _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                                                    true);

                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        _currentSizeGuideItemData.PartSizeGuideLengthBgColor = newColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = true;
                    };

                dialog.onClose =
                    () =>
                    {
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideLengthBgColor;

                        _currentSizeGuideItemData.PartSizeGuideLengthBgColor = prevColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground = prevUseBG;
                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        // Sends the indicator as true, the length background as true and newColor.
                        // The outer fill and border arguments come from the restored item.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            true, true, newColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
                    };
            });

        // Example: with the label border on, a click sends UseLengthBorder false and still sends
        // UseLengthIndicator true, so turning the border off leaves the label shown.
        EventDelegate.Add(m_Button_Length_Border_CheckBox.onClick,
            () =>
            {
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    !_currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        EventDelegate.Add(m_Button_Length_Border_Tile.onClick,
            () =>
            {
                // These snapshots are taken before the length border is forced on for preview.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideLengthBorderColor;
                bool prevUseBorder = _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

                // The length border picker commits with the label visible and its border forced
                // on.
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;

                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Length_Border_Tile.GetComponent<UIWidget>(),
                                                    _currentSizeGuideItemData.PartSizeGuideLengthBorderColor,
                                                    true);

                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        _currentSizeGuideItemData.PartSizeGuideLengthBorderColor = newColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;
                    };

                dialog.onClose =
                    () =>
                    {
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideLengthBorderColor;

                        _currentSizeGuideItemData.PartSizeGuideLengthBorderColor = prevColor;
                        _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = prevUseBorder;
                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        // Sends the indicator as true, the length border as true and newColor. The
                        // label's fill and thickness are the restored values.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                            true, newColor,
                            _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
                    };
            });

        // Unlike the outer thickness menu, this one parses into a local first. Both force their
        // own border on.
        m_PopUpRoot_Length_Border.onSelectMenuItem += (SBMenuItem item) =>
        {
            // Parsed before the call, so a non-integer menu text throws before anything is sent.
            int newBorderThickness = int.Parse(item.OriginalText);
            // Example: choosing "3" sends the indicator as true, UseLengthBorder as true and
            // thickness 3, while the guide's own border arguments pass through unchanged.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                true, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, newBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        // Only the length border values change during preview. The guide's own border flag and
        // thickness stay as they are.
        EventDelegate.Add(m_Input_Length_Border.onChange,
            () =>
            {
                if (m_Input_Length_Border.isSelected == false)
                    return;

                try
                {
                    // As with the outer border, text that does not parse previews as 0, and typing
                    // turns the label border on.
                    _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness = int.Parse(m_Input_Length_Border.value.Replace("px", ""));
                }
                catch
                {
                    _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness = 0;
                }

                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = true;
            });

        EventDelegate.Add(m_Input_Length_Border.onSelected,
            () =>
            {
                // Reuses prevUseBorder and prevBorderThickness from the outer border field. That
                // works only because the two fields never hold focus at the same time.
                prevUseBorder = _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder;
                prevBorderThickness = _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness;
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
            });

        EventDelegate.Add(m_Input_Length_Border.onDeselected,
            () =>
            {
                // Commits the label border with both the label and its border forced on.
                int newValue = _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness;

                // Example: the field was selected at 1 with the label border off, and the user
                // typed "4px". The item goes back to 1 and off, and the call sends true for the
                // indicator, true for the border and 4.
                _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness = prevBorderThickness;
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder = prevUseBorder;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;

                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    true, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, newValue,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        m_PopUpRoot_Length_Typeface.onSelectMenuItem += (SBMenuItem item) =>
        {
            // Changing the label's typeface also makes the label visible.
            string newStyleFamily = item.OriginalText;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                newStyleFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        m_PopUpRoot_Length_Weight.onSelectMenuItem += (SBMenuItem item) =>
        {
            // The menu text must match a FontStyle member name exactly.
            FontStyle newStyleWeight = (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText);
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, newStyleWeight, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };
        // Size menu for the label. Like the other label menus, it also forces the label visible.
        m_PopUpRoot_Length_Size.onSelectMenuItem += (SBMenuItem item) =>
        {
            // A non-integer text throws FormatException here, before the call.
            int newStyleSize = int.Parse(item.OriginalText);
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, newStyleSize, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
        };

        // Writes the parsed label size straight to the item on each keystroke while the field has
        // focus.
        EventDelegate.Add(m_Input_Length_Size.onChange,
            () =>
            {
                if (m_Input_Length_Size.isSelected == false)
                    return;

                // Like the main size field, there is no try/catch here, so text int.Parse rejects
                // throws from this handler.
                _currentSizeGuideItemData.PartSizeGuideLengthFontSize = int.Parse(m_Input_Length_Size.value);
            });

        EventDelegate.Add(m_Input_Length_Size.onSelected,
            () =>
            {
                prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;
                // Shares prevFontSize with the main size field. That is safe for the same reason
                // as the other shared prev* fields: only one field has focus at a time.
                prevFontSize = _currentSizeGuideItemData.PartSizeGuideLengthFontSize;
            });

        // Commits the typed label size with the label forced visible.
        EventDelegate.Add(m_Input_Length_Size.onDeselected,
            () =>
            {
                int newValue = _currentSizeGuideItemData.PartSizeGuideLengthFontSize;

                // Example: the field was selected at 9 and the user typed 11. The item goes back
                // to 9, and 11 is sent in the label size slot.
                _currentSizeGuideItemData.PartSizeGuideLengthFontSize = prevFontSize;
                _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                    _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                    _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                    true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                    _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                    _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, newValue, _currentSizeGuideItemData.PartSizeGuideLengthFontColor);
            });

        EventDelegate.Add(m_Button_Length.onClick,
            () =>
            {
                // The label colour picker previews by mutating the item directly, then commits
                // once on close with the label forced visible.
                Color prevColor = _currentSizeGuideItemData.PartSizeGuideLengthFontColor;
                bool prevUseGlobal = _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle;

                // Opened at the current label colour. No enable flag changes before or during this
                // picker.
                Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                                                    m_Button_Length.GetComponent<UIWidget>(),
                                                    _currentSizeGuideItemData.PartSizeGuideLengthFontColor,
                                                    true);

                dialog.onColorChange =
                    (Color newColor) =>
                    {
                        _currentSizeGuideItemData.PartSizeGuideLengthFontColor = newColor;
                    };

                dialog.onClose =
                    () =>
                    {
                        // Read before the restore below, so the previewed colour is kept for the
                        // commit.
                        Color newColor = _currentSizeGuideItemData.PartSizeGuideLengthFontColor;

                        _currentSizeGuideItemData.IsPartSizeGuideUseGlobalStyle = prevUseGlobal;
                        _currentSizeGuideItemData.PartSizeGuideLengthFontColor = prevColor;
                        // This is the only change call that passes an extra trailing true
                        // argument.
                        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(_currentSizeGuideItemData, false, _currentSizeGuideItemData.ContentRect,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBackground, _currentSizeGuideItemData.PartSizeGuideBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseBorder, _currentSizeGuideItemData.PartSizeGuideBorderColor, _currentSizeGuideItemData.PartSizeGuideBorderThickness, _currentSizeGuideItemData.PartSizeGuideBorderRadius,
                            _currentSizeGuideItemData.PartSizeGuideFontFamily, _currentSizeGuideItemData.PartSizeGuideFontStyle, _currentSizeGuideItemData.PartSizeGuideFontSize, _currentSizeGuideItemData.PartSizeGuideFontColor,
                            _currentSizeGuideItemData.PartSizeGuidePaddingInMm, _currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm, _currentSizeGuideItemData.PaddingUnit,
                            true, _currentSizeGuideItemData.IsPartSizeGuideUseLengthBackground, _currentSizeGuideItemData.PartSizeGuideLengthBgColor,
                            _currentSizeGuideItemData.IsPartSizeGuideUseLengthBorder, _currentSizeGuideItemData.PartSizeGuideLengthBorderColor, _currentSizeGuideItemData.PartSizeGuideLengthBorderThickness,
                            _currentSizeGuideItemData.PartSizeGuideLengthFontFamily, _currentSizeGuideItemData.PartSizeGuideLengthFontStyle, _currentSizeGuideItemData.PartSizeGuideLengthFontSize, newColor,
                            true);
                    };
            });
    }

    /// <summary>
    /// Undoes every subscription made in InitEventHandlers and HandleOnSelectingComponentChanged
    /// that reaches objects living longer than this panel: static events, global style events and
    /// the bound item. Widget delegates go away with the widgets.
    /// </summary>
    protected override void CleanUp()
    {
        // These are static lists reached through the type name, so they outlive this panel.
        // Without removal they would keep calling InitComponents on it.
        EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;

        // Null when nothing was ever bound, or when the last selected meta had no ItemData. In
        // both cases no item events are attached.
        if (_currentSizeGuideItemData != null)
        {
            _currentSizeGuideItemData.DataChanged -= InitComponents;
            _currentSizeGuideItemData.StyleChanged -= InitComponents;
        }
    }

    /// <summary>
    /// The order matters: the flow lays out its children first, then the scroll view resets against
    /// the new content bounds.
    /// </summary>
    private void Reposition()
    {
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Rewrites every padding and spacing field from the millimetre values stored on the item, so
    /// that after a unit switch the fields show the same physical lengths in the new unit. It does
    /// not check isSelected, so it also overwrites a field that has focus.
    /// </summary>
    private void OnChangeUnit()
    {
        // The unit is read back from the item, not from the menu item. This method is only correct
        // if the change call before it has already applied the new unit to
        // _currentSizeGuideItemData.
        Ins_StyleHelper.LengthUnitT unit = _currentSizeGuideItemData.PaddingUnit;
                       
        // Padding is stored as left, right, bottom and top in x, y, z and w. That order differs
        // from CSS and must match the onChange handlers and InitComponents.
        float numLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float numRight = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float numBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.z, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float numTop = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuidePaddingInMm.w, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

        // Passing false as the second argument to Set is used throughout this panel when writing
        // values that came from the model. It keeps these writes apart from the user-edit path
        // that the onChange handlers expect.
        m_Input_PaddingLeft.Set(numLeft.ToString(), false);
        m_Input_PaddingRight.Set(numRight.ToString(), false);
        m_Input_PaddingBottom.Set(numBottom.ToString(), false);
        m_Input_PaddingTop.Set(numTop.ToString(), false);

        // Set here directly, so the label shows the new unit at once without waiting for an item
        // event.
        m_PopUpRoot_Unit.valueLabel.text = unit.ToString();

        // Spacing shares PaddingUnit with padding. Both unit menus therefore always show the same
        // unit, and changing either one converts both groups.
        float numX = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float numY = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentSizeGuideItemData.PartSizeGuideAssemblyMarginInMm.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

        m_Input_SpacingX.Set(numX.ToString(), false);
        m_Input_SpacingY.Set(numY.ToString(), false);

        m_PopUpRoot_SpacingUnit.valueLabel.text = unit.ToString();
    }

    /// <summary>
    /// Runs whenever the page view's selection changes. It returns early unless a size guide is
    /// selected, so the panel keeps its last item while other component types are selected.
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        // Checked first, because every read below goes through Current and its
        // SelectingSizeGuideItemMeta.
        if (Ins_PageDesign_PageView.Current == null
            || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
            return;

        // Reselecting the same item is a no-op. Without this check, the handlers below would be
        // unsubscribed and subscribed again, and the fields would be reset while the user may be
        // typing.
        if (Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta != null
            && _currentSizeGuideItemData == Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData)
            return;

        // If the selection is a size guide with no meta, the old item stays in
        // _currentSizeGuideItemData, still attached, so reselecting it later needs no resubscribe.
        // Edits in the panel still act on it.
        if (Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta == null)
            return;

        // Detach from the previous item before switching. Otherwise edits to an item that is no
        // longer shown would keep refreshing this panel.
        if (_currentSizeGuideItemData != null)
        {
            // This must happen before the field is reassigned, because afterwards no reference to
            // the old item is left to detach from.
            _currentSizeGuideItemData.DataChanged -= InitComponents;
            _currentSizeGuideItemData.StyleChanged -= InitComponents;
        }

        _currentSizeGuideItemData = Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData;
        // If the meta has no ItemData, the field becomes null. No events are hooked,
        // InitComponents returns at once, and the controls keep the previous item's values.
        if (_currentSizeGuideItemData != null)
        {
            // DataChanged and StyleChanged both rebuild the fields. Committed changes and global
            // style changes therefore appear without this panel refreshing itself.
            _currentSizeGuideItemData.DataChanged += InitComponents;
            // The InitComponents method group is subscribed, so the matching -= here and in
            // CleanUp removes this same handler.
            _currentSizeGuideItemData.StyleChanged += InitComponents;
        }

        // Reposition follows InitComponents so the flow layout and scroll view are measured after
        // the field contents are set.
        InitComponents();
        Reposition();
    }
}
