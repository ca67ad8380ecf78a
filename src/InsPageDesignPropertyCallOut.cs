/*
 * Binds a panel of callout style controls (fill, border, divider, text, arrow, padding and
 * spacing) to one style-data object and sends each committed edit through one wide call,
 * _belleMexWrapper.Ins_PageDesign_Style_CallOutItem. That call gets the whole callout style, with
 * one or two values swapped for the edited ones. InitEventHandlers wires the widgets,
 * InitComponents copies the style data back into them, and CleanUp detaches InitComponents from
 * the two static change events it was subscribed to. Text fields and color pickers preview then
 * commit: on focus or open the old value is saved, each keystroke or color change goes straight
 * into the style data, and on blur or close the new value is lifted out, the old one put back, and
 * the new one passed to the wrapper call. Popups, the arrow tab and the checkboxes skip the
 * preview and call the wrapper at once, and padding and spacing are stored in millimeters but
 * shown in the unit held by PaddingUnit.
 */
using System;
using UnityEngine;

/// <summary>
/// Overrides the three hooks InitEventHandlers, InitComponents and CleanUp from
/// Base_PageDesign_Property, and adds OnChangeUnit, which the two unit popups call after they
/// commit.
/// </summary>
public class InsPageDesignPropertyCallOut : Base_PageDesign_Property {

    /// <summary>
    /// Fill section: the checkbox mirrors IsCallOutUseBgColor, and the tile button opens a color
    /// picker whose result InitComponents paints onto the sprite beside it.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    /// <summary>
    /// Border section: checkbox and color tile as for fill, plus a thickness popup and text field
    /// and a radius popup and text field; thickness is shown with a px suffix, radius without one.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public UIInput m_Input_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Colors_Border_Radius;
    /// <summary>
    /// Divider section, built like the border section but without a radius; its thickness field
    /// also carries the px suffix.
    /// </summary>
    public SBButton m_Button_Colors_Divider_CheckBox;
    public SBButton m_Button_Colors_Divider_Tile;
    public UISprite m_Sprite_Colors_Divider_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Divider;
    public UIInput m_Input_Colors_Divider;

    /// <summary>
    /// Text section: typeface and weight popups, a size popup plus a free-entry size field, and a
    /// color tile for the callout font color.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Weight;
    public SBPopupListRoot m_PopUpRoot_Size;
    public UIInput m_Input_Size;
    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;

    /// <summary>
    /// Arrow section: a four-tab style selector, a thickness popup and field (the field keeps
    /// values at 2 or more), and an arrow color tile.
    /// </summary>
    public SBTabControl m_TabControl_ArrowStyle;
    public SBPopupListRoot m_PopUpRoot_Arrow_Thickness;
    public UIInput m_Input_Arrow_Thickness;
    public SBButton m_Button_Arrow_Color;
    public UISprite m_Sprite_Arrow_Color;

    /// <summary>
    /// Padding fields for the four sides, stored in the x, y, z and w components of
    /// CalloutPaddingInMili in the order left, right, bottom, top as the onChange handlers fill
    /// them.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// This unit popup and the spacing unit popup both commit into the same PaddingUnit argument,
    /// so padding and spacing share one display unit.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;
    /// <summary>
    /// Horizontal and vertical spacing, stored as the x and y of CalloutMarginInMili in millimeters
    /// and shown in PaddingUnit like the padding.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    /// <summary>
    /// Scratch slots shared by all the handlers in InitEventHandlers: a focus or picker-open
    /// handler fills one, and the matching blur or close handler reads it back. One slot serves
    /// several controls, so its content belongs to whichever edit began last.
    /// </summary>
    private bool prevBoolValue = false;
    /// <summary>
    /// Holds the old border thickness, border radius, divider thickness, font size or arrow
    /// thickness, depending on which of those fields last took focus.
    /// </summary>
    private int prevIntValue = 0;
    /// <summary>
    /// Old padding as a whole vector, so one restore undoes an edit to any single side without
    /// tracking which side changed.
    /// </summary>
    private Vector4 prevVector4Value = Vector4.zero;
    /// <summary>
    /// Old spacing pair, saved by either spacing field and restored whole on blur.
    /// </summary>
    private Vector2 prevVector2Value = Vector2.zero;
    /// <summary>
    /// Every committing handler here passes the full set of callout values positionally, in one
    /// fixed order, replacing just the edited argument or arguments. Adding or reordering a style
    /// value means changing each argument list in this method in the same way, or values will land
    /// in the wrong parameters.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // Read once: each closure below captures this object, so the handlers keep working on it
        // even if CurrentStyleData later returns another object. InitComponents and OnChangeUnit,
        // by contrast, read CurrentStyleData again on each call.
        var currentStyleData = this.CurrentStyleData;
        // The two events are reached through the type name, so they are static and outlive this
        // panel; CleanUp removes exactly these two subscriptions.
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, InitComponents);
        // A unit change also refreshes the panel, since the padding and spacing text depends on
        // the unit.
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // Fill checkbox commits straight away with no preview step; the current fill color goes to
        // the wrapper unchanged.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            // The negated flag is passed on without touching the style data, as the border and
            // divider checkboxes do.
            bool change = !currentStyleData.IsCallOutUseBgColor;
            // Argument order used by each wrapper call in this file: style data, null, rows flag,
            // fill flag and color, border flag, color, thickness and radius, divider flag, color
            // and thickness, font family, style, size and color, multiplier visibility, family,
            // style, size and color, arrow style, thickness and color, padding, spacing, unit, and
            // a trailing true.
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                change,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Fill color picker session: open saves the old state, each color change previews into the
        // style data, and close commits.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () =>
        {
            // The old flag goes into the shared field, but the old color goes into a local that
            // the onClose closure captures, so each picker session keeps its own color.
            prevBoolValue = currentStyleData.IsCallOutUseBgColor;
            Color prevColor = currentStyleData.CalloutBgColor;
            // The picker is anchored to the tile's UIWidget and starts from the stored fill color;
            // the third argument is true here and for the border, divider and font pickers, and
            // false only for the arrow picker.
            var color = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), currentStyleData.CalloutBgColor, true);
            color.onColorChange = delegate (Color newColor)
            {
                // Each pick is written into the style data at once and fill is switched on, so the
                // color shows while the picker is open even if fill was off.
                currentStyleData.CalloutBgColor = newColor;
                currentStyleData.IsCallOutUseBgColor = true;
            };
            color.onClose = delegate ()
            {
                // The previewed color is taken out before the saved color and flag are restored,
                // so when the wrapper runs, the style data holds the pre-picker state and the new
                // color arrives only as an argument. Example: fill off and red, user picks blue;
                // the preview shows blue with fill on, then close restores red and off and calls
                // with true and blue.
                Color change = currentStyleData.CalloutBgColor;
                currentStyleData.CalloutBgColor = prevColor;
                currentStyleData.IsCallOutUseBgColor = prevBoolValue;
                // Fill is passed as true whatever the previous flag was, so choosing a color also
                // turns fill on.
                _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                true,
                change,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
            };
        });

        // Border checkbox commits the negated flag directly without writing the style data first,
        // the same as the fill and divider checkboxes.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                !currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider, currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Border color picker, built like the fill picker: the old flag goes into the shared field
        // and the old color into a local captured by onClose.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
        {
            prevBoolValue = currentStyleData.IsCallOutUseBorder;
            Color prevColor = currentStyleData.CalloutBorderColor;
            // The picker starts from the stored border color and is anchored to the border tile.
            var color = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), currentStyleData.CalloutBorderColor, true);
            color.onColorChange = delegate (Color newColor)
            {
                // Previewing switches the border on as well, so picking a color on a hidden border
                // shows it at once.
                currentStyleData.CalloutBorderColor = newColor;
                currentStyleData.IsCallOutUseBorder = true;
            };
            color.onClose = delegate ()
            {
                // Same capture-then-restore order as the fill picker: the new color is held in
                // change before the style data is put back.
                Color change = currentStyleData.CalloutBorderColor;
                currentStyleData.CalloutBorderColor = prevColor;
                currentStyleData.IsCallOutUseBorder = prevBoolValue;

                // The wrapper receives the border turned on with the picked color; thickness and
                // radius come from the style data as they are.
                _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                true,
                change,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
            };
        });

        // Picking a thickness from the list also turns the border on. The item text goes to
        // int.Parse with no px stripping, so it has to be a bare integer such as 2; other text
        // throws out of this handler before the wrapper runs.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                true,
                currentStyleData.CalloutBorderColor,
                int.Parse(item.OriginalText),
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Live preview of typed border thickness; nothing is committed here.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
        {
            try
            {
                // InitComponents shows the value with a px suffix, so the suffix is removed before
                // parsing: 3px becomes 3, and 3 alone also parses.
                currentStyleData.CalloutBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {

            }

            // Runs whether or not parsing worked: text such as 3x leaves the old thickness in
            // place but still turns the border on for the preview.
            currentStyleData.IsCallOutUseBorder = true;
        });

        // Both the border flag and the thickness are saved, because the onChange preview changes
        // both.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
        {
            prevBoolValue = currentStyleData.IsCallOutUseBorder;
            prevIntValue = currentStyleData.CalloutBorderThickness;
        });

        // Commit for the border thickness field: the typed value is taken out and both saved
        // values put back before the call.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
        {
            // Example: border off at 1px, user types 4px; the preview shows 4 with the border on,
            // then blur restores 1 and off and calls with true and 4. Leaving the field without
            // typing still makes the call, with the border flag passed as true.
            var change = currentStyleData.CalloutBorderThickness;
            currentStyleData.CalloutBorderThickness = prevIntValue;
            currentStyleData.IsCallOutUseBorder = prevBoolValue;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                true,
                currentStyleData.CalloutBorderColor,
                change,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Unlike the thickness popup, the radius popup leaves the border flag as it is; the item
        // text is again parsed with int.Parse and has to be a bare integer.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                int.Parse(item.OriginalText),
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Live preview of the typed radius.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, () =>
        {
            try
            {
                // Parsed without removing any suffix; InitComponents writes the radius with no px
                // suffix.
                currentStyleData.CalloutBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
            }
            catch
            {
                // A failed parse, an empty field included, previews radius 0, whereas the
                // thickness fields keep their old value on a failed parse.
                currentStyleData.CalloutBorderRadius = 0;
            }
        });

        // Only the radius is saved, since this edit never touches the border flag.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onSelected, () =>
        {
            prevIntValue = currentStyleData.CalloutBorderRadius;
        });

        // Commit for the radius field: the typed radius is lifted out, the saved one restored, and
        // the border flag is passed as it currently stands.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onDeselected, () =>
        {
            var change = currentStyleData.CalloutBorderRadius;
            currentStyleData.CalloutBorderRadius = prevIntValue;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                change,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });


        // Divider checkbox: toggles by passing the negated show-divider flag, with the style data
        // left untouched before the call.
        EventDelegate.Add(m_Button_Colors_Divider_CheckBox.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                !currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Divider color picker, built like the fill and border pickers; the old flag uses the
        // shared field and the old color a captured local.
        EventDelegate.Add(m_Button_Colors_Divider_Tile.onClick, () =>
        {
            prevBoolValue = currentStyleData.IsCallOutShowDivider;
            Color prevColor = currentStyleData.CalloutDividerColor;
            // Starts from the stored divider color and is anchored to the divider tile.
            var color = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Divider_Tile.GetComponent<UIWidget>(), currentStyleData.CalloutDividerColor, true);
            color.onColorChange = delegate (Color newColor)
            {
                // Each preview shows the divider as well as changing its color.
                currentStyleData.CalloutDividerColor = newColor;
                currentStyleData.IsCallOutShowDivider = true;
            };
            color.onClose = delegate ()
            {
                // The picked color is held before the saved color and flag are restored, so the
                // call sees the old state plus the new color.
                Color change = currentStyleData.CalloutDividerColor;
                currentStyleData.CalloutDividerColor = prevColor;
                currentStyleData.IsCallOutShowDivider = prevBoolValue;
                // Commits with the divider shown and the picked color; divider thickness comes
                // from the style data.
                _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                true,
                change,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
            };
        });

        // Picking a divider thickness also shows the divider; the item text is parsed with
        // int.Parse and has to be a bare integer.
        m_PopUpRoot_Colors_Divider.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                true,
                currentStyleData.CalloutDividerColor,
                int.Parse(item.OriginalText),
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Live preview of typed divider thickness, handled the same way as the border thickness
        // field.
        EventDelegate.Add(m_Input_Colors_Divider.onChange, () =>
        {
            try
            {
                // The px suffix written by InitComponents is removed first: 2px becomes 2.
                currentStyleData.CalloutDividerThickness = int.Parse(m_Input_Colors_Divider.value.Replace("px", ""));
            }
            catch
            {

            }

            // Set even when parsing failed, so any keystroke in this field shows the divider
            // during the preview.
            currentStyleData.IsCallOutShowDivider = true;
        });

        // Saves both values that onChange can change: the show flag and the thickness.
        EventDelegate.Add(m_Input_Colors_Divider.onSelected, () =>
        {
            prevBoolValue = currentStyleData.IsCallOutShowDivider;
            prevIntValue = currentStyleData.CalloutDividerThickness;
        });

        // Commit for the divider thickness field: take the typed thickness, restore the saved
        // thickness and flag, then call with the divider shown and the typed thickness.
        EventDelegate.Add(m_Input_Colors_Divider.onDeselected, () =>
        {
            var change = currentStyleData.CalloutDividerThickness;
            currentStyleData.CalloutDividerThickness = prevIntValue;
            currentStyleData.IsCallOutShowDivider = prevBoolValue;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                true,
                currentStyleData.CalloutDividerColor,
                change,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // The chosen item text is passed unchanged as the callout font family; InitComponents puts
        // the stored family straight back into this popup's label.
        m_PopUpRoot_Typeface.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                item.OriginalText,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Enum.Parse maps the item text to a UnityEngine.FontStyle member by exact, case-sensitive
        // name, such as Bold; text that names no member throws ArgumentException before the call.
        // InitComponents shows the style with ToString, so labels and item names use the same
        // spelling.
        m_PopUpRoot_Weight.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // The parsed size goes to both the callout font size and the multiplier font size:
        // choosing 12 sets both to 12. The size text field, by contrast, changes only the main
        // font size.
        m_PopUpRoot_Size.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                int.Parse(item.OriginalText),
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                int.Parse(item.OriginalText),
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Live preview of the typed font size.
        EventDelegate.Add(m_Input_Size.onChange, () =>
        {
            try
            {
                // A failed parse, such as empty text, keeps the previous size in the style data.
                currentStyleData.CallOutFontSize = int.Parse(m_Input_Size.value);
            }
            catch
            {

            }
        });

        // Saves the old size in the shared integer slot for the commit on blur.
        EventDelegate.Add(m_Input_Size.onSelected, () =>
        {
            prevIntValue = currentStyleData.CallOutFontSize;
        });

        // Commit for the size field: the typed size is lifted out and the saved one restored
        // before the call.
        EventDelegate.Add(m_Input_Size.onDeselected, () =>
        {
            var change = currentStyleData.CallOutFontSize;
            currentStyleData.CallOutFontSize = prevIntValue;
            // Only the main font size argument carries the new value; the multiplier font size is
            // passed as it currently stands.
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                change,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Font color picker: there is no on/off flag for the text color, so only the old color is
        // saved, in a local captured by onClose.
        EventDelegate.Add(m_Button_Color.onClick, () =>
        {
            Color prevColor = currentStyleData.CallOutFontColor;
            // Starts from the stored font color; the third argument is true here.
            var color = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), currentStyleData.CallOutFontColor, true);
            color.onColorChange = delegate (Color newColor)
            {
                // Previews the color directly in the style data while the picker is open.
                currentStyleData.CallOutFontColor = newColor;
            };
            color.onClose = delegate ()
            {
                // Takes the previewed color, restores the old one, then commits the new color as
                // an argument.
                Color change = currentStyleData.CallOutFontColor;
                currentStyleData.CallOutFontColor = prevColor;
                _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                change,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
            };
        });

        // Tab order: 0 TriangleEmpty, 1 TriangleFilled, 2 NoHeads, 3 None. InitComponents maps the
        // styles back to these same indexes, so both places have to change together.
        m_TabControl_ArrowStyle.onActived += index =>
        {
            // Starts at None, so an index outside 0 to 3 also commits None.
            Ins_StyleHelper.ArrowStyleT style = Ins_StyleHelper.ArrowStyleT.None;

            switch (index)
            {
                case 0: style = Ins_StyleHelper.ArrowStyleT.TriangleEmpty; break;
                case 1: style = Ins_StyleHelper.ArrowStyleT.TriangleFilled; break;
                case 2: style = Ins_StyleHelper.ArrowStyleT.NoHeads; break;
                case 3: style = Ins_StyleHelper.ArrowStyleT.None; break;
            }

            // Commits at once; only the arrow style argument changes.
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                style,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // The list choice is parsed with int.Parse and committed directly; the floor of 2 that the
        // text field keeps is not checked here.
        m_PopUpRoot_Arrow_Thickness.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                int.Parse(item.OriginalText),
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        };

        // Live preview of typed arrow thickness; the value is not committed here.
        EventDelegate.Add(m_Input_Arrow_Thickness.onChange, () =>
        {
            try
            {
                // Non-numeric text throws here and the empty catch leaves the old thickness in
                // place.
                int value = int.Parse(m_Input_Arrow_Thickness.value);
                // The return leaves only this lambda: values below 2 are ignored, so typing 1
                // keeps the previous thickness, while 5 previews 5.
                if (value < 2)
                    return;
                else
                    currentStyleData.CalloutArrowThickness = value;
            }
            catch
            {

            }
        });

        // Saves the old arrow thickness for the commit on blur.
        EventDelegate.Add(m_Input_Arrow_Thickness.onSelected, () => prevIntValue = currentStyleData.CalloutArrowThickness);

        EventDelegate.Add(m_Input_Arrow_Thickness.onDeselected, () =>
        {
            // Clamped to 2 or more as a second guard. Example: stored 3, user types 1; onChange
            // ignores it, so thickness stays 3 and change becomes 3.
            int change = Mathf.Max(currentStyleData.CalloutArrowThickness, 2);
            currentStyleData.CalloutArrowThickness = prevIntValue;
            // The field text is reset to the committed value, so 1 in the example becomes 3 again.
            // Passing false to NGUI's UIInput.Set keeps onChange from firing.
            m_Input_Arrow_Thickness.Set(change.ToString(), false);
            // The wrapper gets the clamped thickness while the style data holds the saved one.
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                change,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Arrow color picker, using the same preview and commit cycle as the font color picker.
        EventDelegate.Add(m_Button_Arrow_Color.onClick, () =>
        {
            Color prevColor = currentStyleData.CalloutArrowColor;
            // The third argument is false here, unlike every other color picker in this panel.
            var color = Ins_ColorPickerDialog.Instantiate(m_Button_Arrow_Color.GetComponent<UIWidget>(), currentStyleData.CalloutArrowColor, false);
            color.onColorChange = delegate (Color newColor)
            {
                // Previews the arrow color in the style data while the picker is open.
                currentStyleData.CalloutArrowColor = newColor;
            };
            color.onClose = delegate ()
            {
                // Holds the picked color, restores the old one, and commits the new color as an
                // argument.
                Color change = currentStyleData.CalloutArrowColor;
                currentStyleData.CalloutArrowColor = prevColor;
                _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                change,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
            };
        });

        // Live preview of left padding in millimeters.
        EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
        {
            // Starting from 0 means text that fails to parse, an empty field included, is treated
            // as 0 before conversion rather than keeping the old padding.
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {

            }

            // The field text is in PaddingUnit; it is converted to millimeters because the style
            // data stores padding in millimeters.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // x holds left; y, z and w are copied from the current vector so the other three sides
            // stay as they are.
            currentStyleData.CalloutPaddingInMili = new Vector4(value,
                currentStyleData.CalloutPaddingInMili.y,
                currentStyleData.CalloutPaddingInMili.z,
                currentStyleData.CalloutPaddingInMili.w);
        });

        // Saves the whole padding vector, so the restore on blur puts all four sides back at once.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
        {
            prevVector4Value = currentStyleData.CalloutPaddingInMili;
        });

        // Commit for left padding: the previewed vector is lifted out whole, the saved vector
        // restored, and the whole new vector is passed to the wrapper.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
        {
            var change = currentStyleData.CalloutPaddingInMili;
            currentStyleData.CalloutPaddingInMili = prevVector4Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                change,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Live preview of right padding, stored in the y component.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
        {
            float value = 0;
            try
            {
                // On a parse failure the value stays 0, as for the left side.
                value = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {

            }

            // Converted from PaddingUnit to millimeters before storing.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Rebuilds the vector with only y replaced.
            currentStyleData.CalloutPaddingInMili = new Vector4(
                currentStyleData.CalloutPaddingInMili.x,
                value,
                currentStyleData.CalloutPaddingInMili.z,
                currentStyleData.CalloutPaddingInMili.w);
        });

        // Same whole-vector save as the other padding fields.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
        {
            prevVector4Value = currentStyleData.CalloutPaddingInMili;
        });

        // Commit for right padding, with the same restore-then-call order as the left side.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
        {
            var change = currentStyleData.CalloutPaddingInMili;
            currentStyleData.CalloutPaddingInMili = prevVector4Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                change,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Live preview of bottom padding, stored in the z component.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {

            }

            // Converted from PaddingUnit to millimeters before storing.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Only z is replaced; x, y and w keep their values.
            currentStyleData.CalloutPaddingInMili = new Vector4(
                currentStyleData.CalloutPaddingInMili.x,
                currentStyleData.CalloutPaddingInMili.y,
                value,
                currentStyleData.CalloutPaddingInMili.w);
        });

        // Whole-vector save for the bottom field.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
        {
            prevVector4Value = currentStyleData.CalloutPaddingInMili;
        });

        // Commit for bottom padding, passing the full previewed vector as the padding argument.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
        {
            var change = currentStyleData.CalloutPaddingInMili;
            currentStyleData.CalloutPaddingInMili = prevVector4Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                change,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Live preview of top padding, stored in the w component.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {

            }

            // Converted from PaddingUnit to millimeters before storing.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Only w is replaced; left, right and bottom keep their values.
            currentStyleData.CalloutPaddingInMili = new Vector4(
                currentStyleData.CalloutPaddingInMili.x,
                currentStyleData.CalloutPaddingInMili.y,
                currentStyleData.CalloutPaddingInMili.z,
                value);
        });

        // Whole-vector save for the top field.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
        {
            prevVector4Value = currentStyleData.CalloutPaddingInMili;
        });

        // Commit for top padding, with the same restore-then-call order as the other sides.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
        {

            var change = currentStyleData.CalloutPaddingInMili;
            currentStyleData.CalloutPaddingInMili = prevVector4Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                change,
                currentStyleData.CalloutMarginInMili,
                currentStyleData.PaddingUnit, true);
        });

        // Enum.Parse turns the item text into a LengthUnitT member by exact name, such as
        // Millimeters; text that names no member throws before the call. The stored padding and
        // spacing vectors go to the wrapper unchanged, so only the display unit is altered.
        m_PopUpRoot_PaddingUnit.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
            // Runs after the wrapper call and reads PaddingUnit back from the style data, so the
            // six fields show the stored millimeter values in whatever unit the style data holds
            // once the call has returned.
            OnChangeUnit();
        };

        // Live preview of horizontal spacing, stored as the x of CalloutMarginInMili.
        EventDelegate.Add(m_Input_SpacingX.onChange, () =>
        {
            float value = 0;
            try
            {
                // As with padding, text that fails to parse leaves value at 0.
                value = float.Parse(m_Input_SpacingX.value);
            }
            catch
            {

            }

            // Spacing is converted using PaddingUnit too; there is no separate spacing unit in the
            // style data.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // x is replaced and y kept.
            currentStyleData.CalloutMarginInMili = new Vector2(value, currentStyleData.CalloutMarginInMili.y);
        });

        // Saves both spacing components for the restore on blur.
        EventDelegate.Add(m_Input_SpacingX.onSelected, () =>
        {
            prevVector2Value = currentStyleData.CalloutMarginInMili;
        });

        // Commit for horizontal spacing: the previewed pair is lifted out, the saved pair
        // restored, and the new pair passed as the spacing argument.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, () =>
        {
            var change = currentStyleData.CalloutMarginInMili;
            currentStyleData.CalloutMarginInMili = prevVector2Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                change,
                currentStyleData.PaddingUnit, true);
        });

        // Live preview of vertical spacing, stored as the y of CalloutMarginInMili.
        EventDelegate.Add(m_Input_SpacingY.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_SpacingY.value);
            }
            catch
            {

            }

            // Converted from PaddingUnit to millimeters, the same as the other five length fields.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, currentStyleData.PaddingUnit,
                Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // x is kept and y replaced.
            currentStyleData.CalloutMarginInMili = new Vector4(currentStyleData.CalloutMarginInMili.x, value);
        });

        // Saves both spacing components.
        EventDelegate.Add(m_Input_SpacingY.onSelected, () =>
        {
            prevVector2Value = currentStyleData.CalloutMarginInMili;
        });

        // Commit for vertical spacing, with the same restore-then-call order as the horizontal
        // field.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, () =>
        {
            var change = currentStyleData.CalloutMarginInMili;
            currentStyleData.CalloutMarginInMili = prevVector2Value;
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                change,
                currentStyleData.PaddingUnit, true);
        });

        // The spacing unit popup writes the same PaddingUnit argument as the padding unit popup,
        // so changing either one changes the unit for all six length fields.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += item =>
        {
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(
                currentStyleData,
                null,
                currentStyleData.IsSubmodelCalloutAsRows,
                currentStyleData.IsCallOutUseBgColor,
                currentStyleData.CalloutBgColor,
                currentStyleData.IsCallOutUseBorder,
                currentStyleData.CalloutBorderColor,
                currentStyleData.CalloutBorderThickness,
                currentStyleData.CalloutBorderRadius,
                currentStyleData.IsCallOutShowDivider,
                currentStyleData.CalloutDividerColor,
                currentStyleData.CalloutDividerThickness,
                currentStyleData.CallOutFontFamily,
                currentStyleData.CallOutFontStyle,
                currentStyleData.CallOutFontSize,
                currentStyleData.CallOutFontColor,
                currentStyleData.IsVisibleCallOutMultiplier,
                currentStyleData.CallOutMultiplierFontFamily,
                currentStyleData.CallOutMultiplierFontStyle,
                currentStyleData.CallOutMultiplierFontSize,
                currentStyleData.CallOutMultiplierFontColor,
                currentStyleData.CalloutArrowStyle,
                currentStyleData.CalloutArrowThickness,
                currentStyleData.CalloutArrowColor,
                currentStyleData.CalloutPaddingInMili,
                currentStyleData.CalloutMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
            // Refreshes all six length fields and both unit labels, not just the spacing fields.
            OnChangeUnit();
        };
    }

    /// <summary>
    /// Copies the style data into each widget and runs whenever either static style-data event
    /// fires. Text is written with Set(..., false), so refreshing a field does not fire its
    /// onChange and write back into the style data.
    /// </summary>
    protected override void InitComponents()
    {
        // Read fresh on each call, unlike the value the handlers captured once.
        var currentStyleData = this.CurrentStyleData;
        m_Button_Colors_Fill_CheckBox.IsChecked = currentStyleData.IsCallOutUseBgColor;
        // The three color tiles read the m_call... color fields directly, while the font color
        // sprite reads the CallOutFontColor property.
        m_Sprite_Colors_Fill_Tile.color = currentStyleData.m_calloutBgColor;
        m_Button_Colors_Border_CheckBox.IsChecked = currentStyleData.IsCallOutUseBorder;
        // Focused fields are skipped so a refresh during typing does not replace the user's text;
        // the px suffix added here is the one the onChange handler strips.
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set(currentStyleData.CalloutBorderThickness.ToString() + "px", false);
        m_Sprite_Colors_Border_Tile.color = currentStyleData.m_calloutBorderColor;
        // Radius is written without a suffix, which matches its onChange handler parsing the bare
        // text.
        if (!m_Input_Colors_Border_Radius.isSelected)
            m_Input_Colors_Border_Radius.Set(currentStyleData.CalloutBorderRadius.ToString(), false);
        m_Button_Colors_Divider_CheckBox.IsChecked = currentStyleData.IsCallOutShowDivider;
        // Same focus guard and px suffix as the border thickness field.
        if (!m_Input_Colors_Divider.isSelected)
            m_Input_Colors_Divider.Set(currentStyleData.CalloutDividerThickness.ToString() + "px", false);
        m_Sprite_Colors_Divider_Tile.color = currentStyleData.m_calloutDividerColor;

        // Popup labels are set through valueLabel; the weight label uses the enum name, the same
        // text the weight popup parses.
        m_PopUpRoot_Typeface.valueLabel.text = currentStyleData.CallOutFontFamily;
        m_PopUpRoot_Weight.valueLabel.text = currentStyleData.CallOutFontStyle.ToString();
        // Focus guard keeps a typed size from being overwritten mid-edit.
        if (!m_Input_Size.isSelected)
            m_Input_Size.Set(currentStyleData.CallOutFontSize.ToString(), false);
        m_Sprite_Color.color = currentStyleData.CallOutFontColor;

        // Reverse of the tab mapping in InitEventHandlers; a style other than the four listed
        // leaves index 0, so the first tab shows.
        int index = 0;
        Ins_StyleHelper.ArrowStyleT clType = currentStyleData.CalloutArrowStyle;

        if (clType == Ins_StyleHelper.ArrowStyleT.TriangleEmpty)
            index = 0;
        else if (clType == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
            index = 1;
        else if (clType == Ins_StyleHelper.ArrowStyleT.NoHeads)
            index = 2;
        else if (clType == Ins_StyleHelper.ArrowStyleT.None)
            index = 3;


        m_TabControl_ArrowStyle.SetActiveTab(index, false);

        // Written without the isSelected check that guards the other text fields, so a refresh
        // replaces this field's text even while it has focus.
        m_Input_Arrow_Thickness.Set(currentStyleData.CalloutArrowThickness.ToString(), false);
        m_Sprite_Arrow_Color.color = currentStyleData.CalloutArrowColor;

        // Each padding field shows its stored millimeter value converted to PaddingUnit: x left, y
        // right, z bottom, w top.
        if (!m_Input_PaddingLeft.isSelected)
            m_Input_PaddingLeft.Set(
                Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.x,
                    Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        if (!m_Input_PaddingRight.isSelected)
            m_Input_PaddingRight.Set(
                Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.y,
                    Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        if (!m_Input_PaddingBottom.isSelected)
            m_Input_PaddingBottom.Set(
                Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.z,
                    Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        if (!m_Input_PaddingTop.isSelected)
            m_Input_PaddingTop.Set(
                Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.w,
                    Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        // Label shows the unit the converted values above are in.
        m_PopUpRoot_PaddingUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();

        // Spacing uses the same conversion and unit as padding, and the same focus guards.
        if (!m_Input_SpacingX.isSelected)
            m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutMarginInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        if (!m_Input_SpacingY.isSelected)
            m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutMarginInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3).ToString(), false);
        // Both unit labels show the same PaddingUnit value.
        m_PopUpRoot_SpacingUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Removes only InitComponents from the two static events added in InitEventHandlers.
    /// </summary>
    protected override void CleanUp()
    {
        // Without this, the static events would keep calling InitComponents on this panel.
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
    }

    /// <summary>
    /// Recomputes the padding and spacing text after a unit change, using the same
    /// millimeters-to-PaddingUnit conversion as InitComponents.
    /// </summary>
    private void OnChangeUnit()
    {
        // Read fresh, so the unit committed just before this call is used if the style data
        // already holds it.
        var currentStyleData = this.CurrentStyleData;
        // x is left, y right, z bottom and w top, matching the onChange handlers.
        float paddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.x,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);
        float paddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.y,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);
        float paddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.z,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);
        float paddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutPaddingInMili.w,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);

        // No isSelected guard here: all four padding fields are rewritten even if one has focus,
        // and notify false keeps their onChange handlers from running.
        m_Input_PaddingLeft.Set(paddingLeft.ToString(), false);
        m_Input_PaddingRight.Set(paddingRight.ToString(), false);
        m_Input_PaddingBottom.Set(paddingBottom.ToString(), false);
        m_Input_PaddingTop.Set(paddingTop.ToString(), false);
        // Label updated together with the values so text and unit stay in step.
        m_PopUpRoot_PaddingUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();

        // Spacing x and y are converted the same way as padding.
        float spacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutMarginInMili.x,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);
        float spacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.CalloutMarginInMili.y,
            Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3);

        // Written unconditionally with notify false, like the padding fields above.
        m_Input_SpacingX.Set(spacingX.ToString(), false);
        m_Input_SpacingY.Set(spacingY.ToString(), false);
        // The spacing label shows the same PaddingUnit as the padding label.
        m_PopUpRoot_SpacingUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();
    }
}
