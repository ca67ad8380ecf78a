/*
 * Keeps an inspector panel for a step's parts list in step with the step item selected in the page
 * view, and turns each widget edit into one call on _belleMexWrapper.
 * HandleOnSelectingComponentChanged binds _currentStepItemData and subscribes InitComponents to
 * its change events. InitComponents then copies the data back into the widgets. Text inputs save
 * the old values into the prev fields on select, write parsed values straight into the step data
 * while typing, and on deselect put the saved values back and send the typed value. The color
 * pickers follow the same order between opening and closing, while popups, checkboxes and the
 * slider send at once.
 */
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Inspector for a step's parts list. Edits go through _belleMexWrapper, which always receives the
/// whole set of parts-list values with one of them replaced.
/// </summary>
public class Ins_PageDesign_Properties_PartsList : Base_PageDesign_Property
{
    /// <summary>
    /// Step item the panel is bound to, read and written by every handler below. Only this step's
    /// data events are subscribed to InitComponents. It is null until a parts-list selection with
    /// step data has been seen.
    /// </summary>
    private Ins_StepItemData _currentStepItemData = null;

    /// <summary>
    /// Values saved when a text input gains focus and put back on the step data when it loses
    /// focus. prevUseGlobal is shared by every input, prevVector2 by the font offset and spacing
    /// inputs, and prevVector4 by the four padding inputs. A saved value is only meaningful between
    /// the select and the deselect of one field.
    /// </summary>
    private bool prevUseGlobal;
    private bool prevUseBorder;
    private int prevBorderThickness;
    private int prevBorderRadius;
    /// <summary>
    /// Part scale as a factor, not a percent: a saved 1.5 is what m_Input_Scale shows as 150%.
    /// </summary>
    private float prevScale;
    private int prevFontSize;
    private Vector2 prevVector2;
    private Vector4 prevVector4;

    /// <summary>
    /// Opens the per-part thumbnail angle window through HandleOnClickButton_ThumbnailAngle.
    /// </summary>
    public SBButton Button_ThumbnailAngle;

    /// <summary>
    /// Widgets are wired in InitEventHandlers and filled in InitComponents. The three unit popups
    /// (FontOffsetUnit, Unit, SpacingUnit) all show and set the single PaddingUnit value of the
    /// step.
    /// </summary>
    public SBButton m_Button_Color;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;
    public UIFlow m_Flow;
    public UIInput m_Input_Border_Radius;
    /// <summary>
    /// Border thickness text field, shown with a px suffix that its onChange parser strips again.
    /// </summary>
    public UIInput m_Input_Colors_Border;
    public UIInput m_Input_FontOffsetX;
    public UIInput m_Input_FontOffsetY;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Part scale typed as a percent, while the step data stores a factor.
    /// </summary>
    public UIInput m_Input_Scale;
    public UIInput m_Input_Size;
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public SBPopupListRoot m_PopUpRoot_FontOffsetUnit;
    public SBPopupListRoot m_PopUpRoot_Size;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Unit;
    public SBPopupListRoot m_PopUpRoot_Weight;
    public UIScrollView m_ScrollView;
    /// <summary>
    /// Holds half the part scale, so the slider position and the scale differ by a factor of two.
    /// </summary>
    public UISlider m_Slider_Scale;
    public UISprite m_Sprite_Color;
    public UISprite m_Sprite_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Binds the current selection before base.Start runs, then lays the panel out once.
    /// </summary>
    public override void Start()
    {
        HandleOnSelectingComponentChanged();
        base.Start();

        // Lays out the content after the first binding may have filled the widgets.
        Reposition();
    }

    /// <summary>
    /// Wires every widget to the step data. Each wrapper call lists the sixteen parts-list values
    /// in the same fixed order after the step data, so adding a setting means editing every call at
    /// the same position. Per-field edits all pass newUseGlobalStyle false, so any edit detaches
    /// the step from the global style.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // Static event on the page view; CleanUp removes this handler again.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

        // Sends the current values with newUseGlobalStyle true. Every per-field edit
        // below passes false.
        EventDelegate.Add(m_Button_Revert.onClick, delegate
        {
            // Enabled only while the step does not use the global style; see InitComponents.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: true,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Pushes this step's parts-list values into the shared style data, so other steps that
        // follow the style can pick them up. Like Revert, it is enabled only while the step has
        // its own values.
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, delegate
        {
            // CurrentStyleData comes from the base class and is read once per click.
            Ins_StyleData currentStyleData = CurrentStyleData;
            // Sends newVisible true together with the step's current values, and uses undo like
            // the per-step edits.
            _belleMexWrapper.Ins_PageDesign_Style_PartsList(
                styleData: currentStyleData,
                stepData: _currentStepItemData,
                newVisible: true,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Any change to the style's parts list, its style or the padding unit refills the widgets
        // from _currentStepItemData. These three static subscriptions are removed in CleanUp.
        EventDelegate.Add(Ins_StyleData.onChangedPartList, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, InitComponents);

        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // Flips the fill flag: a step with the background on sends false, and one with it off
        // sends true. The other fifteen values are sent as they are.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                !_currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Fill color tile. Picks are previewed live on the step data, and one change is committed
        // when the dialog closes.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate
        {
            // Saved before anything changes, so onClose can put the step back to how it was when
            // the dialog opened.
            Color prevBgColor = _currentStepItemData.PartsListBgColor;
            bool prevUseBG = _currentStepItemData.IsPartsListUseBackground;
            bool prevUseGlobalStyle = _currentStepItemData.IsPartsListUseGlobalStyle;
            // Turns the fill on for the preview, so a picked color is visible even when the
            // background was off.
            _currentStepItemData.IsPartsListUseBackground = true;
            // The dialog opens at the tile's widget, starting from the current fill color, with
            // alpha editing allowed.
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), _currentStepItemData.PartsListBgColor, useAlpha: true);
            // Each pick is written straight onto the step data for the live preview, without going
            // through the wrapper and without undo.
            dialog.onColorChange = delegate (Color newColor)
            {
                // The flag is set again on every pick, so the preview stays filled even if
                // something cleared it while the dialog was open.
                _currentStepItemData.PartsListBgColor = newColor;
                _currentStepItemData.IsPartsListUseBackground = true;
            };
            dialog.onClose = delegate
            {
                // Reads the last picked color before the restore below overwrites it.
                Color color = _currentStepItemData.PartsListBgColor;
                // Restoring first means the wrapper call starts from the state before the dialog
                // and receives the new color and the fill-on flag only as arguments. Closing
                // always commits, even when no color was picked; in that case the color sent is
                // the one the dialog opened with.
                _currentStepItemData.PartsListBgColor = prevBgColor;
                _currentStepItemData.IsPartsListUseBackground = prevUseBG;
                _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobalStyle;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                newUseBGColor: true,
                color,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
            };
        });

        // Flips the border flag, the same way the fill checkbox flips the background flag.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                !_currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Border color tile. It uses the same open, preview, restore and commit order as the fill
        // tile, with the border flag forced on in place of the fill flag.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate
        {
            Color prevBorderColor = _currentStepItemData.PartsListBorderColor;
            bool prevUseBorderFlag = _currentStepItemData.IsPartsListUseBorder;
            bool prevUseGlobalStyle = _currentStepItemData.IsPartsListUseGlobalStyle;
            _currentStepItemData.IsPartsListUseBorder = true;
            // Opens from the current border color with alpha allowed; the border flag was already
            // set on the line above, so the first preview shows a border.
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentStepItemData.PartsListBorderColor, useAlpha: true);
            dialog.onColorChange = delegate (Color newColor)
            {
                _currentStepItemData.PartsListBorderColor = newColor;
                _currentStepItemData.IsPartsListUseBorder = true;
            };
            dialog.onClose = delegate
            {
                // The picked color is read first, because the three restores below would otherwise
                // lose it.
                Color pickedBorderColor = _currentStepItemData.PartsListBorderColor;
                _currentStepItemData.PartsListBorderColor = prevBorderColor;
                _currentStepItemData.IsPartsListUseBorder = prevUseBorderFlag;
                _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobalStyle;
                // Sends newUseBorder true with the picked color, so choosing a border color also
                // switches the border on.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                newUseBorder: true,
                pickedBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
            };
        });

        // Choosing a thickness from the list also switches the border on through newUseBorder
        // true. The item text must parse as an int, or int.Parse throws.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                newUseBorder: true,
                _currentStepItemData.PartsListBorderColor,
                int.Parse(item.OriginalText),
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        };

        // Live preview while a thickness is typed. The isSelected check ignores onChange calls
        // that arrive while the field does not have focus.
        EventDelegate.Add(m_Input_Colors_Border.onChange, delegate
        {
            if (!m_Input_Colors_Border.isSelected)
            {
                return;
            }
            try
            {
                // Accepts an optional px suffix, so "3px" and "3 px" both become 3. For "3 px",
                // the suffix is cut to leave "3 " and the second Trim leaves "3".
                string borderText = m_Input_Colors_Border.value.Trim();
                if (borderText.EndsWith("px"))
                {
                    borderText = borderText.Substring(0, borderText.Length - 2).Trim();
                }
                // Writes the step data directly, without the wrapper; the value is only sent on
                // deselect.
                _currentStepItemData.PartsListBorderThickness = int.Parse(borderText);
            }
            catch
            {
                // Any text that does not parse, such as an empty field or "abc", ends up here and
                // previews a thickness of 0.
                _currentStepItemData.PartsListBorderThickness = 0;
            }
            // Typing a thickness also previews the border as on, matching the true sent on
            // deselect.
            _currentStepItemData.IsPartsListUseBorder = true;
        });

        // Saves the border flag, thickness and global-style flag as they are when the field gains
        // focus.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate
        {
            prevUseBorder = _currentStepItemData.IsPartsListUseBorder;
            prevBorderThickness = _currentStepItemData.PartsListBorderThickness;
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
        });

        // Commit for the thickness field. It runs on every deselect, so leaving the field without
        // typing sends the current thickness again as one more undo step.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate
        {
            // Keeps the typed thickness before the saved value replaces it on the step.
            int orgBorderThickness = _currentStepItemData.PartsListBorderThickness;
            _currentStepItemData.PartsListBorderThickness = prevBorderThickness;
            _currentStepItemData.IsPartsListUseBorder = prevUseBorder;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            // With the saved state back in place, the typed thickness travels only as an argument,
            // together with newUseBorder true.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                newUseBorder: true,
                _currentStepItemData.PartsListBorderColor,
                orgBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Radius from the list. Unlike the thickness list, this leaves the border flag as it is;
        // the text must parse as an int.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                int.Parse(item.OriginalText),
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        };

        // Radius text must be a bare integer: "4" gives 4, while "4px", "4.5" or an empty field
        // throw and preview 0. InitComponents shows the radius without a suffix to match.
        EventDelegate.Add(m_Input_Border_Radius.onChange, delegate
        {
            if (!m_Input_Border_Radius.isSelected)
            {
                return;
            }
            try
            {
                _currentStepItemData.PartsListBorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                _currentStepItemData.PartsListBorderRadius = 0;
            }
        });

        // Saves the radius and global-style flag, the same as the thickness field but without the
        // border flag.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, delegate
        {
            prevBorderRadius = _currentStepItemData.PartsListBorderRadius;
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
        });

        // Commit for the radius field, in the same keep, restore and send order as the thickness
        // commit.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, delegate
        {
            int orgBorderRadius = _currentStepItemData.PartsListBorderRadius;
            _currentStepItemData.PartsListBorderRadius = prevBorderRadius;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                orgBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // The slider value is half the part scale: a position of 0.5 means scale 1.0 (100%), and
        // 0.75 means 1.5. InitComponents sets the slider to scale / 2 to match.
        EventDelegate.Add(m_Slider_Scale.onChange, delegate
        {
            // Guards the case where the slider fires before any step data is bound.
            if (_currentStepItemData == null)
            {
                return;
            }
            // Skips the call when the value already matches, for example scale 1.0 with the slider
            // at 0.5. Otherwise every change sends its own wrapper call with undo, without the
            // save and restore used by the text fields.
            if (m_Slider_Scale.value * 2f != _currentStepItemData.PartsListPartScale)
            {
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                    _currentStepItemData,
                    newUseGlobalStyle: false,
                    _currentStepItemData.IsPartsListUseBackground,
                    _currentStepItemData.PartsListBgColor,
                    _currentStepItemData.IsPartsListUseBorder,
                    _currentStepItemData.PartsListBorderColor,
                    _currentStepItemData.PartsListBorderThickness,
                    _currentStepItemData.PartsListBorderRadius,
                    m_Slider_Scale.value * 2f,
                    _currentStepItemData.PartsListFontFamily,
                    _currentStepItemData.PartsListFontStyle,
                    _currentStepItemData.PartsListFontSize,
                    _currentStepItemData.PartsListFontColor,
                    _currentStepItemData.PartsListFontOffsetInMili,
                    _currentStepItemData.PartsListPaddingInMili,
                    _currentStepItemData.PartsListSpacingInMili,
                    _currentStepItemData.PaddingUnit,
                    useUndo: true);
            }
        });

        // Live preview of a scale typed as a percent.
        EventDelegate.Add(m_Input_Scale.onChange, delegate
        {
            if (!m_Input_Scale.isSelected)
            {
                return;
            }
            // "150%" and "150" both give 1.5 after the division below. Text that TryParse rejects
            // leaves the previewed scale unchanged instead of setting it to zero.
            string scaleText = m_Input_Scale.value.Trim();
            if (scaleText.EndsWith("%"))
            {
                scaleText = scaleText.TrimEnd('%');
            }
            if (float.TryParse(scaleText, out float result))
            {
                // Capped at 10, which is 1000%: "1200%" gives min(12, 10) = 10. Only this upper
                // bound is applied here.
                _currentStepItemData.PartsListPartScale = Mathf.Min(result / 100f, 10f);
            }
        });

        // Saves the scale and global-style flag for the deselect handler.
        EventDelegate.Add(m_Input_Scale.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevScale = _currentStepItemData.PartsListPartScale;
        });

        // Commit for the scale field: it keeps the typed factor, puts the saved one back and sends
        // the typed factor.
        EventDelegate.Add(m_Input_Scale.onDeselected, delegate
        {
            float orgScale = _currentStepItemData.PartsListPartScale;
            _currentStepItemData.PartsListPartScale = prevScale;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                orgScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // The font family is the menu item's text, passed on unchanged; InitComponents shows the
        // family name as the popup label.
        m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                item.OriginalText,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        };

        // The item text must be a UnityEngine.FontStyle name, such as Bold, or Enum.Parse throws.
        // InitComponents shows the style through ToString, so the label uses the same form as the
        // menu text.
        m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        };

        // Font size from the list; the item text must parse as an int.
        m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                int.Parse(item.OriginalText),
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        };

        // Live preview of a typed font size. It is applied only while the field has focus and only
        // when the text parses as an int; otherwise the last valid size stays on the step.
        EventDelegate.Add(m_Input_Size.onChange, delegate
        {
            if (!m_Input_Size.isSelected)
            {
                return;
            }

            if (int.TryParse(m_Input_Size.value, out int fontSize))
            {
                _currentStepItemData.PartsListFontSize = fontSize;
            }
        });

        // Saves the font size and global-style flag for the deselect handler.
        EventDelegate.Add(m_Input_Size.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevFontSize = _currentStepItemData.PartsListFontSize;
        });

        // Commit for the font size field, in the same keep, restore and send order as the other
        // text fields.
        EventDelegate.Add(m_Input_Size.onDeselected, delegate
        {
            int fontSize = _currentStepItemData.PartsListFontSize;
            _currentStepItemData.PartsListFontSize = prevFontSize;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                fontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Font color tile. Unlike the fill and border tiles, it has no on/off flag to force, so
        // only the color and the global-style flag are saved and put back.
        EventDelegate.Add(m_Button_Color.onClick, delegate
        {
            Color prevFontColor = _currentStepItemData.PartsListFontColor;
            bool prevUseStyleData2 = _currentStepItemData.IsPartsListUseGlobalStyle;
            // The dialog opens from the current font color with alpha allowed; each pick is
            // previewed on the step data until the dialog closes.
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), _currentStepItemData.PartsListFontColor, useAlpha: true);
            dialog.onColorChange = delegate (Color newColor)
            {
                _currentStepItemData.PartsListFontColor = newColor;
            };
            dialog.onClose = delegate
            {
                // Read before the restore, which puts back the color the step had when the dialog
                // opened.
                Color pickedFontColor = _currentStepItemData.PartsListFontColor;
                _currentStepItemData.IsPartsListUseGlobalStyle = prevUseStyleData2;
                _currentStepItemData.PartsListFontColor = prevFontColor;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(_currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                pickedFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
            };
        });

        // Font offset X is typed in the display unit (PaddingUnit) and stored in millimeters. Text
        // that fails float.Parse leaves 0, so bad text previews an offset of 0 converted to
        // millimeters. This handler has no isSelected check and acts on every onChange the input
        // raises.
        EventDelegate.Add(m_Input_FontOffsetX.onChange, delegate
        {
            float fontOffsetX = 0f;
            try
            {
                fontOffsetX = float.Parse(m_Input_FontOffsetX.value);
            }
            catch
            {
            }

            // Converts from PaddingUnit to millimeters; InitComponents converts the stored value
            // back the other way for display.
            fontOffsetX = Ins_StyleHelper.LengthUnit.ConvertUnits(fontOffsetX, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Only x is replaced, and y is copied from the current offset.
            _currentStepItemData.PartsListFontOffsetInMili = new Vector2(fontOffsetX, _currentStepItemData.PartsListFontOffsetInMili.y);
        });

        // Saves the whole offset vector, so the deselect handler puts back both x and y.
        EventDelegate.Add(m_Input_FontOffsetX.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = _currentStepItemData.PartsListFontOffsetInMili;
        });

        // Commit for offset X: the whole typed vector is sent, and the saved vector goes back on
        // the step first.
        EventDelegate.Add(m_Input_FontOffsetX.onDeselected, delegate
        {
            Vector2 fontOffsetInMili = _currentStepItemData.PartsListFontOffsetInMili;
            _currentStepItemData.PartsListFontOffsetInMili = prevVector2;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                fontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Works like the X handler, for the y component of the offset.
        EventDelegate.Add(m_Input_FontOffsetY.onChange, delegate
        {
            float fontOffsetY = 0f;
            try
            {
                fontOffsetY = float.Parse(m_Input_FontOffsetY.value);
            }
            catch
            {
            }

            fontOffsetY = Ins_StyleHelper.LengthUnit.ConvertUnits(fontOffsetY, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            _currentStepItemData.PartsListFontOffsetInMili = new Vector2(_currentStepItemData.PartsListFontOffsetInMili.x, fontOffsetY);
        });

        // Saves the same prevVector2 as the X field and the spacing fields, replacing any earlier
        // value they left there.
        EventDelegate.Add(m_Input_FontOffsetY.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = _currentStepItemData.PartsListFontOffsetInMili;
        });
        // Commit for offset Y, which sends the whole offset vector like the X commit.
        EventDelegate.Add(m_Input_FontOffsetY.onDeselected, delegate
        {
            Vector2 fontOffsetInMili = _currentStepItemData.PartsListFontOffsetInMili;
            _currentStepItemData.PartsListFontOffsetInMili = prevVector2;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                fontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Sets the shared unit. Offsets, padding and spacing are passed on in millimeters
        // unchanged, so the distances stay the same and only the numbers shown after
        // InitComponents change. The item text must be a LengthUnitT name, or Enum.Parse throws.
        m_PopUpRoot_FontOffsetUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                useUndo: true);
        };

        // Padding left is typed in PaddingUnit and stored in millimeters in component x. Text that
        // does not parse leaves 0.
        EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate
        {
            float paddingLeft = 0f;
            try
            {
                paddingLeft = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {
            }

            paddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingLeft, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // The padding vector is laid out as x = left, y = right, z = bottom, w = top; the four
            // handlers and InitComponents all use this order.
            _currentStepItemData.PartsListPaddingInMili = new Vector4(paddingLeft, _currentStepItemData.PartsListPaddingInMili.y, _currentStepItemData.PartsListPaddingInMili.z, _currentStepItemData.PartsListPaddingInMili.w);
        });

        // Saves the whole padding vector, so a deselect restores all four sides and not just the
        // edited one.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = _currentStepItemData.PartsListPaddingInMili;
        });

        // Commit for left padding: the typed vector is sent after the saved one is back on the
        // step.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate
        {
            Vector4 partsListPaddingInMili = _currentStepItemData.PartsListPaddingInMili;
            _currentStepItemData.PartsListPaddingInMili = prevVector4;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                partsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Padding right, typed in PaddingUnit and stored in millimeters in component y.
        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate
        {
            float paddingRight = 0f;
            try
            {
                 paddingRight = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {
            }

            paddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingRight, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Keeps x, z and w and replaces only y.
            _currentStepItemData.PartsListPaddingInMili = new Vector4(_currentStepItemData.PartsListPaddingInMili.x, paddingRight, _currentStepItemData.PartsListPaddingInMili.z, _currentStepItemData.PartsListPaddingInMili.w);
        });

        // Saves the padding vector into prevVector4, which the other padding fields share.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = _currentStepItemData.PartsListPaddingInMili;
        });

        // Commit for right padding, in the same order as the left padding commit.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate
        {
            Vector4 partsListPaddingInMili = _currentStepItemData.PartsListPaddingInMili;
            _currentStepItemData.PartsListPaddingInMili = prevVector4;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                partsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Padding bottom, typed in PaddingUnit and stored in millimeters in component z.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate
        {
            float paddingBottom = 0f;
            try
            {
                paddingBottom = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {
            }
            paddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingBottom, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Keeps x, y and w and replaces only z.
            _currentStepItemData.PartsListPaddingInMili = new Vector4(_currentStepItemData.PartsListPaddingInMili.x, _currentStepItemData.PartsListPaddingInMili.y, paddingBottom, _currentStepItemData.PartsListPaddingInMili.w);
        });

        // Saves the padding vector for the bottom field's deselect.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = _currentStepItemData.PartsListPaddingInMili;
        });

        // Commit for bottom padding.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate
        {
            Vector4 partsListPaddingInMili = _currentStepItemData.PartsListPaddingInMili;
            _currentStepItemData.PartsListPaddingInMili = prevVector4;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                partsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Padding top, typed in PaddingUnit and stored in millimeters in component w.
        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate
        {
            float paddingTop = 0f;
            try
            {
                paddingTop = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {
            }

            paddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingTop, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Keeps x, y and z and replaces only w.
            _currentStepItemData.PartsListPaddingInMili = new Vector4(_currentStepItemData.PartsListPaddingInMili.x, _currentStepItemData.PartsListPaddingInMili.y, _currentStepItemData.PartsListPaddingInMili.z, paddingTop);
        });

        // Saves the padding vector for the top field's deselect.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = _currentStepItemData.PartsListPaddingInMili;
        });

        // Commit for top padding.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate
        {
            Vector4 partsListPaddingInMili = _currentStepItemData.PartsListPaddingInMili;
            _currentStepItemData.PartsListPaddingInMili = prevVector4;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                partsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Writes the same PaddingUnit as the font offset popup, so the three unit labels change
        // together.
        m_PopUpRoot_Unit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                useUndo: true);
        };

        // Spacing x, typed in PaddingUnit and stored in millimeters in component x of the spacing
        // vector. Text that does not parse leaves 0.
        EventDelegate.Add(m_Input_SpacingX.onChange, delegate
        {
            float spacingX = 0f;
            try
            {
                spacingX = float.Parse(m_Input_SpacingX.value);
            }
            catch
            {
            }
            spacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(spacingX, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Keeps the stored y and replaces only x.
            _currentStepItemData.PartsListSpacingInMili = new Vector2(spacingX, _currentStepItemData.PartsListSpacingInMili.y);
        });

        // prevVector2 is also used by the font offset inputs; this replaces any value they saved
        // there.
        EventDelegate.Add(m_Input_SpacingX.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = _currentStepItemData.PartsListSpacingInMili;
        });

        // Commit for spacing x: it keeps the typed vector, puts the saved one back and sends the
        // typed vector.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate
        {
            Vector2 partsListSpacingInMili = _currentStepItemData.PartsListSpacingInMili;
            _currentStepItemData.PartsListSpacingInMili = prevVector2;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                partsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // Spacing y, typed in PaddingUnit and stored in millimeters in component y of the spacing
        // vector.
        EventDelegate.Add(m_Input_SpacingY.onChange, delegate
        {
            float spacingY = 0f;
            try
            {
                spacingY = float.Parse(m_Input_SpacingY.value);
            }
            catch
            {
            }
            spacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(spacingY, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Keeps the stored x and replaces only y.
            _currentStepItemData.PartsListSpacingInMili = new Vector2(_currentStepItemData.PartsListSpacingInMili.x, spacingY);
        });

        // Saves the spacing vector for the y field's deselect.
        EventDelegate.Add(m_Input_SpacingY.onSelected, delegate
        {
            prevUseGlobal = _currentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = _currentStepItemData.PartsListSpacingInMili;
        });

        // Commit for spacing y.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate
        {
            Vector2 partsListSpacingInMili = _currentStepItemData.PartsListSpacingInMili;
            _currentStepItemData.PartsListSpacingInMili = prevVector2;
            _currentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                partsListSpacingInMili,
                _currentStepItemData.PaddingUnit,
                useUndo: true);
        });

        // The third popup that writes PaddingUnit; it has the same effect as the other two.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartsList(
                _currentStepItemData,
                newUseGlobalStyle: false,
                _currentStepItemData.IsPartsListUseBackground,
                _currentStepItemData.PartsListBgColor,
                _currentStepItemData.IsPartsListUseBorder,
                _currentStepItemData.PartsListBorderColor,
                _currentStepItemData.PartsListBorderThickness,
                _currentStepItemData.PartsListBorderRadius,
                _currentStepItemData.PartsListPartScale,
                _currentStepItemData.PartsListFontFamily,
                _currentStepItemData.PartsListFontStyle,
                _currentStepItemData.PartsListFontSize,
                _currentStepItemData.PartsListFontColor,
                _currentStepItemData.PartsListFontOffsetInMili,
                _currentStepItemData.PartsListPaddingInMili,
                _currentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                useUndo: true);
        };

        // The thumbnail angle button is the one handler here that does not go through
        // _belleMexWrapper.
        EventDelegate.Add(Button_ThumbnailAngle.onClick, HandleOnClickButton_ThumbnailAngle);
    }

    /// <summary>
    /// Opens the thumbnail angle window for the parts of the selected step. On save it stores the
    /// angles and clears cached renders of those parts. The parts come from the page view's
    /// selection, while the change notice goes to _currentStepItemData.
    /// </summary>
    private void HandleOnClickButton_ThumbnailAngle()
    {
        // Copying into a new list lets RemoveAll below filter without changing the step's own
        // PartList.
        List<LDrawPart> partsList = new List<LDrawPart>(Ins_PageDesign_PageView.Current.SelectingStepItemMeta.PartList);
        // Parts without a model, and parts whose model is a user-level submodel, are left out of
        // the window and of the later cache clearing.
        partsList.RemoveAll(part => part.Model == null || part.Model.IsUserLevelSubModel);

        // The PartInfo list is built from the filtered parts and is handed both to the window and,
        // on save, back to the service.
        List<PartInfo> partInfoList = PartInfoService.Instance.GetCustomPreviewAngleListFromLDrawPartsList(partsList);

        PartsThumbnailAngleSettingWindow window = PartsThumbnailAngleSettingWindow.Instantiate(partInfoList, ModelLibrary.Instance);
        // Nothing is stored until the window raises onClickSave.
        window.onClickSave += () =>
        {
            // The same list that was handed to the window is stored here, so the angles are read
            // from its entries at save time.
            PartInfoService.Instance.SetCustomPreviewAngle(partInfoList);
            foreach (LDrawPart part in partsList)
            {
                // Clears the cached texture of each part shown in the window; parts filtered out
                // above keep theirs.
                RenderTextureGenerator.ClearTextureCache(part);
            }
            // Notified after the caches are cleared, so anything it triggers does not run before
            // the old textures are dropped.
            _currentStepItemData.NotifyPartListDataChanged();
        };
    }

    /// <summary>
    /// Copies every parts-list value from _currentStepItemData into the widgets. It runs on
    /// selection change and on the subscribed style and step events. The NGUI Set calls pass false
    /// for notify, so filling the widgets does not raise their own onChange handlers.
    /// </summary>
    protected override void InitComponents()
    {
        // With nothing bound, the widgets keep whatever they last showed.
        if (_currentStepItemData == null)
        {
            return;
        }
        // Revert and Update Global are enabled only while the step does not use the global style.
        if (!_currentStepItemData.IsPartsListUseGlobalStyle)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }
        // Checkboxes and color tiles have no focus, so they are always refreshed.
        m_Button_Colors_Fill_CheckBox.IsChecked = _currentStepItemData.IsPartsListUseBackground;
        m_Sprite_Colors_Fill_Tile.color = _currentStepItemData.PartsListBgColor;
        m_Button_Colors_Border_CheckBox.IsChecked = _currentStepItemData.IsPartsListUseBorder;

        // Inputs are rewritten only when they do not have focus, so a refresh that arrives while
        // the user is typing does not replace the text. The thickness is shown with a px suffix,
        // which the onChange parser strips.
        if (!m_Input_Colors_Border.isSelected)
        {
            m_Input_Colors_Border.Set(_currentStepItemData.PartsListBorderThickness.ToString() + "px", false);
        }
        m_Sprite_Colors_Border_Tile.color = _currentStepItemData.PartsListBorderColor;

        if (!m_Input_Border_Radius.isSelected)
        {
            // The radius is shown as a bare number, matching the int.Parse in its handler.
            m_Input_Border_Radius.Set(_currentStepItemData.PartsListBorderRadius.ToString() ?? "", false);
        }
        // The slider holds half the scale, so scale 1.5 sets 0.75. The slider has no focus check.
        m_Slider_Scale.Set(_currentStepItemData.PartsListPartScale / 2f, false);
        if (!m_Input_Scale.isSelected)
        {
            // Shown as a rounded percent: scale 1.234 gives RoundToInt(123.4) = 123 and shows
            // "123%".
            m_Input_Scale.Set(Mathf.RoundToInt(_currentStepItemData.PartsListPartScale * 100f).ToString() + "%", false);
        }
        m_PopUpRoot_Typeface.valueLabel.text = _currentStepItemData.PartsListFontFamily;
        // Shows the FontStyle name, the same form the weight popup parses.
        m_PopUpRoot_Weight.valueLabel.text = _currentStepItemData.PartsListFontStyle.ToString();
        if (!m_Input_Size.isSelected)
        {
            m_Input_Size.Set(_currentStepItemData.PartsListFontSize.ToString() ?? "", false);
        }
        // The font color tile is refreshed without a focus check, like the fill and border tiles.
        m_Sprite_Color.color = _currentStepItemData.PartsListFontColor;
        // Offsets, padding and spacing are stored in millimeters and converted to PaddingUnit for
        // display; their handlers convert typed text back.
        if (!m_Input_FontOffsetX.isSelected)
        {
            m_Input_FontOffsetX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListFontOffsetInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        if (!m_Input_FontOffsetY.isSelected)
        {
            m_Input_FontOffsetY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListFontOffsetInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        // All three unit labels show the same PaddingUnit.
        m_PopUpRoot_FontOffsetUnit.valueLabel.text = _currentStepItemData.PaddingUnit.ToString();
        // Padding components x, y, z and w fill left, right, bottom and top in that order.
        if (!m_Input_PaddingLeft.isSelected)
        {
            m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        if (!m_Input_PaddingRight.isSelected)
        {
            m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        if (!m_Input_PaddingBottom.isSelected)
        {
            m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        if (!m_Input_PaddingTop.isSelected)
        {
            m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        m_PopUpRoot_Unit.valueLabel.text = _currentStepItemData.PaddingUnit.ToString();
        if (!m_Input_SpacingX.isSelected)
        {
            m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        if (!m_Input_SpacingY.isSelected)
        {
            m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.PartsListSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString() ?? "", false);
        }
        m_PopUpRoot_SpacingUnit.valueLabel.text = _currentStepItemData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Removes the handlers this panel put on the static style and page-view events and on the
    /// bound step's data events, so those events no longer call into it.
    /// </summary>
    protected override void CleanUp()
    {
        // These mirror the three static subscriptions in InitEventHandlers.
        EventDelegate.Remove(Ins_StyleData.onChangedPartList, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, InitComponents);

        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        Ins_PageDesign_PageView.OnSelectingComponentChanged  -= HandleOnSelectingComponentChanged;

        // Null when no parts-list step was ever bound.
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onPartListDataChanged -= InitComponents;
            _currentStepItemData.onPartListStyleDataChanged -= InitComponents;
        }
    }

    /// <summary>
    /// Called from Start and after each new binding, when the filled widgets may have changed the
    /// content size.
    /// </summary>
    private void Reposition()
    {
        // The flow is laid out first, so the scroll view resets against the new layout.
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Rebinds the panel when the page view's selection changes. It returns early and keeps the
    /// current binding when no page view exists or when something other than a parts list is
    /// selected.
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.PartList)
        {
            return;
        }
            
        // The same step is already bound; returning here avoids adding InitComponents to its
        // events a second time.
        if ((Ins_PageDesign_PageView.Current.SelectingStepItemMeta != null) &&
            _currentStepItemData == Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData)
        {
            return;
        }

        // Unsubscribes from the old step before switching, so its changes stop refreshing this
        // panel.
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onPartListDataChanged -= InitComponents;
            _currentStepItemData.onPartListStyleDataChanged -= InitComponents;
        }
        
        // A parts list is selected but there is no step meta. The old step is now unsubscribed,
        // yet _currentStepItemData still refers to it and the widgets keep its values.
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
        {
            return;
        }

        // May be null; InitComponents and the slider handler check for that.
        _currentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;

        if (_currentStepItemData != null)
        {
            // Both the data and the style events of the new step refresh the widgets; the two
            // lines in CleanUp and above undo exactly these.
            _currentStepItemData.onPartListDataChanged += InitComponents;
            _currentStepItemData.onPartListStyleDataChanged += InitComponents;
        }

        // Fills the widgets for the new step, then lays out the panel again.
        InitComponents();

        Reposition();
    }
}
