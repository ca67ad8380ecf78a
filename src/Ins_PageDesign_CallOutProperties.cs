/*
 * Runs the property panel for the selected callout. It tracks which callout item the page view has
 * selected, fills the panel's controls from that item's data, and turns each control action into a
 * call on _belleMexWrapper. HandleOnSelectingComponentChanged takes the selected CallOutItemData
 * and subscribes InitComponents to its DataChanged and StyleChanged events; InitComponents is also
 * registered on three Ins_StyleData lists, so the model and style changes redraw the panel.
 * Checkboxes, tabs and popup menus send one change call at once. Text fields and color pickers
 * first preview by writing straight into the model, then restore the saved values and send the
 * final one.
 */
using System;
using Script.LDrawFiles;
using UnityEngine;

/// <summary>
/// One instance holds one selected callout at a time in _currentCallOutItemData. The handlers read
/// it without a null check, so a handler that fires while it is null throws NullReferenceException.
/// The prev* fields are scratch storage shared by all text fields and color pickers. Each
/// begin-edit handler overwrites them and the matching end-edit handler reads them back, so one
/// edit must finish before another begins.
/// </summary>
public class Ins_PageDesign_CallOutProperties : Base_PageDesign_Property
{
    //UI Flow
    public UIFlow m_Flow;
    //Scrollview
    public UIScrollView m_ScrollView;
    //Common Buttons
    public SBButton m_Button_Revert;
    /// <summary>
    /// InitComponents enables Revert and UpdateGlobal only while the current callout has
    /// IsUseGlobalStyle false. Revert sends every current value unchanged with true as the argument
    /// marked Global, the only call in this class that does so. UpdateGlobal sends the current
    /// values to Ins_PageDesign_Style_CallOutItem together with the loaded file's StyleData, or
    /// null if any link in that chain is null. Its multiplier group omits MultiplierPos, and it has
    /// no Global flag.
    /// </summary>
    public SBButton m_Button_UpdateGlobal;

    //Callout layout
    public SBTabControl m_TabControl_CallOutLayout;

    //Colors
    public SBButton m_Button_Colors_Fill_CheckBox;
    /// <summary>
    /// Clicking the fill tile opens a color picker anchored to this button's UIWidget.
    /// m_Sprite_Colors_Fill_Tile below only displays BgColor, and InitComponents sets it.
    /// </summary>
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// The border thickness popup and the m_Input_Colors_Border text field both edit
    /// BorderThickness. The popup sends its choice at once, while the field previews while typing
    /// and sends on deselect. Popup item text must be a plain integer, because it goes through
    /// int.Parse with no catch, so a non-numeric item throws out of the handler.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    /// <summary>
    /// Shows the thickness with a px suffix, for example 2px. The onChange handler strips that
    /// suffix before parsing, so display and parsing must use the same suffix.
    /// </summary>
    public UIInput m_Input_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    /// <summary>
    /// Border radius is shown and parsed as a bare integer with no suffix. Unlike border thickness,
    /// typing here does not switch IsUseBorder on.
    /// </summary>
    public UIInput m_Input_Border_Radius;
    public SBButton m_Button_Colors_Divider_CheckBox;
    public SBButton m_Button_Colors_Divider_Tile;
    public UISprite m_Sprite_Colors_Divider_Tile;
    public SBPopupListRoot m_PopUpRoot_Divider_Thickness;
    /// <summary>
    /// The divider thickness field mirrors the border thickness field, with the same px suffix.
    /// Text that fails to parse falls back to 1 instead of 0, and each keystroke turns
    /// IsShowDivider on in the model.
    /// </summary>
    public UIInput m_Input_Divider_Thickness;

    //Step number
    public SBPopupListRoot m_PopUpRoot_StepNumber_Typeface;
    /// <summary>
    /// The weight popup's item text is turned into a FontStyle with Enum.Parse, and InitComponents
    /// writes FontStyle.ToString() into its label. Menu items must therefore carry exact,
    /// case-matching member names, or the selection throws ArgumentException.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_StepNumber_Weight;
    public SBPopupListRoot m_PopUpRoot_StepNumber_Size;
    /// <summary>
    /// While typing, a value that parses is written straight to CallOutFontSize as a preview. The
    /// final value is sent once on deselect.
    /// </summary>
    public UIInput m_Input_StepNumber_Size;
    public SBButton m_Button_StepNumber_Color;
    public UISprite m_Sprite_StepNumber_Color;

    //Multipler
    public UIWidget m_Widget_Multiplier;
    /// <summary>
    /// InitComponents selects tab 0 when IsShowMultiplier is true and tab 1 otherwise. The On and
    /// Off buttons below send true and false for the multiplier flag.
    /// </summary>
    public SBTabControl m_TabControl_Multiplier_Visiblity;
    public SBButton m_Button_Multiplier_Visiblity_On;
    public SBButton m_Button_Multiplier_Visiblity_Off;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Typeface;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Weight;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Size;
    public UIInput m_Input_Multiplier_Size;
    public SBButton m_Button_Multiplier_Color;
    public UISprite m_Sprite_Multiplier_Color;
    
    //Arrows
    public SBPopupListRoot m_PopUpRoot_NumArrows;
    /// <summary>
    /// InitComponents rewrites this field from GetCalloutNumArrows() on every refresh, without the
    /// isSelected guard the other fields have, and no handler in this class reads it.
    /// </summary>
    public UIInput m_Input_NumArrows;
    /// <summary>
    /// Tab indices map to arrow styles in both directions: 0 TriangleEmpty, 1 TriangleFilled, 2
    /// NoHeads, 3 None. The switch in the onActived handler and the switch in InitComponents must
    /// change together, or the shown tab and the sent style drift apart.
    /// </summary>
    public SBTabControl m_TabControl_ArrowStyle;
    public SBPopupListRoot m_PopUpRoot_ArrowThickness;
    /// <summary>
    /// Arrow thickness field. Typed values below 2 are never written to the model during typing,
    /// and the value sent on deselect is raised to at least 2.
    /// </summary>
    public UIInput m_Input_ArrowThickness;
    public SBButton m_Button_ArrowColor;
    public UISprite m_Sprite_ArrowColor;
    /// <summary>
    /// Padding fields show values in the callout's PaddingUnit, while the model stores millimetres
    /// in PaddingInMili: left in x, right in y, bottom in z and top in w. The onChange handlers and
    /// InitComponents both depend on that component order.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Padding and margin share one unit. Both this popup and m_PopUpRoot_MarginUnit send their
    /// choice as PaddingUnit, and both labels display PaddingUnit, so changing either one changes
    /// the display of both.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;
    public UIInput m_Input_MarginX;
    public UIInput m_Input_MarginY;
    public SBPopupListRoot m_PopUpRoot_MarginUnit;

    //Convert back to step
    public SBButton m_Button_ConvertBackToSteps;

    //Current callout item
    private CallOutItemData _currentCallOutItemData = null;
    
    //To set back
    private bool prevUseGlobal, prevUseBG, prevUserBorder, prevShowDivider;
    /// <summary>
    /// Holds the integer being edited, saved on onSelected and put back on onDeselected. Border
    /// thickness, border radius, divider thickness, both font sizes and arrow thickness all share
    /// it.
    /// </summary>
    private int prevIntValue;
    /// <summary>
    /// Holds the saved padding or margin for the same save-and-restore cycle. The four padding
    /// fields and the two margin fields all write it on onSelected.
    /// </summary>
    private Vector4 prevVector;
    
    //Unity Start
    public override void Start()
    {
        //Set component
        HandleOnSelectingComponentChanged();

        //Reposition
        Reposition();

        //Call base
        base.Start();
    }

    //Reposition flow
    private void Reposition()
    {
        //Flow
        m_Flow.Reposition();

        //ScrollView
        m_ScrollView.ResetPosition();
    }

    //Init event handlers 
    protected override void InitEventHandlers()
    {
        //Subscribe events
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

        //Revert
        EventDelegate.Add(m_Button_Revert.onClick, () =>
        {
            //Revert
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                true,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground,  _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        //UpdateGlobal
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
        {
            //Update
            _belleMexWrapper.Ins_PageDesign_Style_CallOutItem(_loadedFileService?.LoadedFile?.GetInsData()?.StyleData,

                _currentCallOutItemData,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili, _currentCallOutItemData.PaddingUnit,
                //Update style
                true
            );
        });

        //Callout changed
        EventDelegate.Add(Ins_StyleData.onChangedCallout, InitComponents);
        // InitComponents is added to three Ins_StyleData lists, so callout, callout style and
        // padding unit changes made anywhere redraw this panel. CleanUp removes exactly these
        // three entries, so any list added here must also be removed there, or InitComponents
        // keeps being called after cleanup.
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        //Callout Layout
        m_TabControl_CallOutLayout.onActived += (index) =>
        {
            //Callout layout
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                index == 0,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili, _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        /*Color*/
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            // Sends the inverse of the current IsUseBackground with every other value unchanged
            // and Global false. The model is not written here; the checkbox shows whatever
            // IsUseBackground holds when InitComponents next runs.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                !_currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Opens a picker for the fill colour. The fill flag, IsUseGlobalStyle and the colour are
        // saved first. Then IsUseBackground is forced on, so the preview shows a fill even when
        // the fill was off.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () =>
        {
            //Set prevs
            prevUseBG = _currentCallOutItemData.IsUseBackground;
            // prevUseGlobal is the shared field also used by every text field, so opening a picker
            // while a field edit is still open overwrites that field's saved flag.
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
            // prevColor is a local variable captured by onClose, so each opening of the picker
            // keeps its own starting colour.
            Color prevColor = _currentCallOutItemData.BgColor;

            //Set to checked
            _currentCallOutItemData.IsUseBackground = true;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), _currentCallOutItemData.BgColor, true);
            // Live preview: each picked colour goes straight into BgColor and keeps the fill on,
            // without any wrapper call. This is why onClose must undo these writes.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.BgColor = newColor;
                _currentCallOutItemData.IsUseBackground = true;
            };
            // On close, the last previewed colour is kept in tempColor and the model is put back
            // to its state before the picker opened. One ChangeCallOutItem call then sends fill on
            // with that colour. Closing always sends the fill as on, even with no colour picked: a
            // callout with fill off and a grey BgColor comes out with fill on in grey.
            dialog.onClose = () =>
            {
                //Get current
                Color tempColor = _currentCallOutItemData.BgColor;

                //Set data model - without validate
                _currentCallOutItemData.IsUseBackground = prevUseBG;
                // Restoring before the call means the model still holds the old colour, flag and
                // global state while the new ones travel only as arguments of the single wrapper
                // call.
                _currentCallOutItemData.BgColor = prevColor;
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    _currentCallOutItemData,
                    //Global
                    false,
                    //Callout layout
                    _currentCallOutItemData.IsCalloutAsRows,
                    //Colors fill
                    true, tempColor,
                    //Colors border
                    _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                    //Divider
                    _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                    //Step number
                    _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                    //Multiplier
                    _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                    //Arrrows
                    _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                    //Padding
                    _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                    //Revert
                    true
                );
            };
        });

        /*Border*/
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            // Same toggle as the fill checkbox, applied to IsUseBorder. Only the inverse of the
            // border flag differs from the current values.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                !_currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Colour picker for the border, following the fill tile's sequence: save the flag, the
        // global state and the colour, force IsUseBorder on for preview, and open the picker on
        // the current BorderColor.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
        {
            //Set prevs
            prevUserBorder = _currentCallOutItemData.IsUseBorder;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
            Color prevColor = _currentCallOutItemData.BorderColor;

            //Set to checked
            _currentCallOutItemData.IsUseBorder = true;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentCallOutItemData.BorderColor, true);
            // Preview writes BorderColor and keeps the border on, without calling the wrapper.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.BorderColor = newColor;
                _currentCallOutItemData.IsUseBorder = true;
            };
            // tempColor holds the last previewed border colour. After the model is restored, the
            // call sends the border as on with that colour, keeping thickness and radius as
            // stored.
            dialog.onClose = () =>
            {
                //Get current
                Color tempColor = _currentCallOutItemData.BorderColor;

                //Set data model - without validate
                _currentCallOutItemData.IsUseBorder = prevUserBorder;
                // prevUserBorder is a shared field, so this restore gives back the border flag
                // saved when this picker opened, provided no other border edit ran in between.
                _currentCallOutItemData.BorderColor = prevColor;
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    _currentCallOutItemData,
                    //Global
                    false,
                    //Callout layout
                    _currentCallOutItemData.IsCalloutAsRows,
                    //Colors fill
                    _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                    //Colors border
                    true, tempColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                    //Divider
                    _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                    //Step number
                    _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                    //Multiplier
                    _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                    //Arrrows
                    _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                    //Padding
                    _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                    //Revert
                    true
                );
            };
        });

        // The chosen menu text becomes the border thickness, and IsUseBorder is passed as stored.
        // Picking a thickness while the border is off keeps it off, whereas typing a thickness
        // into the field turns it on.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, int.Parse(item.OriginalText), _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili, _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // While typing, the parsed thickness is written to the model for preview and the border
        // flag is set. Examples: "3px" becomes "3" and then 3; "abc" or an empty field throws
        // inside int.Parse, and the catch stores 0.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
        {
            //Parse value
            try
            {
                // The "px" suffix the field is shown with is removed before parsing.
                _currentCallOutItemData.BorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                _currentCallOutItemData.BorderThickness = 0;
            }

            //Check border
            _currentCallOutItemData.IsUseBorder = true;
        });

        // Start of a typed border thickness edit. Saves the thickness and the global-style flag
        // for the matching onDeselected.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
        {
            //Set prev
            prevIntValue = _currentCallOutItemData.BorderThickness;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // End of the edit: the previewed thickness moves to tempInt, and BorderThickness and
        // IsUseGlobalStyle go back to their saved values. One call then sends tempInt with the
        // border flag forced to true. IsUseBorder is not one of the restored values, so a true
        // written while typing stays in the model.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
        {
            // Read before the restore below, since that restore overwrites the previewed value.
            int tempInt = _currentCallOutItemData.BorderThickness;
            _currentCallOutItemData.BorderThickness = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                true, _currentCallOutItemData.BorderColor, tempInt, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Same pattern as the border thickness popup, replacing only BorderRadius with the parsed
        // menu text. A non-integer item throws.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, int.Parse(item.OriginalText),
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
             );
        };

        // Radius text is parsed as it stands. "4" gives 4, while "4px", "abc" or an empty field
        // all end in the catch and preview a radius of 0.
        EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
        {
            //Parse value
            try
            {
                _currentCallOutItemData.BorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                _currentCallOutItemData.BorderRadius = 0;
            }
        });

        // Start of a radius edit. The same shared prevIntValue used for thicknesses and sizes is
        // overwritten here.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, () =>
        {
            //Set prev
            prevIntValue = _currentCallOutItemData.BorderRadius;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Sends the previewed radius after restoring the saved one. Unlike the thickness field,
        // IsUseBorder is passed as stored, not forced on, so a radius edit on a callout with no
        // border leaves the border off.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
        {
            // Captured before the restore, which is what lets the restore and the send use
            // different values.
            int tempInt = _currentCallOutItemData.BorderRadius;
            _currentCallOutItemData.BorderRadius = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, tempInt,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Toggle for the divider: sends the inverse of IsShowDivider with all other values as
        // stored.
        EventDelegate.Add(m_Button_Colors_Divider_CheckBox.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                !_currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Colour picker for the divider, saving IsShowDivider, IsUseGlobalStyle and DividerColor,
        // then forcing the divider on for the preview.
        EventDelegate.Add(m_Button_Colors_Divider_Tile.onClick, () =>
        {
            //Set prevs
            prevShowDivider = _currentCallOutItemData.IsShowDivider;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
            Color prevColor = _currentCallOutItemData.DividerColor;

            //Set to checked
            _currentCallOutItemData.IsShowDivider = true;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Divider_Tile.GetComponent<UIWidget>(), _currentCallOutItemData.DividerColor, true);
            // Preview writes DividerColor and keeps the divider shown, without a wrapper call.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.DividerColor = newColor;
                _currentCallOutItemData.IsShowDivider = true;
            };
            // On close, sends the divider as shown with the last previewed colour, after the model
            // has been put back to its pre-picker state. As with fill and border, closing turns
            // the divider on even when no colour was picked.
            dialog.onClose = () =>
            {
                //Get current
                Color tempColor = _currentCallOutItemData.DividerColor;

                //Set data model - without validate
                _currentCallOutItemData.IsShowDivider = prevShowDivider;
                // DividerColor, the divider flag and the global state are restored together, so
                // the model matches its pre-picker state when the call is made.
                _currentCallOutItemData.DividerColor = prevColor;
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    _currentCallOutItemData,
                    //Global
                    false,
                    //Callout layout
                    _currentCallOutItemData.IsCalloutAsRows,
                    //Colors fill
                    _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                    //Colors border
                    _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                    //Divider
                    true, tempColor, _currentCallOutItemData.DividerThickness,
                    //Step number
                    _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                    //Multiplier
                    _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                    //Arrrows
                    _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                    //Padding
                    _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                    //Revert
                    true
                );
            };
        });

        // Replaces only DividerThickness with the parsed menu text. IsShowDivider is passed as
        // stored, so choosing a thickness does not show a hidden divider.
        m_PopUpRoot_Divider_Thickness.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, int.Parse(item.OriginalText),
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // Example: "2px" gives 2, while "" or "x" throws in int.Parse and previews 1. Every
        // keystroke sets IsShowDivider, so typing previews a visible divider.
        EventDelegate.Add(m_Input_Divider_Thickness.onChange, () =>
        {
            //Parse value
            try
            {
                // The "px" suffix the field shows is removed before parsing.
                _currentCallOutItemData.DividerThickness = int.Parse(m_Input_Divider_Thickness.value.Replace("px", ""));
            }
            catch
            {
                // The fallback for unparseable text is 1, unlike the border fields, which fall
                // back to 0.
                _currentCallOutItemData.DividerThickness = 1;
            }

            //Check divider
            _currentCallOutItemData.IsShowDivider = true;
        });

        // Saves the divider thickness and global flag at the start of a typed edit.
        EventDelegate.Add(m_Input_Divider_Thickness.onSelected, () =>
        {
            //Set prev
            prevIntValue = _currentCallOutItemData.DividerThickness;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Sends the previewed divider thickness with the divider forced on, after restoring the
        // saved thickness and global flag. IsShowDivider itself is not restored.
        EventDelegate.Add(m_Input_Divider_Thickness.onDeselected, () =>
        {
            // Taken before DividerThickness is put back, so tempInt carries the typed value.
            int tempInt = _currentCallOutItemData.DividerThickness;
            _currentCallOutItemData.DividerThickness = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                true, _currentCallOutItemData.DividerColor, tempInt,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        /*Step Number*/
        m_PopUpRoot_StepNumber_Typeface.onSelectMenuItem += (item) =>
        {
            // The menu text is passed unchanged as the step number font family. InitComponents
            // writes CallOutFontFamily straight back into this popup's label.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                item.OriginalText, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // Enum.Parse is case-sensitive and throws ArgumentException on text that is not a
        // FontStyle member name. Labels produced by FontStyle.ToString() round-trip.
        m_PopUpRoot_StepNumber_Weight.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // The parsed menu text replaces CallOutFontSize. Unlike the typed field, which ignores bad
        // text, a non-numeric menu item throws.
        m_PopUpRoot_StepNumber_Size.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                 _currentCallOutItemData,
                 //Global
                 false,
                 //Callout layout
                 _currentCallOutItemData.IsCalloutAsRows,
                 //Colors fill
                 _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                 //Colors border
                 _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                 //Divider
                 _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                 //Step number
                 _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, int.Parse(item.OriginalText), _currentCallOutItemData.CallOutFontColor,
                 //Multiplier
                 _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                 //Arrrows
                 _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                 //Padding
                 _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                 //Revert
                 true
            );
        };

        // Writes each valid size straight into the model so the callout previews it before the
        // value is committed.
        EventDelegate.Add(m_Input_StepNumber_Size.onChange, () =>
        {
            //Set value; text that does not parse keeps the last valid size
            try
            {
                // The catch is empty, so after a valid size is entered, later bad text keeps the
                // last valid size. For example, "12" then "12a" leaves 12.
                _currentCallOutItemData.CallOutFontSize = int.Parse(m_Input_StepNumber_Size.value);
            }
            catch
            {
            }
        });

        // Start of a step number size edit. Saves the size and the global flag.
        EventDelegate.Add(m_Input_StepNumber_Size.onSelected, () =>
        {
            prevIntValue = _currentCallOutItemData.CallOutFontSize;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // If nothing valid was typed, CallOutFontSize still equals the saved size, so tempInt
        // equals prevIntValue and the call resends the same size.
        EventDelegate.Add(m_Input_StepNumber_Size.onDeselected, () =>
        {
            // Read before the restore so the typed size survives into the call.
            int tempInt = _currentCallOutItemData.CallOutFontSize;
            _currentCallOutItemData.CallOutFontSize = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, tempInt, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Unlike the fill, border and divider pickers, no enable flag is forced here. Only the
        // colour and IsUseGlobalStyle are saved and restored.
        EventDelegate.Add(m_Button_StepNumber_Color.onClick, () =>
        {
            //Preset
            Color prevColor = _currentCallOutItemData.CallOutFontColor;
            // Stored in the shared field, so it is meaningful only until the next editor's begin
            // step overwrites it.
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_StepNumber_Color.GetComponent<UIWidget>(), _currentCallOutItemData.CallOutFontColor, true);
            // Preview only: CallOutFontColor changes in the model with no wrapper call until the
            // picker closes.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.CallOutFontColor = newColor;
            };
            // tempColor carries the last previewed colour. If the picker closes with no change, it
            // equals prevColor and the call resends the same colour.
            dialog.onClose = () =>
            {
                //Get current
                Color tempColor = _currentCallOutItemData.CallOutFontColor;

                //Set data model - without validate
                _currentCallOutItemData.CallOutFontColor = prevColor;
                // With the colour and global flag back at their saved values, the call below
                // carries the only change, tempColor, in the font colour position.
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    _currentCallOutItemData,
                    //Global
                    false,
                    //Callout layout
                    _currentCallOutItemData.IsCalloutAsRows,
                    //Colors fill
                    _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                    //Colors border
                    _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                    //Divider
                    _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                    //Step number
                    _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, tempColor,
                    //Multiplier
                    _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                    //Arrrows
                    _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                    //Padding
                    _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                    //Revert
                    true
                );
            };
        });

        /*Multiplier*/
        EventDelegate.Add(m_Button_Multiplier_Visiblity_On.onClick, () =>
        {
            // The On button passes true for the multiplier flag.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                true, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // The Off button passes false for the multiplier flag.
        EventDelegate.Add(m_Button_Multiplier_Visiblity_Off.onClick, () =>
        {
            // Identical to the On handler apart from false for the multiplier flag. MultiplierPos
            // and the multiplier font values are passed as stored.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                false, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Menu text replaces only the multiplier font family. Everything else, including the step
        // number font, is passed as stored.
        m_PopUpRoot_Multiplier_Typeface.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, item.OriginalText, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // Parses the menu text into FontStyle for the multiplier weight. The text must be an exact
        // member name, as with the step number weight popup.
        m_PopUpRoot_Multiplier_Weight.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili, _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // The parsed menu text becomes MultiplierFontSize. A non-numeric item throws here, since
        // there is no catch.
        m_PopUpRoot_Multiplier_Size.onSelectMenuItem += (item) =>
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, int.Parse(item.OriginalText), _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili, _currentCallOutItemData.PaddingUnit,
                //Revert
                true
           );
        };

        // Typed multiplier size is previewed in the model. Text that does not parse keeps the
        // previous size through the empty catch.
        EventDelegate.Add(m_Input_Multiplier_Size.onChange, () =>
        {
            //Set value; text that does not parse keeps the last valid size
            try
            {
                // Writes the model only when int.Parse succeeds, so a partially typed number like
                // "1" for "14" previews 1 until the next keystroke.
                _currentCallOutItemData.MultiplierFontSize = int.Parse(m_Input_Multiplier_Size.value);
            }
            catch
            {
            }
        });

        // Start of a multiplier size edit. Saves the size and the global flag into the shared
        // fields.
        EventDelegate.Add(m_Input_Multiplier_Size.onSelected, () =>
        {
            prevIntValue = _currentCallOutItemData.MultiplierFontSize;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Puts MultiplierFontSize back to the saved size, then sends the typed size as tempInt in
        // the multiplier size position.
        EventDelegate.Add(m_Input_Multiplier_Size.onDeselected, () =>
        {
            // Read before the restore; if the user typed nothing valid, this equals the saved
            // size.
            int tempInt = _currentCallOutItemData.MultiplierFontSize;
            _currentCallOutItemData.MultiplierFontSize = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, tempInt, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Multiplier colour picker. Like the step number picker, only the colour and the global
        // flag are saved and restored, and no show flag is forced.
        EventDelegate.Add(m_Button_Multiplier_Color.onClick, () =>
        {
            //Preset
            Color prevColor = _currentCallOutItemData.MultiplierFontColor;
            // The shared field is overwritten here, so opening this picker during another field's
            // edit changes that edit's saved global flag.
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Multiplier_Color.GetComponent<UIWidget>(), _currentCallOutItemData.MultiplierFontColor, true);
            // Preview writes MultiplierFontColor only.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.MultiplierFontColor = newColor;
            };
            // On close, sends the last previewed multiplier colour as tempColor after restoring
            // the saved colour and global flag.
            dialog.onClose = () =>
            {
                //Get current
                Color tempColor = _currentCallOutItemData.MultiplierFontColor;
                //Set data model - without validate
                _currentCallOutItemData.MultiplierFontColor = prevColor;
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    _currentCallOutItemData,
                    //Global
                    false,
                    //Callout layout
                    _currentCallOutItemData.IsCalloutAsRows,
                    //Colors fill
                    _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                    //Colors border
                    _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                    //Divider
                    _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                    //Step number
                    _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                    //Multiplier
                    _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, tempColor,
                    //Arrrows
                    _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                    //Padding
                    _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                    //Revert
                    true
                );
            };
        });

        /*Arrows*/
        m_PopUpRoot_NumArrows.onPopup += () =>
        {
            //Get popup range
            Ins_Size_PopUp popup = m_PopUpRoot_NumArrows.PopUpGO.GetComponent<Ins_Size_PopUp>();
            // Runs in onPopup, each time the popup opens, so the range follows the current
            // callout. The popup object must carry an Ins_Size_PopUp, because GetComponent returns
            // null otherwise and the next line throws.
            popup.SizeStart = 0;
            // Upper bound is MultiplierValue, so a callout with a multiplier of 4 offers counts
            // from 0 up to 4.
            popup.SizeEnd = _currentCallOutItemData.MultiplierValue;
        };

        // TryParse means a menu item whose text is not an integer is ignored instead of throwing.
        m_PopUpRoot_NumArrows.onSelectMenuItem += (item) =>
        {
            //Set value
            if (int.TryParse(item.OriginalText, out int arrowCount))
            {
                // Sends only the new count and true. Arrow count does not go through
                // ChangeCallOutItem and carries no Global argument.
                _belleMexWrapper.Ins_PageDesign_ChangeNumOfCalloutArrow(_currentCallOutItemData, arrowCount, true);
            }
        };

        // Turns the activated tab index into an arrow style and sends it in place of ArrowStyle,
        // with all other values as stored.
        m_TabControl_ArrowStyle.onActived += (index) =>
        {
            //Arrow style
            Ins_StyleHelper.ArrowStyleT newArrowStyle = Ins_StyleHelper.ArrowStyleT.None;
            // An index outside 0 to 3 matches no case and leaves the initial value None, so it is
            // sent as the None style.
            switch (index)
            {
                // These four cases must stay the mirror image of the switch in InitComponents. For
                // example, activating tab 1 sends TriangleFilled, and TriangleFilled later selects
                // tab 1.
                case 0: newArrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleEmpty; break;
                case 1: newArrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled; break;
                case 2: newArrowStyle = Ins_StyleHelper.ArrowStyleT.NoHeads; break;
                case 3: newArrowStyle = Ins_StyleHelper.ArrowStyleT.None; break;
            }

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                 _currentCallOutItemData,
                 //Global
                 false,
                 //Callout layout
                 _currentCallOutItemData.IsCalloutAsRows,
                 //Colors fill
                 _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                 //Colors border
                 _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                 //Divider
                 _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                 //Step number
                 _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                 //Multiplier
                 _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                 //Arrrows
                 newArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                 //Padding
                 _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                 //Revert
                 true
            );
        };

        // The menu value is sent without the minimum of 2 that the typed field enforces, so a menu
        // item of 1 is sent as 1.
        m_PopUpRoot_ArrowThickness.onSelectMenuItem += (item) =>
        {
            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, int.Parse(item.OriginalText), _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        };

        // Typed thickness is previewed only when it parses to 2 or more. Examples: "5" writes 5;
        // "1", "" or "x" write nothing and the model keeps its value.
        EventDelegate.Add(m_Input_ArrowThickness.onChange, () =>
        {
            //Find value
            int thickness = 0;
            try
            {
                // A failed parse leaves thickness at 0, which the minimum check then rejects.
                thickness = int.Parse(m_Input_ArrowThickness.value);
            }
            catch
            {
            }

            //Check minimum value
            if (thickness < 2)
            {
                // Values below 2, and text that does not parse, are not applied while typing, so
                // the preview keeps the last valid thickness.
                return;
            }

            //Set value
            _currentCallOutItemData.ArrowThickness = thickness;
        });

        // Start of an arrow thickness edit. Saves the thickness and the global flag.
        EventDelegate.Add(m_Input_ArrowThickness.onSelected, () =>
        {
            prevIntValue = _currentCallOutItemData.ArrowThickness;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Example: the saved thickness is 1 and the user types "1". Nothing is written, so
        // ArrowThickness is still 1, and tempInt = Mathf.Max(1, 2) = 2 is sent.
        EventDelegate.Add(m_Input_ArrowThickness.onDeselected, () =>
        {
            //Always minimum is 2
            int tempInt = Mathf.Max(_currentCallOutItemData.ArrowThickness, 2);
            // The restore happens after tempInt is taken, so the clamped typed value, not the
            // saved one, goes into the call.
            _currentCallOutItemData.ArrowThickness = prevIntValue;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, tempInt, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Arrow colour picker, following the step number picker's sequence: save the colour and
        // the global flag, preview into ArrowColor, then restore and send on close.
        EventDelegate.Add(m_Button_ArrowColor.onClick, () =>
        {
            //Prev
            Color prevColor = _currentCallOutItemData.ArrowColor;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;

            //Show picker
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_ArrowColor.GetComponent<UIWidget>(), _currentCallOutItemData.ArrowColor, false);
            // Preview writes ArrowColor only, with no wrapper call.
            dialog.onColorChange = (newColor) =>
            {
                //Set data model - without validate
                _currentCallOutItemData.ArrowColor = newColor;
            };
            // currentColor holds the last previewed arrow colour. After the model is restored, it
            // is sent in the arrow colour position.
            dialog.onClose = () =>
            {
                //Get current
                Color currentColor = _currentCallOutItemData.ArrowColor;

                //Set data model - without validate
                _currentCallOutItemData.ArrowColor = prevColor;
                // Restoring IsUseGlobalStyle as well leaves the model exactly as it was when the
                // picker opened.
                _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

                //Change value
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                   _currentCallOutItemData,
                   //Global
                   false,
                   //Callout layout
                   _currentCallOutItemData.IsCalloutAsRows,
                   //Colors fill
                   _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                   //Colors border
                   _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                   //Divider
                   _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                   //Step number
                   _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                   //Multiplier
                   _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                   //Arrrows
                   _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, currentColor,
                   //Padding
                   _currentCallOutItemData.PaddingInMili, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                   //Revert
                   true
                );
            };
        });

        /*Padding*/
        EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
        {
            //Parse value
            float padding = 0;
            // Unparseable text, including an empty field, leaves padding at 0, so clearing a padding
            // field previews zero padding.
            try
            {
                // float.Parse uses the current culture, the same culture ToString uses when
                // InitComponents and OnChangeUnit fill this field, so shown and typed numbers
                // agree.
                padding = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {
            }

            //To mili
            padding = Ins_StyleHelper.LengthUnit.ConvertUnits(padding, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only x (left) is replaced, and y, z and w are copied from the current vector. A
            // stored (1,2,3,4) with a converted left of 5 becomes (5,2,3,4).
            _currentCallOutItemData.PaddingInMili = new Vector4(padding, _currentCallOutItemData.PaddingInMili.y, _currentCallOutItemData.PaddingInMili.z, _currentCallOutItemData.PaddingInMili.w);
        });

        // Saves the whole padding vector, since the edit rewrites one of its components.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.PaddingInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // The whole vector is saved and restored, so ending an edit of one side sends all four
        // components, three of them unchanged.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
        {
            // Captured before the restore so the previewed left padding is what gets sent.
            var tempVal = _currentCallOutItemData.PaddingInMili;
            _currentCallOutItemData.PaddingInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                tempVal, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Right padding field. It parses and converts the same way as the left field, falling back
        // to 0 on unparseable text.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
        {
            //Parse value
            float padding = 0;
            try
            {
                // A failed parse leaves padding at 0, so an empty field previews zero right
                // padding.
                padding = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {
            }

            //To mili
            padding = Ins_StyleHelper.LengthUnit.ConvertUnits(padding, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only y (right) is replaced; x, z and w are kept.
            _currentCallOutItemData.PaddingInMili = new Vector4(_currentCallOutItemData.PaddingInMili.x, padding, _currentCallOutItemData.PaddingInMili.z, _currentCallOutItemData.PaddingInMili.w);
        });

        // Saves the full padding vector and global flag for the right side.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.PaddingInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Restores the saved vector and global flag, then sends the previewed vector captured just
        // before.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
        {
            var tempVal = _currentCallOutItemData.PaddingInMili;
            _currentCallOutItemData.PaddingInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                tempVal, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Bottom padding field, stored in the z component.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
        {
            //Parse value
            float padding = 0;
            try
            {
                padding = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {
            }

            //To mili
            padding = Ins_StyleHelper.LengthUnit.ConvertUnits(padding, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only z (bottom) is replaced; x, y and w are kept.
            _currentCallOutItemData.PaddingInMili = new Vector4(_currentCallOutItemData.PaddingInMili.x, _currentCallOutItemData.PaddingInMili.y, padding, _currentCallOutItemData.PaddingInMili.w);
        });

        // Same save as the other padding sides, writing the shared prevVector.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.PaddingInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Sends the previewed padding vector after restoring the saved one.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
        {
            var tempVal = _currentCallOutItemData.PaddingInMili;
            _currentCallOutItemData.PaddingInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                tempVal, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Top padding field, stored in the w component.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
        {
            //Parse value
            float padding = 0;
            try
            {
                padding = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {
            }

            //To mili
            padding = Ins_StyleHelper.LengthUnit.ConvertUnits(padding, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only w (top) is replaced; x, y and z are kept.
            _currentCallOutItemData.PaddingInMili = new Vector4(_currentCallOutItemData.PaddingInMili.x, _currentCallOutItemData.PaddingInMili.y, _currentCallOutItemData.PaddingInMili.z, padding);
        });

        // Saves the padding vector and global flag for the top side.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.PaddingInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Ends a top padding edit the same way the other sides do.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
        {
            var tempVal = _currentCallOutItemData.PaddingInMili;
            _currentCallOutItemData.PaddingInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                tempVal, _currentCallOutItemData.MarginInMili,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Enum.Parse turns the menu text into a LengthUnitT, so items must carry exact member
        // names. Only the unit changes; padding and margin stay in millimetres, so their sizes are
        // kept and only the displayed numbers change in OnChangeUnit.
        m_PopUpRoot_PaddingUnit.onSelectMenuItem += (item) =>
        {
            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili,  _currentCallOutItemData.MarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                //Revert
                true
            );

            //Change unit
            OnChangeUnit();
        };

        // Margin X uses PaddingUnit for its conversion too, since padding and margin share one
        // unit.
        EventDelegate.Add(m_Input_MarginX.onChange, () =>
        {
            //Parse value
            float margin = 0;
            try
            {
                // An unparseable or empty field leaves margin at 0, previewing zero horizontal
                // margin.
                margin = float.Parse(m_Input_MarginX.value);
            }
            catch
            {
            }

            //To mili
            margin = Ins_StyleHelper.LengthUnit.ConvertUnits(margin, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only x is replaced; y is kept from the current margin.
            _currentCallOutItemData.MarginInMili = new Vector2(margin, _currentCallOutItemData.MarginInMili.y);
        });

        // The margin is saved in the same prevVector used for padding, so a margin edit and a
        // padding edit cannot overlap.
        EventDelegate.Add(m_Input_MarginX.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.MarginInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Sends the previewed margin in the margin position after restoring the saved margin and
        // global flag.
        EventDelegate.Add(m_Input_MarginX.onDeselected, () =>
        {
            var tempVal = _currentCallOutItemData.MarginInMili;
            _currentCallOutItemData.MarginInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili, tempVal,  _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // Margin Y, converted from PaddingUnit to millimetres the same way as margin X.
        EventDelegate.Add(m_Input_MarginY.onChange, () =>
        {
            //Parse value
            float margin = 0;
            try
            {
                margin = float.Parse(m_Input_MarginY.value);
            }
            catch
            {
            }

            //To mili
            margin = Ins_StyleHelper.LengthUnit.ConvertUnits(margin, _currentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only y is replaced; x is kept.
            _currentCallOutItemData.MarginInMili = new Vector2(_currentCallOutItemData.MarginInMili.x, margin);
        });

        // Saves the margin and global flag for the vertical margin edit.
        EventDelegate.Add(m_Input_MarginY.onSelected, () =>
        {
            prevVector = _currentCallOutItemData.MarginInMili;
            prevUseGlobal = _currentCallOutItemData.IsUseGlobalStyle;
        });

        // Restores the saved margin, then sends the previewed one with every other value as
        // stored.
        EventDelegate.Add(m_Input_MarginY.onDeselected, () =>
        {
            var tempVal = _currentCallOutItemData.MarginInMili;
            _currentCallOutItemData.MarginInMili = prevVector;
            _currentCallOutItemData.IsUseGlobalStyle = prevUseGlobal;

            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili,  tempVal, _currentCallOutItemData.PaddingUnit,
                //Revert
                true
            );
        });

        // This popup sends the new unit in the same PaddingUnit argument position as the padding
        // unit popup, so changing either one changes both.
        m_PopUpRoot_MarginUnit.onSelectMenuItem += (item) =>
        {
            //Change value
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeCallOutItem(
                _currentCallOutItemData,
                //Global
                false,
                //Callout layout
                _currentCallOutItemData.IsCalloutAsRows,
                //Colors fill
                _currentCallOutItemData.IsUseBackground, _currentCallOutItemData.BgColor,
                //Colors border
                _currentCallOutItemData.IsUseBorder, _currentCallOutItemData.BorderColor, _currentCallOutItemData.BorderThickness, _currentCallOutItemData.BorderRadius,
                //Divider
                _currentCallOutItemData.IsShowDivider, _currentCallOutItemData.DividerColor, _currentCallOutItemData.DividerThickness,
                //Step number
                _currentCallOutItemData.CallOutFontFamily, _currentCallOutItemData.CallOutFontStyle, _currentCallOutItemData.CallOutFontSize, _currentCallOutItemData.CallOutFontColor,
                //Multiplier
                _currentCallOutItemData.IsShowMultiplier, _currentCallOutItemData.MultiplierPos, _currentCallOutItemData.MultiplierFontFamily, _currentCallOutItemData.MultiplierFontStyle, _currentCallOutItemData.MultiplierFontSize, _currentCallOutItemData.MultiplierFontColor,
                //Arrrows
                _currentCallOutItemData.ArrowStyle, _currentCallOutItemData.ArrowThickness, _currentCallOutItemData.ArrowColor,
                //Padding
                _currentCallOutItemData.PaddingInMili,  _currentCallOutItemData.MarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                //Revert
                true
            );

            //Change unit
            OnChangeUnit();
        };

        /*Action*/
        EventDelegate.Add(m_Button_ConvertBackToSteps.onClick, () =>
        {
            //Convert
            _belleMexWrapper.Ins_PageDesign_ChangeSubModelShowAsSteps(_currentCallOutItemData, true);

            //Clear selection
            Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
        });
    }

    //Init components 
    protected override void InitComponents()
    {
        // With no callout selected, the panel keeps whatever it last showed.
        if (_currentCallOutItemData == null)
        {
            return;
        }

        //Check global
        if (!_currentCallOutItemData.IsUseGlobalStyle)
        {
            // Revert and UpdateGlobal only make sense for a callout with its own style, so they
            // are enabled only while IsUseGlobalStyle is false.
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            // With the global style in use, both buttons are disabled.
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        //Callout Layout
        m_TabControl_CallOutLayout.SetActiveTab(_currentCallOutItemData.IsCalloutAsRows ? 0 : 1, false);

        //Color fill and border
        m_Button_Colors_Fill_CheckBox.IsChecked = _currentCallOutItemData.IsUseBackground;
        // Tile sprites show the stored colours. During a picker preview the stored colour is the
        // previewed one whenever this method runs.
        m_Sprite_Colors_Fill_Tile.color = _currentCallOutItemData.BgColor;
        m_Button_Colors_Border_CheckBox.IsChecked = _currentCallOutItemData.IsUseBorder;
        // A field with input focus is skipped, so a refresh during typing keeps the user's text.
        // Set with false writes the text without raising onChange, so a refresh does not write
        // back into the model.
        if (!m_Input_Colors_Border.isSelected)
        {
            // For example, a BorderThickness of 3 displays "3px", which matches the Replace in the
            // onChange handler.
            m_Input_Colors_Border.Set(_currentCallOutItemData.BorderThickness + "px", false);
        }
        m_Sprite_Colors_Border_Tile.color = _currentCallOutItemData.BorderColor;

        // Radius is shown as a bare number, for example "4", with no suffix to strip.
        if (!m_Input_Border_Radius.isSelected) m_Input_Border_Radius.Set(_currentCallOutItemData.BorderRadius + "", false);

        //Divider
        m_Button_Colors_Divider_CheckBox.IsChecked = _currentCallOutItemData.IsShowDivider;
        // Same focus guard for divider thickness, which is also shown with a px suffix.
        if (!m_Input_Divider_Thickness.isSelected)
        {
            m_Input_Divider_Thickness.Set(_currentCallOutItemData.DividerThickness + "px", false);
        }
        m_Sprite_Colors_Divider_Tile.color = _currentCallOutItemData.DividerColor;

        //Step number
        m_PopUpRoot_StepNumber_Typeface.valueLabel.text = _currentCallOutItemData.CallOutFontFamily;
        // ToString() gives the enum member name, the same text the weight popup's Enum.Parse
        // expects back.
        m_PopUpRoot_StepNumber_Weight.valueLabel.text = _currentCallOutItemData.CallOutFontStyle.ToString();
        // Font size is shown without a suffix, matching the plain int.Parse in its onChange
        // handler.
        if (!m_Input_StepNumber_Size.isSelected) m_Input_StepNumber_Size.Set(_currentCallOutItemData.CallOutFontSize + "", false);
        m_Sprite_StepNumber_Color.color = _currentCallOutItemData.CallOutFontColor;

        //Multiplier
        if (_currentCallOutItemData.MultiplierValue < 2)
        {
            // A MultiplierValue of 0 or 1 hides the multiplier controls. From 2 up they are shown
            // and filled in.
            m_Widget_Multiplier.gameObject.SetActive(false);
        }
        else
        {
            m_Widget_Multiplier.gameObject.SetActive(true);
            // Tab 0 stands for a shown multiplier and tab 1 for a hidden one.
            m_TabControl_Multiplier_Visiblity.SetActiveTab(_currentCallOutItemData.IsShowMultiplier ? 0 : 1, false);
            m_PopUpRoot_Multiplier_Typeface.valueLabel.text = _currentCallOutItemData.MultiplierFontFamily;
            m_PopUpRoot_Multiplier_Weight.valueLabel.text = _currentCallOutItemData.MultiplierFontStyle.ToString();
            if (!m_Input_Multiplier_Size.isSelected) m_Input_Multiplier_Size.Set(_currentCallOutItemData.MultiplierFontSize + "", false);
            m_Sprite_Multiplier_Color.color = _currentCallOutItemData.MultiplierFontColor;
        }

        //Arrow
        m_Input_NumArrows.Set("" + _currentCallOutItemData.GetCalloutNumArrows(), false);
        // An ArrowStyle outside these four matches no case and leaves the tab control as it was.
        switch (_currentCallOutItemData.ArrowStyle)
        {
            // Each case is the inverse of the onActived mapping, so TriangleEmpty selects tab 0.
            case Ins_StyleHelper.ArrowStyleT.TriangleEmpty: m_TabControl_ArrowStyle.SetActiveTab(0, false); break;
            case Ins_StyleHelper.ArrowStyleT.TriangleFilled: m_TabControl_ArrowStyle.SetActiveTab(1, false); break;
            case Ins_StyleHelper.ArrowStyleT.NoHeads: m_TabControl_ArrowStyle.SetActiveTab(2, false); break;
            case Ins_StyleHelper.ArrowStyleT.None: m_TabControl_ArrowStyle.SetActiveTab(3, false); break;
        }

        // Shows the stored arrow thickness, which may be below 2 if the menu or the data set it
        // so.
        if (!m_Input_ArrowThickness.isSelected) m_Input_ArrowThickness.Set(_currentCallOutItemData.ArrowThickness + "", false);
        m_Sprite_ArrowColor.color = _currentCallOutItemData.ArrowColor;

        //Padding & Margin
        if (!m_Input_PaddingLeft.isSelected) m_Input_PaddingLeft.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        // Converts the millimetres back into PaddingUnit for display, passing 3 as the last
        // ConvertUnits argument, where typed input uses -1.
        if (!m_Input_PaddingRight.isSelected) m_Input_PaddingRight.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        if (!m_Input_PaddingBottom.isSelected) m_Input_PaddingBottom.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        if (!m_Input_PaddingTop.isSelected) m_Input_PaddingTop.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        // The unit label shows the enum member name, which the unit popup's Enum.Parse accepts
        // back.
        m_PopUpRoot_PaddingUnit.valueLabel.text = $"" + _currentCallOutItemData.PaddingUnit;

        // Margin X is converted with PaddingUnit as well, matching how its onChange handler
        // converts typed input.
        if (!m_Input_MarginX.isSelected) m_Input_MarginX.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        if (!m_Input_MarginY.isSelected) m_Input_MarginY.Set($"" + Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3), false);
        // The margin label also shows PaddingUnit, because there is only one stored unit.
        m_PopUpRoot_MarginUnit.valueLabel.text = $"" + _currentCallOutItemData.PaddingUnit;
    }

    //Clean up 
    protected override void CleanUp()
    {
        //Un-subscribe events
        EventDelegate.Remove(Ins_StyleData.onChangedCallout, InitComponents);
        // Removes the same three Ins_StyleData entries that InitEventHandlers added.
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
        // Stops selection changes from reaching this panel after cleanup.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;

        //Callout item
        if (_currentCallOutItemData != null)
        {
            //Unsubscribe
            _currentCallOutItemData.DataChanged -= InitComponents;
            // The current callout's DataChanged and StyleChanged are detached, so the item no
            // longer calls back into this panel.
            _currentCallOutItemData.StyleChanged -= InitComponents;
        }
    }


    /// <summary>
    /// Handle properties when selecting object in keyline has changed
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        //Check component
        if (Ins_PageDesign_PageView.Current == null || (Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.CallOut && Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow))
        {
            // Selections other than a callout or a callout arrow are ignored, and the panel keeps
            // its current callout.
            return;
        }

        //No need change
        if (Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta != null && _currentCallOutItemData == Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta.ItemData)
        {
            // Selecting the same callout again, for example by clicking one of its arrows, changes
            // nothing and avoids subscribing InitComponents twice.
            return;
        }

        //Unsubscribe
        if (_currentCallOutItemData != null)
        {
            // The old callout's events are detached before switching, so only one item at a time
            // refreshes this panel.
            _currentCallOutItemData.DataChanged -= InitComponents;
            _currentCallOutItemData.StyleChanged -= InitComponents;
        }

        //Get component
        if (Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == null)
        {
            // No callout meta is selected, so the handler stops after detaching the old callout's
            // events.
            return;
        }

        //Set data
        _currentCallOutItemData = Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta.ItemData;
        // The item data may be null, and only a non-null item is subscribed.
        if (_currentCallOutItemData != null)
        {
            // After this, any data or style change on the selected callout re-runs InitComponents.
            _currentCallOutItemData.DataChanged += InitComponents;
            _currentCallOutItemData.StyleChanged += InitComponents;
        }

        //Init
        InitComponents();

        //Re-position
        Reposition();
    }

    /// <summary>
    /// When change length unit
    /// </summary>
    private void OnChangeUnit()
    {
        //Set value
        float paddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);
        // Reads PaddingUnit from the model, so the numbers reflect the new unit only once the
        // wrapper call before OnChangeUnit has stored it.
        float paddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);
        float paddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);
        float paddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);

        //Set text
        m_Input_PaddingLeft.Set(paddingLeft.ToString(), false);
        // Unlike InitComponents, there is no isSelected guard here, so a padding field with focus
        // is also overwritten with the converted value.
        m_Input_PaddingRight.Set(paddingRight.ToString(), false);
        m_Input_PaddingBottom.Set(paddingBottom.ToString(), false);
        m_Input_PaddingTop.Set(paddingTop.ToString(), false);
        // Refreshes the padding unit label with the same PaddingUnit text InitComponents uses.
        m_PopUpRoot_PaddingUnit.valueLabel.text = $"" + _currentCallOutItemData.PaddingUnit;

        //Set value
        float xValue = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);
        // Margins are converted with PaddingUnit too, so both margin fields switch to the shared
        // unit.
        float yValue = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentCallOutItemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentCallOutItemData.PaddingUnit, 3);

        //Set text
        m_Input_MarginX.Set(xValue.ToString(), false);
        // Set with false writes the converted margin without raising onChange, so the model is not
        // rewritten from the displayed text.
        m_Input_MarginY.Set(yValue.ToString(), false);
        // The margin unit label shows PaddingUnit, the same unit as the padding label.
        m_PopUpRoot_MarginUnit.valueLabel.text = $"" + _currentCallOutItemData.PaddingUnit;
    }
}
