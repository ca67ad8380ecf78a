/*
 * Builds the property panel for the parts-list box and keeps it in step with the shared style
 * object. InitEventHandlers wires every widget, and each commit goes through one wrapper call that
 * carries the whole parts-list style with one or two values swapped in. Typed inputs and colour
 * pickers first write into the style object as a preview. On focus loss or picker close they
 * restore the pre-edit value and commit the new one. InitComponents copies the style back into the
 * widgets and runs again whenever one of three static style events fires. CleanUp removes those
 * three subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Property panel for the parts-list box. Each field edits the shared style data directly while the
/// user works, for a live preview. The edit is committed through _belleMexWrapper when the field
/// loses focus or a picker closes.
/// </summary>
public class InsPageDesignPropertyPartList : Base_PageDesign_Property
{
    /// <summary>
    /// Buttons for font colour, the border and fill check boxes and colour tiles, and the visible
    /// on/off pair. The tiles open colour pickers anchored to their own widget.
    /// </summary>
    public SBButton m_Button_Color;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public SBButton m_Button_Visible_Off;
    public SBButton m_Button_Visible_On;
    /// <summary>
    /// Free-text inputs. Font offset, padding and spacing are shown in the current PaddingUnit but
    /// stored in millimetres. Border thickness carries a "px" suffix and scale a "%" suffix.
    /// </summary>
    public UIInput m_Input_Border_Radius;
    public UIInput m_Input_Colors_Border;
    public UIInput m_Input_FontOffsetX;
    public UIInput m_Input_FontOffsetY;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingTop;
    public UIInput m_Input_Scale;
    public UIInput m_Input_Size;
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    /// <summary>
    /// Drop-down lists. Each handler parses the chosen item's OriginalText: as an int for border
    /// thickness, radius and size, as an enum name for weight and the three unit lists, and as a
    /// raw string for typeface.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public SBPopupListRoot m_PopUpRoot_FontOffsetUnit;
    public SBPopupListRoot m_PopUpRoot_Size;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Unit;
    public SBPopupListRoot m_PopUpRoot_Weight;
    /// <summary>
    /// The scale slider and its label inputs. The slider's value is half of the stored part scale.
    /// </summary>
    public UISlider m_Slider_Scale;
    public UISprite m_Sprite_Color;
    public UISprite m_Sprite_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    public SBTabControl m_TabControl_Visible;
    /// <summary>
    /// Pre-edit snapshots taken when an input gains focus or a picker opens, and read back on focus
    /// loss or close. Inputs that edit the same kind of value share one field, for example font
    /// offset and spacing both use prevVector2. A snapshot is therefore valid only between one
    /// input's onSelected and its own onDeselected.
    /// </summary>
    private bool prevBoolValue;
    private float prevFloatValue;
    private int prevIntValue;
    private Vector2 prevVector2;
    private Vector4 prevVector4Value;

    protected override void InitEventHandlers()
    {
        // The handlers below capture this local, not the CurrentStyleData property. They keep
        // acting on the style object read here, even if the property later returns a different
        // one.
        Ins_StyleData currentStyleData = CurrentStyleData;
        // These are static events, so the subscriptions outlive this panel until CleanUp removes
        // them. Any change to the parts list, its style or the padding unit repaints every widget
        // through InitComponents.
        EventDelegate.Add(Ins_StyleData.onChangedPartList, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);
        // The visible on/off buttons commit at once, with no preview step. They resend every
        // current value with only the visibility flag forced to true or false.
        EventDelegate.Add(this.m_Button_Visible_On.onClick, () =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, true, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        EventDelegate.Add(this.m_Button_Visible_Off.onClick, () =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, false, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // The check box commits the negated fill flag straight away and keeps the current fill
        // colour.
        EventDelegate.Add(this.m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, !currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Opening the fill picker saves the fill flag in a field and the colour in a closure
        // local, so the close handler can put both back before committing.
        EventDelegate.Add(this.m_Button_Colors_Fill_Tile.onClick, () =>
        {
            this.prevBoolValue = currentStyleData.IsPartsListUseBgColor;
            Color prevColor = currentStyleData.PartsListBgColor;
            var bgColorPicker = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), currentStyleData.PartsListBgColor, true);
            // Every colour change writes straight into the style object for a live preview. It
            // also switches fill on, so picking a colour shows it even when fill was off.
            bgColorPicker.onColorChange = delegate (Color newColor)
            {
                currentStyleData.PartsListBgColor = newColor;
                currentStyleData.IsPartsListUseBgColor = true;
            };
            // When the picker closes, the last previewed colour is read out and the object is
            // reset to its pre-picker state. The commit then passes that colour with fill forced
            // on. It does so even if the user changed nothing, in which case the original colour
            // is committed with fill on.
            bgColorPicker.onClose = delegate
            {
                // This must be read before the restore on the next line, because the restore
                // overwrites the previewed colour.
                Color prevBgColor = currentStyleData.PartsListBgColor;
                currentStyleData.PartsListBgColor = prevColor;
                currentStyleData.IsPartsListUseBgColor = this.prevBoolValue;
                this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, true, prevBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
            };
        });
        // Toggles the border flag and commits at once, keeping the current border colour,
        // thickness and radius.
        EventDelegate.Add(this.m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, !currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Works like the fill picker above, with the border flag and border colour in place of the
        // fill ones. The close handler commits with the border forced on.
        EventDelegate.Add(this.m_Button_Colors_Border_Tile.onClick, () =>
        {
            this.prevBoolValue = currentStyleData.IsPartsListUseBorder;
            Color prevColor = currentStyleData.PartsListBorderColor;
            var borderColorPicker = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), currentStyleData.PartsListBorderColor, true);
            borderColorPicker.onColorChange = delegate (Color newColor)
            {
                currentStyleData.PartsListBorderColor = newColor;
                currentStyleData.IsPartsListUseBorder = true;
            };
            borderColorPicker.onClose = delegate
            {
                Color prevBorderColor = currentStyleData.PartsListBorderColor;
                currentStyleData.PartsListBorderColor = prevColor;
                currentStyleData.IsPartsListUseBorder = this.prevBoolValue;
                this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, true, prevBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
            };
        });
        // Choosing a thickness from the list commits it and also turns the border on. The radius
        // list below leaves the border flag as it is.
        this.m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, true, currentStyleData.PartsListBorderColor, int.Parse(item.OriginalText), currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        };
        // Live preview while typing. For example, "3px" becomes 3 after the suffix is removed.
        // Text that still fails to parse, such as "abc" or an empty field, previews as 0. Either
        // way the border is switched on for the preview.
        EventDelegate.Add(this.m_Input_Colors_Border.onChange, () =>
        {
            try
            {
                currentStyleData.PartsListBorderThickness = int.Parse(this.m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                currentStyleData.PartsListBorderThickness = 0;
            }
            currentStyleData.IsPartsListUseBorder = true;
        });
        // Snapshots both the border flag and the thickness, because the change handler alters both
        // during the preview.
        EventDelegate.Add(this.m_Input_Colors_Border.onSelected, () =>
        {
            this.prevBoolValue = currentStyleData.IsPartsListUseBorder;
            this.prevIntValue = currentStyleData.PartsListBorderThickness;
        });
        // Commit pattern used by every text input here. Read the previewed value, restore the
        // snapshot, then pass the previewed value to the wrapper. Without the restore, the wrapper
        // would receive a style object that already holds the new value. The border is forced on
        // in this commit.
        EventDelegate.Add(this.m_Input_Colors_Border.onDeselected, () =>
        {
            int borderThickness = currentStyleData.PartsListBorderThickness;
            currentStyleData.PartsListBorderThickness = this.prevIntValue;
            currentStyleData.IsPartsListUseBorder = this.prevBoolValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, true, currentStyleData.PartsListBorderColor, borderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Commits the chosen radius and leaves the border flag unchanged.
        this.m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, int.Parse(item.OriginalText), currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        };
        // Live radius preview, with no suffix handling. Text that does not parse previews as 0.
        EventDelegate.Add(this.m_Input_Border_Radius.onChange, () =>
        {
            try
            {
                currentStyleData.PartsListBorderRadius = int.Parse(this.m_Input_Border_Radius.value);
            }
            catch
            {
                currentStyleData.PartsListBorderRadius = 0;
            }
        });
        EventDelegate.Add(this.m_Input_Border_Radius.onSelected, () =>
        {
            this.prevIntValue = currentStyleData.PartsListBorderRadius;
        });
        // Same restore-then-commit order as the border thickness input, but only the radius is
        // restored and committed.
        EventDelegate.Add(this.m_Input_Border_Radius.onDeselected, () =>
        {
            int borderRadius = currentStyleData.PartsListBorderRadius;
            currentStyleData.PartsListBorderRadius = this.prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, borderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        m_Slider_Scale.Start();
        // Every slider movement commits straight away; there is no preview or snapshot for the
        // slider. The null check returns early if no style object was captured when the handlers
        // were set up.
        EventDelegate.Add(this.m_Slider_Scale.onChange, () =>
        {
            if (currentStyleData == null) { return; }

            // The slider's value is doubled to get the part scale. For example, a slider at 0.75
            // commits a scale of 1.5, and InitComponents sets the slider back to 1.5 / 2 = 0.75.
            float slidervalue = this.m_Slider_Scale.value * 2;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, slidervalue, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Unlike the other text inputs, scale commits on every parsed change rather than
        // previewing. Text that does not parse, such as "abc%", does nothing, so the stored scale
        // stays put.
        EventDelegate.Add(this.m_Input_Scale.onChange, () =>
        {
            if (currentStyleData == null) { return; }

            string value = this.m_Input_Scale.value.Trim();
            // A single trailing percent sign is optional, so "150%" and "150" are read the same
            // way.
            if (value.EndsWith("%"))
            {
                value = value.TrimEnd('%');
            }

            float scale;
            if (float.TryParse(value, out scale))
            {
                // The typed value is a percentage and is stored as a fraction: 150 becomes 1.5.
                // InitComponents shows it again as RoundToInt(1.5 * 100) = "150%".
                scale /= 100f;
                this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, scale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
            }
        });
        // Saves the scale when the input gains focus. The change handler commits during typing, so
        // this snapshot may already be out of date when focus is lost.
        EventDelegate.Add(this.m_Input_Scale.onSelected, () =>
        {
            this.prevFloatValue = currentStyleData.PartsListPartScale;
        });
        // Restores the saved scale and commits the value that was current at focus loss, matching
        // the other inputs.
        EventDelegate.Add(this.m_Input_Scale.onDeselected, () =>
        {
            float partsListPartScale = currentStyleData.PartsListPartScale;
            currentStyleData.PartsListPartScale = this.prevFloatValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, partsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // The typeface is committed as the item's raw text, with no validation.
        this.m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, item.OriginalText, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        };
        // The item text is parsed as a UnityEngine.FontStyle name. Text that does not match a
        // member makes Enum.Parse throw.
        this.m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        };
        // int.Parse throws on item text that is not a whole number, so the size list must hold
        // plain integers.
        this.m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, int.Parse(item.OriginalText), currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        };
        // Live font-size preview. Unlike the other inputs, text that does not parse keeps the
        // previous size instead of 0.
        EventDelegate.Add(this.m_Input_Size.onChange, () =>
        {
            try
            {
                currentStyleData.PartsListFontSize = int.Parse(this.m_Input_Size.value);
            }
            catch
            {
            }
        });
        // Snapshot for the font-size input, sharing prevIntValue with the border thickness and
        // radius inputs.
        EventDelegate.Add(this.m_Input_Size.onSelected, () =>
        {
            this.prevIntValue = currentStyleData.PartsListFontSize;
        });
        // Restores the pre-edit size and commits the size that was previewed while typing.
        EventDelegate.Add(this.m_Input_Size.onDeselected, () =>
        {
            int partsListFontSize = currentStyleData.PartsListFontSize;
            currentStyleData.PartsListFontSize = this.prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, partsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Font colour picker. It previews colour changes like the fill and border pickers, but has
        // no on/off flag to save or force.
        EventDelegate.Add(this.m_Button_Color.onClick, () =>
        {
            Color prevColor = currentStyleData.PartsListFontColor;
            var fontColorPicker = Ins_ColorPickerDialog.Instantiate(this.m_Button_Color.GetComponent<UIWidget>(), currentStyleData.PartsListFontColor, true);
            fontColorPicker.onColorChange = delegate (Color newColor)
            {
                currentStyleData.PartsListFontColor = newColor;
            };
            // Reads the previewed colour, restores the original, then commits the previewed
            // colour. The order matters because the restore overwrites the previewed value.
            fontColorPicker.onClose = delegate
            {
                Color partsListFontColor = currentStyleData.PartsListFontColor;
                currentStyleData.PartsListFontColor = prevColor;
                this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, partsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
            };
        });
        // Live preview of the horizontal text offset. The text is read in the current PaddingUnit
        // and converted to millimetres before storage. Text that does not parse is treated as 0
        // before conversion. The Y component of the stored vector is kept.
        EventDelegate.Add(this.m_Input_FontOffsetX.onChange, () =>
        {
            float x = 0;
            try
            {
                x = float.Parse(this.m_Input_FontOffsetX.value);
            }
            catch
            {
            }
            // Conversion runs from PaddingUnit to millimetres. InitComponents runs the reverse
            // conversion, with a final argument of 3 instead of -1, to fill the input.
            x = Ins_StyleHelper.LengthUnit.ConvertUnits(x, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListFontOffsetInMili = new Vector2(x, currentStyleData.PartsListFontOffsetInMili.y);
        });
        // The horizontal and vertical offset inputs snapshot the whole Vector2. That is why
        // restoring on focus loss also resets the other axis to its value at focus time.
        EventDelegate.Add(this.m_Input_FontOffsetX.onSelected, () =>
        {
            this.prevVector2 = currentStyleData.PartsListFontOffsetInMili;
        });
        // Commits the whole previewed offset vector after restoring the snapshot.
        EventDelegate.Add(this.m_Input_FontOffsetX.onDeselected, () =>
        {
            Vector2 partsListFontOffsetInMili = currentStyleData.PartsListFontOffsetInMili;
            currentStyleData.PartsListFontOffsetInMili = this.prevVector2;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, partsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Same as the horizontal offset, but it replaces only the Y component.
        EventDelegate.Add(this.m_Input_FontOffsetY.onChange, () =>
        {
            float y = 0;
            try
            {
                y = float.Parse(this.m_Input_FontOffsetY.value);
            }
            catch
            {
            }
            y = Ins_StyleHelper.LengthUnit.ConvertUnits(y, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListFontOffsetInMili = new Vector2(currentStyleData.PartsListFontOffsetInMili.x, y);
        });
        EventDelegate.Add(this.m_Input_FontOffsetY.onSelected, () =>
        {
            this.prevVector2 = currentStyleData.PartsListFontOffsetInMili;
        });
        EventDelegate.Add(this.m_Input_FontOffsetY.onDeselected, () =>
        {
            Vector2 partsListFontOffsetInMili = currentStyleData.PartsListFontOffsetInMili;
            currentStyleData.PartsListFontOffsetInMili = this.prevVector2;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, partsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Sets the shared PaddingUnit, the same field set by the padding and spacing unit lists.
        // Choosing a unit here therefore changes the unit shown for padding and spacing as well. A
        // name that does not match a LengthUnitT member makes Enum.Parse throw.
        this.m_PopUpRoot_FontOffsetUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
        };
        // Padding is stored as a Vector4 in millimetres, with x as left, y as right, z as bottom
        // and w as top. This input converts its text from PaddingUnit and replaces only x.
        EventDelegate.Add(this.m_Input_PaddingLeft.onChange, () =>
        {
            float x = 0;
            try
            {
                x = float.Parse(this.m_Input_PaddingLeft.value);
            }
            catch
            {
            }
            x = Ins_StyleHelper.LengthUnit.ConvertUnits(x, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // A new vector is built because Vector4 is a struct, and the property returns a copy
            // whose fields cannot be set in place.
            currentStyleData.PartsListPaddingInMili = new Vector4(x, currentStyleData.PartsListPaddingInMili.y, currentStyleData.PartsListPaddingInMili.z, currentStyleData.PartsListPaddingInMili.w);
        });
        // All four padding inputs share prevVector4Value and snapshot the whole vector. Focus loss
        // on any one of them restores all four sides to their values at focus time.
        EventDelegate.Add(this.m_Input_PaddingLeft.onSelected, () =>
        {
            this.prevVector4Value = currentStyleData.PartsListPaddingInMili;
        });
        EventDelegate.Add(this.m_Input_PaddingLeft.onDeselected, () =>
        {
            Vector4 partsListPaddingInMili = currentStyleData.PartsListPaddingInMili;
            currentStyleData.PartsListPaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, partsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Right padding is the y component.
        EventDelegate.Add(this.m_Input_PaddingRight.onChange, () =>
        {
            float x = 0;
            try
            {
                x = float.Parse(this.m_Input_PaddingRight.value);
            }
            catch
            {
            }
            x = Ins_StyleHelper.LengthUnit.ConvertUnits(x, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListPaddingInMili = new Vector4(currentStyleData.PartsListPaddingInMili.x, x, currentStyleData.PartsListPaddingInMili.z, currentStyleData.PartsListPaddingInMili.w);
        });
        EventDelegate.Add(this.m_Input_PaddingRight.onSelected, () =>
        {
            this.prevVector4Value = currentStyleData.PartsListPaddingInMili;
        });
        EventDelegate.Add(this.m_Input_PaddingRight.onDeselected, () =>
        {
            Vector4 partsListPaddingInMili = currentStyleData.PartsListPaddingInMili;
            currentStyleData.PartsListPaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, partsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Bottom padding is the z component, not the y component as the visual order might
        // suggest.
        EventDelegate.Add(this.m_Input_PaddingBottom.onChange, () =>
        {
            float z = 0;
            try
            {
                z = float.Parse(this.m_Input_PaddingBottom.value);
            }
            catch
            {
            }
            z = Ins_StyleHelper.LengthUnit.ConvertUnits(z, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListPaddingInMili = new Vector4(currentStyleData.PartsListPaddingInMili.x, currentStyleData.PartsListPaddingInMili.y, z, currentStyleData.PartsListPaddingInMili.w);
        });
        EventDelegate.Add(this.m_Input_PaddingBottom.onSelected, () =>
        {
            this.prevVector4Value = currentStyleData.PartsListPaddingInMili;
        });
        EventDelegate.Add(this.m_Input_PaddingBottom.onDeselected, () =>
        {
            Vector4 partsListPaddingInMili = currentStyleData.PartsListPaddingInMili;
            currentStyleData.PartsListPaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, partsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Top padding is the last, w, component.
        EventDelegate.Add(this.m_Input_PaddingTop.onChange, () =>
        {
            float w = 0;
            try
            {
                w = float.Parse(this.m_Input_PaddingTop.value);
            }
            catch
            {
            }
            w = Ins_StyleHelper.LengthUnit.ConvertUnits(w, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListPaddingInMili = new Vector4(currentStyleData.PartsListPaddingInMili.x, currentStyleData.PartsListPaddingInMili.y, currentStyleData.PartsListPaddingInMili.z, w);
        });
        EventDelegate.Add(this.m_Input_PaddingTop.onSelected, () =>
        {
            this.prevVector4Value = currentStyleData.PartsListPaddingInMili;
        });
        EventDelegate.Add(this.m_Input_PaddingTop.onDeselected, () =>
        {
            Vector4 partsListPaddingInMili = currentStyleData.PartsListPaddingInMili;
            currentStyleData.PartsListPaddingInMili = this.prevVector4Value;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, partsListPaddingInMili, currentStyleData.PartsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Another list bound to the same PaddingUnit field as the font-offset and spacing unit
        // lists. Any one of the three changes what all of them display.
        this.m_PopUpRoot_Unit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
        };
        // Horizontal spacing, converted from PaddingUnit to millimetres like the other length
        // inputs. It replaces the x component of the spacing vector.
        EventDelegate.Add(this.m_Input_SpacingX.onChange, () =>
        {
            float x = 0;
            try
            {
                x = float.Parse(this.m_Input_SpacingX.value);
            }
            catch
            {
            }
            x = Ins_StyleHelper.LengthUnit.ConvertUnits(x, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListSpacingInMili = new Vector2(x, currentStyleData.PartsListSpacingInMili.y);
        });
        // Spacing snapshots use prevVector2, the same field the font-offset inputs use.
        EventDelegate.Add(this.m_Input_SpacingX.onSelected, () =>
        {
            this.prevVector2 = currentStyleData.PartsListSpacingInMili;
        });
        // Restores the spacing snapshot and commits the previewed spacing vector.
        EventDelegate.Add(this.m_Input_SpacingX.onDeselected, () =>
        {
            Vector2 partsListSpacingInMili = currentStyleData.PartsListSpacingInMili;
            currentStyleData.PartsListSpacingInMili = this.prevVector2;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, partsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // Vertical spacing replaces only the y component.
        EventDelegate.Add(this.m_Input_SpacingY.onChange, () =>
        {
            float y = 0;
            try
            {
                y = float.Parse(this.m_Input_SpacingY.value);
            }
            catch
            {
            }
            y = Ins_StyleHelper.LengthUnit.ConvertUnits(y, currentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            currentStyleData.PartsListSpacingInMili = new Vector2(currentStyleData.PartsListSpacingInMili.x, y);
        });
        EventDelegate.Add(this.m_Input_SpacingY.onSelected, () =>
        {
            this.prevVector2 = currentStyleData.PartsListSpacingInMili;
        });
        EventDelegate.Add(this.m_Input_SpacingY.onDeselected, () =>
        {
            Vector2 partsListSpacingInMili = currentStyleData.PartsListSpacingInMili;
            currentStyleData.PartsListSpacingInMili = this.prevVector2;
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, partsListSpacingInMili, currentStyleData.PaddingUnit, true);
        });
        // The third list that sets the shared PaddingUnit.
        this.m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_Style_PartsList(currentStyleData, null, currentStyleData.IsVisiblePartsList, currentStyleData.IsPartsListUseBgColor, currentStyleData.PartsListBgColor, currentStyleData.IsPartsListUseBorder, currentStyleData.PartsListBorderColor, currentStyleData.PartsListBorderThickness, currentStyleData.PartsListBorderRadius, currentStyleData.PartsListPartScale, currentStyleData.PartsListFontFamily, currentStyleData.PartsListFontStyle, currentStyleData.PartsListFontSize, currentStyleData.PartsListFontColor, currentStyleData.PartsListFontOffsetInMili, currentStyleData.PartsListPaddingInMili, currentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
        };
    }

    /// <summary>
    /// Repaints every widget from the captured style object. It is called through the three static
    /// style events, so each committed change is reflected back into the panel.
    /// </summary>
    protected override void InitComponents()
    {
        Ins_StyleData currentStyleData = CurrentStyleData;
        // Tab 0 is the visible state and tab 1 the hidden state, matching the On and Off buttons.
        if (currentStyleData.IsVisiblePartsList)
        {
            this.m_TabControl_Visible.SetActiveTab(0, true);
        }
        else
        {
            this.m_TabControl_Visible.SetActiveTab(1, true);
        }

        // The tile colours read the backing fields m_partsListBgColor and m_partsListBorderColor,
        // while the font colour sprite below reads a property.
        m_Button_Colors_Fill_CheckBox.IsChecked = currentStyleData.IsPartsListUseBgColor;
        this.m_Sprite_Colors_Fill_Tile.color = currentStyleData.m_partsListBgColor;
        m_Button_Colors_Border_CheckBox.IsChecked = currentStyleData.IsPartsListUseBorder;
        // A focused input is skipped, so a repaint triggered during typing does not replace the
        // user's text. The same guard wraps each text input below.
        if (!m_Input_Colors_Border.isSelected)
        {
            this.m_Input_Colors_Border.Set(currentStyleData.PartsListBorderThickness + "px", false);
        }

        this.m_Sprite_Colors_Border_Tile.color = currentStyleData.m_partsListBorderColor;
        if (!this.m_Input_Border_Radius.isSelected)
        {
            this.m_Input_Border_Radius.Set(currentStyleData.PartsListBorderRadius + "", false);
        }

        // The slider is always updated, whatever its focus state, with half the stored scale. A
        // scale of 1 puts the slider at 0.5.
        this.m_Slider_Scale.Set(currentStyleData.PartsListPartScale / 2f, false);
        if (!this.m_Input_Scale.isSelected)
        {
            // The scale is shown as a rounded whole percentage. For example, 0.456 appears as
            // "46%".
            this.m_Input_Scale.Set(Mathf.RoundToInt(currentStyleData.PartsListPartScale * 100) + "%", false);
        }

        this.m_PopUpRoot_Typeface.valueLabel.text = currentStyleData.PartsListFontFamily;
        this.m_PopUpRoot_Weight.valueLabel.text = currentStyleData.PartsListFontStyle.ToString();
        if (!this.m_Input_Size.isSelected)
        {
            this.m_Input_Size.Set(currentStyleData.PartsListFontSize + "", false);
        }

        this.m_Sprite_Color.color = currentStyleData.PartsListFontColor;
        // Offset, padding and spacing are stored in millimetres and converted to the current
        // PaddingUnit for display. The same unit is used on input, so a typed value reads back as
        // it was entered, within the conversion's rounding.
        if (!this.m_Input_FontOffsetX.isSelected)
        {
            this.m_Input_FontOffsetX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListFontOffsetInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        if (!this.m_Input_FontOffsetY.isSelected)
        {
            this.m_Input_FontOffsetY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListFontOffsetInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        // All three unit labels show the same PaddingUnit value.
        this.m_PopUpRoot_FontOffsetUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();
        // The padding inputs map left, right, bottom and top to the x, y, z and w components,
        // matching the change handlers.
        if (!this.m_Input_PaddingLeft.isSelected)
        {
            this.m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        if (!this.m_Input_PaddingRight.isSelected)
        {
            this.m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        if (!this.m_Input_PaddingBottom.isSelected)
        {
            this.m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        if (!this.m_Input_PaddingTop.isSelected)
        {
            this.m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        // Shows the shared unit again on the padding unit list.
        this.m_PopUpRoot_Unit.valueLabel.text = currentStyleData.PaddingUnit.ToString();
        if (!this.m_Input_SpacingX.isSelected)
        {
            this.m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        if (!this.m_Input_SpacingY.isSelected)
        {
            this.m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(currentStyleData.PartsListSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, currentStyleData.PaddingUnit, 3) + "", false);
        }

        // Shows the shared unit on the spacing unit list as well.
        this.m_PopUpRoot_SpacingUnit.valueLabel.text = currentStyleData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Undoes the three static subscriptions made at the start of InitEventHandlers. Without this,
    /// the static events would keep calling InitComponents on this panel after it is gone. The
    /// widget handlers are not removed here.
    /// </summary>
    protected override void CleanUp()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPartList, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
    }
}
