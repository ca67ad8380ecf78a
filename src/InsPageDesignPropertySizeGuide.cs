/*
 * Runs an editor panel for the part size guide style: checkboxes, colour tiles, popup lists, text
 * inputs and a two-tab switch each turn an edit into one call to
 * _belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide. That call gets every part size guide value
 * from CurrentStyleData, with only the edited argument replaced. Text inputs and colour pickers
 * write into CurrentStyleData while the user edits. On deselect or dialog close they copy the
 * edited value out, restore the snapshot taken on select or open, and pass the edited value
 * through that call. InitComponents copies CurrentStyleData back into the widgets and is
 * subscribed to two static Ins_StyleData events, which CleanUp detaches. Padding and spacing are
 * stored in millimetres and shown in PaddingUnit, converted both ways by
 * Ins_StyleHelper.LengthUnit.ConvertUnits.
 */
using System;
using UnityEngine;

/// <summary>
/// Every public widget field is dereferenced without a null check, in both InitEventHandlers and
/// InitComponents. All of them must therefore be assigned, for example as serialized references in
/// the Unity inspector, before either method runs. The panel keeps no style state of its own beyond
/// the four snapshot fields at the end. Everything shown comes from CurrentStyleData.
/// </summary>
public class InsPageDesignPropertySizeGuide : Base_PageDesign_Property
{
    /// <summary>
    /// Clicking this checkbox sends the negated background flag. Its IsChecked is written only in
    /// InitComponents, so the tick follows the style data and not the click itself.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    /// <summary>
    /// Opens a colour picker for the background colour; the chosen colour reaches the wrapper call
    /// only when the dialog closes.
    /// </summary>
    public SBButton m_Button_Colors_Fill_Tile;
    /// <summary>
    /// Shows the stored background colour, read in InitComponents from m_PartSizeGuideBgColor.
    /// </summary>
    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Toggles the border flag through the wrapper call, the same way the fill checkbox toggles the
    /// background flag.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    /// <summary>
    /// Shows the stored border colour, read in InitComponents from m_PartSizeGuideBorderColor.
    /// </summary>
    public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// Each item's OriginalText is parsed with Int32.Parse and no try block. Items must carry bare
    /// integer text such as "2"; text such as "2px" throws FormatException inside the handler.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    /// <summary>
    /// Shows the thickness with a "px" suffix. The onChange handler removes that suffix before
    /// parsing, so the displayed text parses back.
    /// </summary>
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// Each item's OriginalText is parsed as an integer radius; selecting one leaves the border
    /// flag as it is.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    /// <summary>
    /// Holds the radius as plain digits. Unlike the thickness input, no "px" suffix is added or
    /// removed.
    /// </summary>
    public UIInput m_Input_Colors_Border_Radius;

    public SBPopupListRoot m_PopUpRoot_Typeface;
    /// <summary>
    /// Item texts must spell a UnityEngine.FontStyle member, because they go through Enum.Parse
    /// with no try block.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Weight;
    public SBPopupListRoot m_PopUpRoot_Size;
    /// <summary>
    /// Holds the font size as plain integer text. It is edited live and submitted on deselect, as
    /// the other integer inputs are.
    /// </summary>
    public UIInput m_Input_Size;
    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;

    /// <summary>
    /// The four padding inputs map onto PartSizeGuidePaddingInMili as x = left, y = right, z =
    /// bottom, w = top. The text shows the length in PaddingUnit, while the vector holds
    /// millimetres.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Items must spell an Ins_StyleHelper.LengthUnitT member. The chosen unit replaces the
    /// PaddingUnit argument and does not rescale any stored millimetre value.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;

    /// <summary>
    /// SpacingX and SpacingY map onto x and y of PartSizeGuideAssemblyMarginInMili, in millimetres,
    /// shown in PaddingUnit.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    /// <summary>
    /// Fills the same PaddingUnit argument slot as the padding unit popup, so padding and spacing
    /// always share one unit.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    /// <summary>
    /// Tab index 0 means the length indicator is shown; any other index means it is hidden.
    /// </summary>
    public SBTabControl m_TabControl_Visible;
    public SBButton m_Button_Visible_On;
    public SBButton m_Button_Visible_Off;

    /// <summary>
    /// The Length_* widgets mirror the main group for the length indicator. They have no radius
    /// control. Every handler for them also passes true as the indicator flag.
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
    /// Shared snapshot of a use-flag, taken by the fill and border colour tiles and the two border
    /// thickness inputs. Only one slot exists, so a later snapshot from any of them overwrites an
    /// earlier one still waiting to be restored.
    /// </summary>
    private Boolean prevBoolValue;
    /// <summary>
    /// Shared snapshot for the integer inputs: both border thicknesses, the radius, and both font
    /// sizes. Each input's onSelected writes it and its onDeselected reads it back.
    /// </summary>
    private Int32 prevIntValue;

    /// <summary>
    /// Snapshot of the whole padding vector, taken when any of the four padding inputs gains focus.
    /// Restoring it on deselect resets all four components, not only the one edited.
    /// </summary>
    private Vector4 prevVector4Value;
    /// <summary>
    /// Snapshot of the whole spacing vector, shared by the SpacingX and SpacingY inputs.
    /// </summary>
    private Vector2 prevVector2Value;

    // ----------------------------------------

    protected override void InitEventHandlers()
    {
        // Both events are reached through the type name, so they are static. The subscription
        // outlives this panel until CleanUp removes it. Any raise of either event re-reads
        // CurrentStyleData into all widgets.
        EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide, new EventDelegate.Callback(InitComponents));
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, new EventDelegate.Callback(InitComponents));

        // Sends the background flag negated and every other value unchanged. For example, with the
        // flag true the call carries false. CurrentStyleData is not written here, so the checkbox
        // only changes when InitComponents next runs.
        EventDelegate.Add(this.m_Button_Colors_Fill_CheckBox.onClick, new EventDelegate.Callback(() =>
        {
            // Argument order used by every call in this class: style data and null; background
            // flag and colour; border flag, colour, thickness and radius; font family, style, size
            // and colour; padding, spacing and unit; indicator flag; length background flag and
            // colour; length border flag, colour and thickness; length font family, style, size
            // and colour; then a final true. Each handler replaces exactly the arguments it edits.
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                !CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // The tile previews colour changes straight into CurrentStyleData, then undoes the preview
        // and submits the picked colour once the dialog closes.
        EventDelegate.Add(this.m_Button_Colors_Fill_Tile.onClick, new EventDelegate.Callback(() =>
        {
            // Saved because onColorChange forces the background flag on during the preview, and
            // onClose must put the earlier flag back.
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBgColor;

            // The previous colour is held in a closure local, so each dialog keeps its own copy.
            // The flag, by contrast, lives in the shared prevBoolValue field.
            var prevColor = CurrentStyleData.PartSizeGuideBgColor;

            // The dialog is placed against the tile's UIWidget and opens on the currently stored
            // background colour.
            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideBgColor, true);
            // Each colour change writes the style data and sets the flag true, so anything reading
            // CurrentStyleData during the drag sees the new fill.
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideBgColor = newColor;
                CurrentStyleData.IsPartSizeGuideUseBgColor = true;
            };
            dialog.onClose = () =>
            {
                // Read before the restore below. Swapping these steps would submit the old colour
                // and lose the pick.
                Color paramColor = CurrentStyleData.PartSizeGuideBgColor;

                CurrentStyleData.PartSizeGuideBgColor = prevColor;
                CurrentStyleData.IsPartSizeGuideUseBgColor = prevBoolValue;
                // Always submits with the background flag true, even when the user closes without
                // choosing. For example, with fill off, opening and closing the picker sends true
                // and the unchanged colour, which switches fill on.
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    true, paramColor,
                    CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                    CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                    CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                    true);
            };
        }));

        // Sends the border flag negated, leaving thickness, radius and colour as stored.
        EventDelegate.Add(this.m_Button_Colors_Border_CheckBox.onClick, new EventDelegate.Callback(() =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                !CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same preview, restore and submit sequence as the background tile, applied to the border
        // colour and border flag.
        EventDelegate.Add(this.m_Button_Colors_Border_Tile.onClick, new EventDelegate.Callback(() =>
        {
            // Saved because onColorChange turns the border flag on during the preview.
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBorder;

            var prevColor = CurrentStyleData.PartSizeGuideBorderColor;

            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideBorderColor, true);
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideBorderColor = newColor;
                CurrentStyleData.IsPartSizeGuideUseBorder = true;
            };
            dialog.onClose = () =>
            {
                Color paramColor = CurrentStyleData.PartSizeGuideBorderColor;

                CurrentStyleData.PartSizeGuideBorderColor = prevColor;
                CurrentStyleData.IsPartSizeGuideUseBorder = prevBoolValue;
                // Submits with the border flag true and the picked colour. Thickness and radius
                // come from the style data after the restore.
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                    true, paramColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                    CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                    CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                    true);
            };
        }));

        // Choosing a thickness preset also switches the border on by passing true. For example,
        // item "3" sends flag true and thickness 3, whatever the flag was before.
        this.m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                true, CurrentStyleData.PartSizeGuideBorderColor, Int32.Parse(item.OriginalText), CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Runs on every keystroke and writes the thickness live. "4px" becomes 4 after removing
        // "px". Text that fails to parse, such as "" or "4 px", keeps the last good value. The
        // flag is set true in every case.
        EventDelegate.Add(this.m_Input_Colors_Border.onChange, new EventDelegate.Callback(() =>
        {
            try
            {
                CurrentStyleData.PartSizeGuideBorderThickness = Int32.Parse(this.m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch { }

            // Placed after the try block, so the border is previewed as enabled even when the text
            // did not parse.
            CurrentStyleData.IsPartSizeGuideUseBorder = true;
        }));

        // Both values are saved because onChange writes both the thickness and the flag during
        // typing.
        EventDelegate.Add(this.m_Input_Colors_Border.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseBorder;
            this.prevIntValue = CurrentStyleData.PartSizeGuideBorderThickness;
        }));

        // Example: thickness 1 and flag false. Focusing and typing "4px" previews 4 and true. On
        // deselect, paramIntValue is 4, the style is reset to 1 and false, and the call sends true
        // with 4. The call is made on every deselect, even if nothing was typed.
        EventDelegate.Add(this.m_Input_Colors_Border.onDeselected, new EventDelegate.Callback(() =>
        {
            // Captured before the restore below overwrites the live value.
            var paramIntValue = CurrentStyleData.PartSizeGuideBorderThickness;

            CurrentStyleData.PartSizeGuideBorderThickness = this.prevIntValue;
            CurrentStyleData.IsPartSizeGuideUseBorder = prevBoolValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                true, CurrentStyleData.PartSizeGuideBorderColor, paramIntValue, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Unlike the thickness preset, this passes the border flag unchanged, so a radius can be
        // set while the border stays off.
        this.m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, Int32.Parse(item.OriginalText),
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Parses the radius with no "px" removal, so "4px" fails. Any failure, including an empty
        // field, sets the radius to 0 rather than keeping the last value.
        EventDelegate.Add(this.m_Input_Colors_Border_Radius.onChange, new EventDelegate.Callback(() =>
        {
            try
            {
                CurrentStyleData.PartSizeGuideBorderRadius = Int32.Parse(this.m_Input_Colors_Border_Radius.value);
            }
            catch
            {
                CurrentStyleData.PartSizeGuideBorderRadius = 0;
            }
        }));

        // Only the radius is saved, since this input never touches the border flag.
        EventDelegate.Add(this.m_Input_Colors_Border_Radius.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevIntValue = CurrentStyleData.PartSizeGuideBorderRadius;
        }));

        // Submits the typed radius, after resetting the style data to the value saved on select.
        // Example: saved 2, typed "6", so the call sends 6.
        EventDelegate.Add(this.m_Input_Colors_Border_Radius.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramIntValue = CurrentStyleData.PartSizeGuideBorderRadius;

            CurrentStyleData.PartSizeGuideBorderRadius = prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, paramIntValue,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // The item's OriginalText is passed as the font family exactly as it appears, with no
        // parsing or check.
        this.m_PopUpRoot_Typeface.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                item.OriginalText, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Enum.Parse is case-sensitive here. "Bold" yields FontStyle.Bold, while "bold" or an
        // unknown name throws ArgumentException with no catch.
        this.m_PopUpRoot_Weight.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // The preset's text is parsed as the font size; non-integer item text throws, since no try
        // block surrounds it.
        this.m_PopUpRoot_Size.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, Int32.Parse(item.OriginalText), CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // A failed parse, such as empty text or "12pt", leaves the previous size in place rather
        // than zeroing it.
        EventDelegate.Add(this.m_Input_Size.onChange, new EventDelegate.Callback(() =>
        {
            try
            {
                CurrentStyleData.PartSizeGuideFontSize = Int32.Parse(this.m_Input_Size.value);
            }
            catch { }
        }));

        // Saved so the live edits made by onChange can be undone before the size is submitted.
        EventDelegate.Add(this.m_Input_Size.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevIntValue = CurrentStyleData.PartSizeGuideFontSize;
        }));

        // Example: size 10 saved on select, "14" typed. Deselect sends 14 after putting 10 back
        // into the style data.
        EventDelegate.Add(this.m_Input_Size.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramIntValue = CurrentStyleData.PartSizeGuideFontSize;

            CurrentStyleData.PartSizeGuideFontSize = prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, paramIntValue, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same picker sequence as the tiles, but the font colour has no use-flag, so nothing is
        // forced on and no flag is saved.
        EventDelegate.Add(this.m_Button_Color.onClick, new EventDelegate.Callback(() =>
        {
            var prevColor = CurrentStyleData.PartSizeGuideFontColor;

            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Color.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideFontColor, true);
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideFontColor = newColor;
            };
            dialog.onClose = () =>
            {
                Color paramColor = CurrentStyleData.PartSizeGuideFontColor;

                CurrentStyleData.PartSizeGuideFontColor = prevColor;
                // Only the font colour argument is replaced, by the colour read before the
                // restore.
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                    CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, paramColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                    CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                    CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                    true);
            };
        }));

        // Parses the typed left padding, converts it from PaddingUnit to millimetres, and stores
        // it live in x of the padding vector.
        EventDelegate.Add(this.m_Input_PaddingLeft.onChange, new EventDelegate.Callback(() =>
        {
            // Stays 0 when parsing fails, so clearing the field or typing letters previews a
            // converted zero instead of keeping the old padding.
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_PaddingLeft.value);
            }
            catch { }

            // Converts from the displayed unit to millimetres. InitComponents and OnChangeUnit
            // convert the other way with the same trailing argument 3.
            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Builds a new Vector4 that replaces only x and copies y (right), z (bottom) and w
            // (top). For example, (1,2,3,4) with a new left of 5 becomes (5,2,3,4).
            CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4(inputValue, CurrentStyleData.PartSizeGuidePaddingInMili.y, CurrentStyleData.PartSizeGuidePaddingInMili.z, CurrentStyleData.PartSizeGuidePaddingInMili.w);
        }));

        // The whole vector is saved, because every padding input writes one component of the same
        // vector.
        EventDelegate.Add(this.m_Input_PaddingLeft.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
        }));

        // Example: saved (1,2,3,4), left edited to 5. paramValue is (5,2,3,4), the style is reset
        // to (1,2,3,4), and (5,2,3,4) is sent as the padding argument.
        EventDelegate.Add(this.m_Input_PaddingLeft.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuidePaddingInMili;

            CurrentStyleData.PartSizeGuidePaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                paramValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same as the left input, but it writes y of the padding vector.
        EventDelegate.Add(this.m_Input_PaddingRight.onChange, new EventDelegate.Callback(() =>
        {
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_PaddingRight.value);
            }
            catch { }

            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Replaces only y; x, z and w are copied from the current vector.
            CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4(CurrentStyleData.PartSizeGuidePaddingInMili.x, inputValue, CurrentStyleData.PartSizeGuidePaddingInMili.z, CurrentStyleData.PartSizeGuidePaddingInMili.w);
        }));

        EventDelegate.Add(this.m_Input_PaddingRight.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
        }));

        // Sends the vector holding the edited right padding after restoring the snapshot.
        EventDelegate.Add(this.m_Input_PaddingRight.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuidePaddingInMili;

            CurrentStyleData.PartSizeGuidePaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                paramValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same as the left input, but it writes z, which this class treats as the bottom padding.
        EventDelegate.Add(this.m_Input_PaddingBottom.onChange, new EventDelegate.Callback(() =>
        {
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_PaddingBottom.value);
            }
            catch { }

            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4(CurrentStyleData.PartSizeGuidePaddingInMili.x, CurrentStyleData.PartSizeGuidePaddingInMili.y, inputValue, CurrentStyleData.PartSizeGuidePaddingInMili.w);
        }));

        EventDelegate.Add(this.m_Input_PaddingBottom.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
        }));

        // Sends the vector with the edited bottom padding after restoring the snapshot.
        EventDelegate.Add(this.m_Input_PaddingBottom.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuidePaddingInMili;

            CurrentStyleData.PartSizeGuidePaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                paramValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same as the left input, but it writes w, which this class treats as the top padding.
        EventDelegate.Add(this.m_Input_PaddingTop.onChange, new EventDelegate.Callback(() =>
        {
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_PaddingTop.value);
            }
            catch { }

            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            CurrentStyleData.PartSizeGuidePaddingInMili = new Vector4(CurrentStyleData.PartSizeGuidePaddingInMili.x, CurrentStyleData.PartSizeGuidePaddingInMili.y, CurrentStyleData.PartSizeGuidePaddingInMili.z, inputValue);
        }));

        EventDelegate.Add(this.m_Input_PaddingTop.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector4Value = CurrentStyleData.PartSizeGuidePaddingInMili;
        }));

        // Sends the vector with the edited top padding after restoring the snapshot.
        EventDelegate.Add(this.m_Input_PaddingTop.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuidePaddingInMili;

            CurrentStyleData.PartSizeGuidePaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                paramValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Sends the chosen unit in the PaddingUnit slot and keeps the millimetre values as they
        // are. A change of unit alters only the display, not the stored lengths. The item text
        // must name a LengthUnitT member exactly, or Enum.Parse throws.
        this.m_PopUpRoot_PaddingUnit.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);

            // Rewrites the padding and spacing texts from CurrentStyleData.PaddingUnit. They show
            // the new unit only if the style data already holds it when this line runs.
            this.OnChangeUnit();
        };

        // Parses the typed horizontal spacing, converts it to millimetres, and stores it live in x
        // of the spacing vector. Unparseable text converts 0.
        EventDelegate.Add(this.m_Input_SpacingX.onChange, new EventDelegate.Callback(() =>
        {
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_SpacingX.value);
            }
            catch { }

            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Replaces only x and copies y. For example, (2,3) with a new value of 7 becomes
            // (7,3).
            CurrentStyleData.PartSizeGuideAssemblyMarginInMili = new Vector2(inputValue, CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y);
        }));

        // The whole Vector2 is saved, since SpacingX and SpacingY both write the same vector.
        EventDelegate.Add(this.m_Input_SpacingX.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector2Value = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
        }));

        // Sends the vector with the edited x after restoring the snapshot. Example: saved (2,3),
        // edited to (7,3), so (7,3) is sent.
        EventDelegate.Add(this.m_Input_SpacingX.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;

            CurrentStyleData.PartSizeGuideAssemblyMarginInMili = prevVector2Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, paramValue, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same as SpacingX, but it writes y of the spacing vector.
        EventDelegate.Add(this.m_Input_SpacingY.onChange, new EventDelegate.Callback(() =>
        {
            var inputValue = 0f;
            try
            {
                inputValue = Single.Parse(this.m_Input_SpacingY.value);
            }
            catch { }

            inputValue = Ins_StyleHelper.LengthUnit.ConvertUnits(inputValue, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            CurrentStyleData.PartSizeGuideAssemblyMarginInMili = new Vector2(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, inputValue);
        }));

        EventDelegate.Add(this.m_Input_SpacingY.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevVector2Value = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;
        }));

        // Sends the vector with the edited y after restoring the snapshot.
        EventDelegate.Add(this.m_Input_SpacingY.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramValue = CurrentStyleData.PartSizeGuideAssemblyMarginInMili;

            CurrentStyleData.PartSizeGuideAssemblyMarginInMili = prevVector2Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, paramValue, CurrentStyleData.PaddingUnit,
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Writes the same PaddingUnit argument as the padding unit popup, then refreshes both
        // padding and spacing fields through OnChangeUnit.
        this.m_PopUpRoot_SpacingUnit.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                CurrentStyleData.IsPartSizeGuideUseLengthIndicator,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);

            this.OnChangeUnit();
        };

        // Turns the active tab index into the indicator flag: index 0 sends true, and 1 or any
        // other index sends false. No other argument changes.
        this.m_TabControl_Visible.onActived += (index) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                (index == 0),
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Selecting tab 0 sends the indicator as shown through onActived, mirroring the Off button
        // below.
        EventDelegate.Add(this.m_Button_Visible_On.onClick, new EventDelegate.Callback(() =>
        {
            this.m_TabControl_Visible.SetActiveTab(0, true);
        }));

        // Selects tab 1, which through onActived submits the indicator as hidden.
        EventDelegate.Add(this.m_Button_Visible_Off.onClick, new EventDelegate.Callback(() =>
        {
            this.m_TabControl_Visible.SetActiveTab(1, true);
        }));

        // Toggles the length background flag. It also passes true for the indicator flag, so this
        // click shows the indicator even if it was hidden.
        EventDelegate.Add(this.m_Button_Length_Fill_CheckBox.onClick, new EventDelegate.Callback(() =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                !CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same preview, restore and submit sequence as the main fill tile, applied to the length
        // indicator's background.
        EventDelegate.Add(this.m_Button_Length_Fill_Tile.onClick, new EventDelegate.Callback(() =>
        {
            // Saved because onColorChange forces the length background flag on during the preview.
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBgColor;

            var prevColor = CurrentStyleData.PartSizeGuideLengthBgColor;

            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Length_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideLengthBgColor, true);
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideLengthBgColor = newColor;
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor = true;
            };
            dialog.onClose = () =>
            {
                Color paramColor = CurrentStyleData.PartSizeGuideLengthBgColor;

                CurrentStyleData.PartSizeGuideLengthBgColor = prevColor;
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor = prevBoolValue;
                // Sends the indicator flag and the length background flag as true, with the picked
                // colour. Closing the picker therefore shows the indicator and enables its fill.
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                    CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    true,
                    true, paramColor,
                    CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                    true);
            };
        }));

        // Toggles the length border flag and, like the other length handlers, passes true for the
        // indicator flag.
        EventDelegate.Add(this.m_Button_Length_Border_CheckBox.onClick, new EventDelegate.Callback(() =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                !CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same sequence as the main border tile, applied to the length border colour and its flag.
        EventDelegate.Add(this.m_Button_Length_Border_Tile.onClick, new EventDelegate.Callback(() =>
        {
            // Saved because onColorChange forces the length border flag on during the preview.
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBorder;

            var prevColor = CurrentStyleData.PartSizeGuideLengthBorderColor;

            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Length_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideLengthBorderColor, true);
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideLengthBorderColor = newColor;
                CurrentStyleData.IsPartSizeGuideUseLengthBorder = true;
            };
            dialog.onClose = () =>
            {
                Color paramColor = CurrentStyleData.PartSizeGuideLengthBorderColor;

                CurrentStyleData.PartSizeGuideLengthBorderColor = prevColor;
                CurrentStyleData.IsPartSizeGuideUseLengthBorder = prevBoolValue;
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                    CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    true,
                    CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                    true, paramColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                    true);
            };
        }));

        // Parses the preset as the length border thickness and passes true for both the indicator
        // and the length border flag.
        this.m_PopUpRoot_Length_Border.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                true, CurrentStyleData.PartSizeGuideLengthBorderColor, Int32.Parse(item.OriginalText),
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Removes "px" and parses the length border thickness live, keeping the last value on
        // failure. It sets the length border flag true in every case, as the main border input
        // does.
        EventDelegate.Add(this.m_Input_Length_Border.onChange, new EventDelegate.Callback(() =>
        {
            try
            {
                CurrentStyleData.PartSizeGuideLengthBorderThickness = Int32.Parse(this.m_Input_Length_Border.value.Replace("px", ""));
            }
            catch { }

            CurrentStyleData.IsPartSizeGuideUseLengthBorder = true;
        }));

        // Writes the same shared prevBoolValue and prevIntValue slots that the main border input
        // uses.
        EventDelegate.Add(this.m_Input_Length_Border.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevBoolValue = CurrentStyleData.IsPartSizeGuideUseLengthBorder;
            this.prevIntValue = CurrentStyleData.PartSizeGuideLengthBorderThickness;
        }));

        // Restores the saved thickness and flag, then sends the typed thickness with the length
        // border and indicator flags both true.
        EventDelegate.Add(this.m_Input_Length_Border.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramIntValue = CurrentStyleData.PartSizeGuideLengthBorderThickness;

            CurrentStyleData.PartSizeGuideLengthBorderThickness = this.prevIntValue;
            CurrentStyleData.IsPartSizeGuideUseLengthBorder = prevBoolValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                true, CurrentStyleData.PartSizeGuideLengthBorderColor, paramIntValue,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Passes the item text unchanged as the length font family. Even a pure font change also
        // shows the indicator.
        this.m_PopUpRoot_Length_Typeface.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                item.OriginalText, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // The item text must name a FontStyle member exactly. Enum.Parse throws otherwise, and
        // nothing catches it.
        this.m_PopUpRoot_Length_Weight.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStyleData.PartSizeGuideLengthFontSize, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Parses the preset as the length font size; item text that is not an integer throws.
        this.m_PopUpRoot_Length_Size.onSelectMenuItem += (item) =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, Int32.Parse(item.OriginalText), CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        };

        // Keeps the previous length font size when the text does not parse.
        EventDelegate.Add(this.m_Input_Length_Size.onChange, new EventDelegate.Callback(() =>
        {
            try
            {
                CurrentStyleData.PartSizeGuideLengthFontSize = Int32.Parse(this.m_Input_Length_Size.value);
            }
            catch { }
        }));

        // Saved so the deselect handler can undo the live size edits before submitting.
        EventDelegate.Add(this.m_Input_Length_Size.onSelected, new EventDelegate.Callback(() =>
        {
            this.prevIntValue = CurrentStyleData.PartSizeGuideLengthFontSize;
        }));

        // Restores the saved size and sends the typed one, with the indicator flag true.
        EventDelegate.Add(this.m_Input_Length_Size.onDeselected, new EventDelegate.Callback(() =>
        {
            var paramIntValue = CurrentStyleData.PartSizeGuideLengthFontSize;

            CurrentStyleData.PartSizeGuideLengthFontSize = prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                CurrentStyleData, null,
                CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                true,
                CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, paramIntValue, CurrentStyleData.PartSizeGuideLengthFontColor,
                true);
        }));

        // Same picker sequence as the main font colour, with no use-flag involved. The final call
        // passes true as the indicator flag.
        EventDelegate.Add(this.m_Button_Length.onClick, new EventDelegate.Callback(() =>
        {
            var prevColor = CurrentStyleData.PartSizeGuideLengthFontColor;

            var dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Length.GetComponent<UIWidget>(), CurrentStyleData.PartSizeGuideLengthFontColor, true);
            dialog.onColorChange = (newColor) =>
            {
                CurrentStyleData.PartSizeGuideLengthFontColor = newColor;
            };
            dialog.onClose = () =>
            {
                Color paramColor = CurrentStyleData.PartSizeGuideLengthFontColor;

                CurrentStyleData.PartSizeGuideLengthFontColor = prevColor;
                this._belleMexWrapper.Ins_PageDesign_Style_PartSizeGuide(
                    CurrentStyleData, null,
                    CurrentStyleData.IsPartSizeGuideUseBgColor, CurrentStyleData.PartSizeGuideBgColor,
                    CurrentStyleData.IsPartSizeGuideUseBorder, CurrentStyleData.PartSizeGuideBorderColor, CurrentStyleData.PartSizeGuideBorderThickness, CurrentStyleData.PartSizeGuideBorderRadius,
                    CurrentStyleData.PartSizeGuideFontFamily, CurrentStyleData.PartSizeGuideFontStyle, CurrentStyleData.PartSizeGuideFontSize, CurrentStyleData.PartSizeGuideFontColor,
                    CurrentStyleData.PartSizeGuidePaddingInMili, CurrentStyleData.PartSizeGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit,
                    true,
                    CurrentStyleData.IsPartSizeGuideUseLengthBgColor, CurrentStyleData.PartSizeGuideLengthBgColor,
                    CurrentStyleData.IsPartSizeGuideUseLengthBorder, CurrentStyleData.PartSizeGuideLengthBorderColor, CurrentStyleData.PartSizeGuideLengthBorderThickness,
                    CurrentStyleData.PartSizeGuideLengthFontFamily, CurrentStyleData.PartSizeGuideLengthFontStyle, CurrentStyleData.PartSizeGuideLengthFontSize, paramColor,
                    true);
            };
        }));
    }

    /// <summary>
    /// Copies CurrentStyleData into every widget. Inputs that have focus are skipped so a refresh
    /// during typing does not overwrite the user's text. Lengths are converted from millimetres to
    /// PaddingUnit for display.
    /// </summary>
    protected override void InitComponents()
    {
        // The checkbox states come only from this method; the click handlers themselves never set
        // IsChecked.
        this.m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseBgColor;

        this.m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_PartSizeGuideBgColor;

        this.m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseBorder;

        // A focused input keeps its text. Because its onChange already wrote the live value, the
        // stored and displayed values agree until deselect.
        if (!this.m_Input_Colors_Border.isSelected)
        {
            // Appends "px" so the text parses back through onChange's suffix removal. For example,
            // 2 is shown as "2px". The false argument sets the text without running the onChange
            // handlers above.
            this.m_Input_Colors_Border.Set(CurrentStyleData.PartSizeGuideBorderThickness + "px", false);
        }

        this.m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_PartSizeGuideBorderColor;

        if (!this.m_Input_Colors_Border_Radius.isSelected)
        {
            // Shown without a suffix, matching the radius onChange handler, which parses plain
            // digits.
            this.m_Input_Colors_Border_Radius.Set(CurrentStyleData.PartSizeGuideBorderRadius.ToString() ?? "", false);
        }

        // Popup labels are written directly and are not guarded by focus, as the inputs are.
        this.m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.PartSizeGuideFontFamily;
        // Shows the FontStyle member name, the same text form the weight popup parses back with
        // Enum.Parse.
        this.m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.PartSizeGuideFontStyle.ToString();

        if (!this.m_Input_Size.isSelected)
        {
            this.m_Input_Size.Set(CurrentStyleData.PartSizeGuideFontSize.ToString() ?? "", false);
        }

        this.m_Sprite_Color.color = CurrentStyleData.PartSizeGuideFontColor;

        if (!this.m_Input_PaddingLeft.isSelected)
        {
            // Converts the left padding (x) from millimetres to PaddingUnit, the reverse of the
            // onChange conversion.
            this.m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!this.m_Input_PaddingRight.isSelected)
        {
            this.m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!this.m_Input_PaddingBottom.isSelected)
        {
            this.m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!this.m_Input_PaddingTop.isSelected)
        {
            this.m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        // Both unit popups show PaddingUnit, since padding and spacing share that one unit.
        this.m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        if (!this.m_Input_SpacingX.isSelected)
        {
            // Converts the horizontal spacing (x) from millimetres for display.
            this.m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!this.m_Input_SpacingY.isSelected)
        {
            this.m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "", false);
        }

        this.m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        // Tab 0 when the indicator flag is set and tab 1 otherwise, matching the index test in the
        // onActived handler.
        if (CurrentStyleData.IsPartSizeGuideUseLengthIndicator)
        {
            this.m_TabControl_Visible.SetActiveTab(0, false);
        }
        else
        {
            this.m_TabControl_Visible.SetActiveTab(1, false);
        }

        // The length group is filled the same way as the main group, from its own flags, colours
        // and sizes.
        this.m_Button_Length_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseLengthBgColor;
        this.m_Sprite_Length_Fill_Tile.color = CurrentStyleData.m_PartSizeGuideLengthBgColor;

        this.m_Button_Length_Border_CheckBox.IsChecked = CurrentStyleData.IsPartSizeGuideUseLengthBorder;
        if (!this.m_Input_Length_Border.isSelected)
        {
            // The "px" suffix matches the removal done by the length border onChange handler.
            this.m_Input_Length_Border.Set(CurrentStyleData.PartSizeGuideLengthBorderThickness + "px", false);
        }
        this.m_Sprite_Length_Border_Tile.color = CurrentStyleData.m_PartSizeGuideLengthBorderColor;

        this.m_PopUpRoot_Length_Typeface.valueLabel.text = CurrentStyleData.PartSizeGuideLengthFontFamily;
        this.m_PopUpRoot_Length_Weight.valueLabel.text = CurrentStyleData.PartSizeGuideLengthFontStyle.ToString();
        // Skipped while focused, for the same reason as the other inputs.
        if (!this.m_Input_Length_Size.isSelected)
        {
            this.m_Input_Length_Size.Set(CurrentStyleData.PartSizeGuideLengthFontSize.ToString() ?? "", false);
        }
        this.m_Sprite_Length.color = CurrentStyleData.PartSizeGuideLengthFontColor;
    }

    /// <summary>
    /// Only the two static Ins_StyleData subscriptions are removed. Left attached, they would keep
    /// calling InitComponents on this instance after it is discarded.
    /// </summary>
    protected override void CleanUp()
    {
        // A new callback built from the same method removes the earlier subscription, because NGUI
        // matches EventDelegate entries by target and method, not by instance.
        EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide, new EventDelegate.Callback(InitComponents));
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, new EventDelegate.Callback(InitComponents));
    }

    /// <summary>
    /// Rewrites the padding and spacing inputs and both unit labels from the stored millimetre
    /// values. Unlike InitComponents, it also overwrites inputs that have focus.
    /// </summary>
    private void OnChangeUnit()
    {
        // Converts each stored millimetre component into the current PaddingUnit. For example, x
        // of the padding vector becomes the left field's number.
        var PaddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        var PaddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        var PaddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        var PaddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);

        // Passing false writes the text without running onChange, so the displayed numbers are not
        // parsed and converted back into the vector.
        this.m_Input_PaddingLeft.Set(PaddingLeft.ToString(), false);
        this.m_Input_PaddingRight.Set(PaddingRight.ToString(), false);
        this.m_Input_PaddingBottom.Set(PaddingBottom.ToString(), false);
        this.m_Input_PaddingTop.Set(PaddingTop.ToString(), false);

        this.m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        // Converts both spacing components with the same PaddingUnit, since no separate spacing
        // unit is stored.
        var SpacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        var SpacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartSizeGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);

        this.m_Input_SpacingX.Set(SpacingX.ToString(), false);
        this.m_Input_SpacingY.Set(SpacingY.ToString(), false);

        // Set to the same PaddingUnit text as the padding label, so the two unit popups always
        // read alike.
        this.m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
    }
}
