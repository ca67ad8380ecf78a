/*
 * Drives a property panel that edits the sub-model preview style of the step selected in the page
 * view: fill, border thickness, colour and radius, multiplier visibility, font, and padding. A
 * page-view selection event binds one step and subscribes to its change events. InitComponents
 * then copies that step's values into the widgets and lays them out. Text fields and colour
 * pickers share a three-phase pattern: snapshot the step's values when editing starts, write live
 * values straight onto the step while editing, then restore the snapshot and send the final value
 * through _belleMexWrapper in one call. Checkbox, visibility, revert and popup handlers call the
 * wrapper at once without a preview phase, and CleanUp removes the style, selection and step
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class overrides the base lifecycle hooks Start, InitEventHandlers, InitComponents and
/// CleanUp. It sends finished edits through _belleMexWrapper, while its live previews write to the
/// bound step object directly.
/// </summary>
public class Ins_PageDesign_StepProperties_SubModel_Style : Base_PageDesign_Property
{
    #region Fields
    /// <summary>
    /// The step whose values the panel shows and edits. It stays null until the page view selects a
    /// sub-model preview, and only HandleOnSelectingComponentChanged assigns it. InitComponents
    /// tolerates null, but the widget handlers dereference it without a check.
    /// </summary>
    private Ins_StepItemData _currentStepItemData;

    /// <summary>
    /// The widget references below are public and nothing here assigns them, so they have to be
    /// wired on the component before InitEventHandlers attaches handlers to them.
    /// </summary>
    public SBButton m_Button_Color;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;
    public SBButton m_Button_Visiblity_Off;
    public SBButton m_Button_Visiblity_On;
    public UIInput m_Input_Border_Radius;
    public UIInput m_Input_Colors_Border;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingTop;
    public UIInput m_Input_Size;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public SBPopupListRoot m_PopUpRoot_Size;
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Unit;
    public SBPopupListRoot m_PopUpRoot_Weight;
    public UISprite m_Sprite_Color;
    public UISprite m_Sprite_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    public SBTabControl m_TabControl_Visiblity;
    /// <summary>
    /// Children stacked by UpdateStyleWidgets in list order. Position 2 is the one hidden when the
    /// multiplier count is below 2, so the order here is part of the layout rule.
    /// </summary>
    public List<UIWidget> m_WidgetList_childWidgetList;

    /// <summary>
    /// Snapshot fields are written when a field gains focus or a picker opens, and read back when
    /// it commits. prevUseBorder is shared by the thickness and radius fields. prevUseGlobal is
    /// shared by every field and picker, so each commit restores whatever the most recent snapshot
    /// stored.
    /// </summary>
    private int prevBorderRadius;
    private int prevBorderThickness;
    private int prevFontSize;
    private Vector4 prevPadding;
    private bool prevUseBorder;
    private bool prevUseGlobal;
    #endregion

    #region Public Methods
    /// <summary>
    /// Binds to whatever is already selected before the base start runs, so the panel is filled on
    /// first show.
    /// </summary>
    public override void Start()
    {
        // If the page view currently selects a sub-model preview, this binds its step and fills
        // the widgets. Otherwise _currentStepItemData stays null and the panel waits for the
        // selection event.
        HandleOnSelectingComponentChanged();
        // The base start runs after binding, so anything it triggers can already see the bound
        // step.
        base.Start();
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// Global style events and selection events refresh the panel. Every widget handler below works
    /// on _currentStepItemData and assumes a step is bound.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // The page-view event is static. CleanUp removes this same method with -=, which only
        // matches because the identical method group is used in both places.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

        // All three style events route to InitComponents. It returns at once when no step is
        // bound, so these events can fire safely before any selection.
        EventDelegate.Add(Ins_StyleData.onChangedSubModel, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedSubModelStyle, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // Revert passes true as the second argument, where every edit handler passes false. The
        // remaining arguments are the step's current values.
        EventDelegate.Add(m_Button_Revert.onClick, delegate ()
        {
            // Only the second argument differs from a plain resend of the step's current values,
            // so the effect of a revert is decided inside the wrapper. This button is only enabled
            // while the step does not use the global style.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            true,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // Pushes all of this step's current sub-model preview values into CurrentStyleData.
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, delegate ()
        {
            // Unlike the step-item calls, this one also passes IsShowSubmodelPreview and omits
            // SubModelPreviewMultiplierPos. It is enabled under the same condition as Revert.
            _belleMexWrapper.Ins_PageDesign_Style_SubModelPreview
               (
                    CurrentStyleData,
                    _currentStepItemData,
                     _currentStepItemData.IsShowSubmodelPreview,
                     _currentStepItemData.IsSubModelUseBackground,
                     _currentStepItemData.SubmodelPreviewBgColor,
                     _currentStepItemData.IsSubModelUseBorder,
                     _currentStepItemData.SubmodelPreviewBorderColor,
                     _currentStepItemData.SubmodelPreviewBorderThickness,
                     _currentStepItemData.SubmodelPreviewBorderRadius,
                     _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                     _currentStepItemData.SubModelPreviewFontFamily,
                     _currentStepItemData.SubModelPreviewFontStyle,
                     _currentStepItemData.SubModelPreviewFontSize,
                     _currentStepItemData.SubModelPreviewFontColor,
                     _currentStepItemData.SubmodelPreviewPaddingInMili,
                     _currentStepItemData.PaddingUnit,
                     true
                 );
        });

        // Toggles the fill by sending the inverted flag. Every other value is passed unchanged.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate ()
        {
            // The checkbox's IsChecked is not set here. It follows the step data the next time
            // InitComponents runs. For example, a fill that is currently on is sent as false, and
            // a fill that is off is sent as true.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            !_currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // The fill colour picker previews by writing to the step data directly. The values are
        // captured before the dialog opens so that onClose can restore them first.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate ()
        {
            // prevColor and prevUseBG are locals captured by this dialog's closures, so each
            // opened picker restores its own snapshot. prevUseGlobal, by contrast, is the shared
            // field.
            Color prevColor = _currentStepItemData.SubmodelPreviewBgColor;
            bool prevUseBG = _currentStepItemData.IsSubModelUseBackground;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;

            // Opening the picker turns the fill on, so the colour being chosen is visible.
            _currentStepItemData.IsSubModelUseBackground = true;

            // The dialog is anchored to the tile's widget and starts at the step's current fill
            // colour. Its callbacks are assigned after creation, so nothing is previewed until the
            // user picks a colour.
            Ins_ColorPickerDialog cpd = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), _currentStepItemData.SubmodelPreviewBgColor, true);
            cpd.onColorChange = delegate (Color newColor)
            {
                // Each colour change writes the colour and the fill flag straight onto the step,
                // without the wrapper, so the preview updates while the dialog is open.
                _currentStepItemData.SubmodelPreviewBgColor = newColor;
                _currentStepItemData.IsSubModelUseBackground = true;
            };

            //Undo the preview when close the color picker.
            cpd.onClose = delegate ()
            {
                // Same commit pattern as the text fields. The chosen colour is kept, the captured
                // state is restored, and the colour and an enabled fill are sent through the
                // wrapper. Closing the picker always commits, even without a change, and it always
                // leaves the fill on.
                Color tmp = _currentStepItemData.SubmodelPreviewBgColor;
                _currentStepItemData.SubmodelPreviewBgColor = prevColor;
                _currentStepItemData.IsSubModelUseBackground = prevUseBG;
                _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                // Worked case: the fill is off and the colour is red. Opening the picker turns the
                // fill on. Choosing blue leaves the step at blue and on. Closing restores red and
                // off on the object, then sends true and blue to the wrapper.
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                 (
                             _currentStepItemData,
                             false,
                             true,
                             tmp,
                             _currentStepItemData.IsSubModelUseBorder,
                             _currentStepItemData.SubmodelPreviewBorderColor,
                             _currentStepItemData.SubmodelPreviewBorderThickness,
                             _currentStepItemData.SubmodelPreviewBorderRadius,
                             _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                             _currentStepItemData.SubModelPreviewMultiplierPos,
                             _currentStepItemData.SubModelPreviewFontFamily,
                             _currentStepItemData.SubModelPreviewFontStyle,
                             _currentStepItemData.SubModelPreviewFontSize,
                             _currentStepItemData.SubModelPreviewFontColor,
                             _currentStepItemData.SubmodelPreviewPaddingInMili,
                             _currentStepItemData.PaddingUnit,
                             true

                         );
            };
        });

        // Toggles the border by sending the inverted flag.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate ()
        {
            // As with the fill checkbox, the inverted border flag is the only changed argument.
            // The checkbox picks up the new state when InitComponents next runs.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            !_currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // Same preview and commit pattern as the fill colour, applied to the border colour and the
        // border flag.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate ()
        {
            // Despite its name, prevUseBG holds the border flag here, not the fill flag. Both
            // locals are captured by this dialog's closures.
            Color prevColor = _currentStepItemData.SubmodelPreviewBorderColor;
            bool prevUseBG = _currentStepItemData.IsSubModelUseBorder;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;

            // The border is turned on before the dialog opens, so a border that was off becomes
            // visible while the colour is chosen.
            _currentStepItemData.IsSubModelUseBorder = true;

            // The dialog starts at the step's current border colour.
            Ins_ColorPickerDialog cpd = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentStepItemData.SubmodelPreviewBorderColor, true);
            cpd.onColorChange = delegate (Color newColor)
            {
                // Live border preview. Each picked colour is written directly to the step with the
                // border kept on, and the wrapper is not called until the dialog closes.
                _currentStepItemData.SubmodelPreviewBorderColor = newColor;
                _currentStepItemData.IsSubModelUseBorder = true;
            };

            //Undo the preview when close the color picker.
            cpd.onClose = delegate ()
            {
                // The border is always committed as enabled, whatever it was before the picker
                // opened.
                Color tmp = _currentStepItemData.SubmodelPreviewBorderColor;
                // The restored values put the object back to its pre-picker state. The picked
                // colour in tmp and an enabled border then go to the wrapper as arguments.
                _currentStepItemData.SubmodelPreviewBorderColor = prevColor;
                _currentStepItemData.IsSubModelUseBorder = prevUseBG;
                _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                 (
                             _currentStepItemData,
                             false,
                             _currentStepItemData.IsSubModelUseBackground,
                             _currentStepItemData.SubmodelPreviewBgColor,
                             true,
                             tmp,
                             _currentStepItemData.SubmodelPreviewBorderThickness,
                             _currentStepItemData.SubmodelPreviewBorderRadius,
                             _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                             _currentStepItemData.SubModelPreviewMultiplierPos,
                             _currentStepItemData.SubModelPreviewFontFamily,
                             _currentStepItemData.SubModelPreviewFontStyle,
                             _currentStepItemData.SubModelPreviewFontSize,
                             _currentStepItemData.SubModelPreviewFontColor,
                             _currentStepItemData.SubmodelPreviewPaddingInMili,
                             _currentStepItemData.PaddingUnit,
                             true

                         );
            };
        });

        // The selected item is not read here. The current values are sent through the wrapper,
        // because the live edits write to the step data directly and skip it.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        };

        // onChange fires on each edit. Because InitComponents writes the value back as "Npx", the
        // suffix round-trips through the field.
        EventDelegate.Add(m_Input_Colors_Border.onChange, delegate ()
        {
            // Traced cases: "3px" and "3 px" both give 3, because Int32.Parse accepts surrounding
            // spaces. "-2px" gives -2. "3.5px", an empty field, or a number beyond Int32 range all
            // land in the catch and give 0.
            try
            {
                // This is a live preview only. It writes straight to the step data without going
                // through the wrapper, and the real commit happens in onDeselected. The "px"
                // suffix is ignored; other text that is not a plain integer gives a thickness of 0.
                _currentStepItemData.SubmodelPreviewBorderThickness = Int32.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                _currentStepItemData.SubmodelPreviewBorderThickness = 0;
            }
            // Editing the thickness turns the border on, so the preview shows the value being
            // typed.
            _currentStepItemData.IsSubModelUseBorder = true;
        });

        EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate ()
        {
            // This snapshot is taken when the field gains focus. onDeselected restores it before
            // committing, so every value typed while the field was focused counts as one change.
            prevUseBorder = _currentStepItemData.IsSubModelUseBorder;
            // Thickness and the border flag are captured together, because onChange forces the
            // flag on and onDeselected has to undo both.
            prevBorderThickness = _currentStepItemData.SubmodelPreviewBorderThickness;
            // The global-style flag is captured as well, so onDeselected can put it back before
            // committing.
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        // Commit step for the live edit. It keeps the edited value in temp, restores the state
        // captured on select, and then sends the edit through the wrapper as an argument. The
        // wrapper therefore sees the pre-edit state on the object and the new value in a single
        // call. Skipping the restore would hand the wrapper an object that already holds the new
        // value.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate ()
        {
            int temp = _currentStepItemData.SubmodelPreviewBorderThickness;
            _currentStepItemData.SubmodelPreviewBorderThickness = prevBorderThickness;
            _currentStepItemData.IsSubModelUseBorder = prevUseBorder;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            // The border flag is sent as true whatever prevUseBorder held, matching the live
            // preview. Committing a thickness therefore always leaves the border enabled, even if
            // the value did not change.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                 (
                             _currentStepItemData,
                             false,
                             _currentStepItemData.IsSubModelUseBackground,
                             _currentStepItemData.SubmodelPreviewBgColor,
                             true,
                             _currentStepItemData.SubmodelPreviewBorderColor,
                             temp,
                             _currentStepItemData.SubmodelPreviewBorderRadius,
                             _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                             _currentStepItemData.SubModelPreviewMultiplierPos,
                             _currentStepItemData.SubModelPreviewFontFamily,
                             _currentStepItemData.SubModelPreviewFontStyle,
                             _currentStepItemData.SubModelPreviewFontSize,
                             _currentStepItemData.SubModelPreviewFontColor,
                             _currentStepItemData.SubmodelPreviewPaddingInMili,
                             _currentStepItemData.PaddingUnit,
                             true

                         );
        });

        // A preset radius is taken from the item's original text as an integer, and choosing one
        // enables the border.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The radius comes from OriginalText, not from the displayed label, so that text has
            // to be a plain integer. The thickness is passed unchanged, and the parse runs before
            // the wrapper is called.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
               (
                           _currentStepItemData,
                           false,
                           _currentStepItemData.IsSubModelUseBackground,
                           _currentStepItemData.SubmodelPreviewBgColor,
                           true,
                           _currentStepItemData.SubmodelPreviewBorderColor,
                           _currentStepItemData.SubmodelPreviewBorderThickness,
                           Int32.Parse(item.OriginalText),
                           _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                           _currentStepItemData.SubModelPreviewMultiplierPos,
                           _currentStepItemData.SubModelPreviewFontFamily,
                           _currentStepItemData.SubModelPreviewFontStyle,
                           _currentStepItemData.SubModelPreviewFontSize,
                           _currentStepItemData.SubModelPreviewFontColor,
                           _currentStepItemData.SubmodelPreviewPaddingInMili,
                           _currentStepItemData.PaddingUnit,
                           true

                       );
        };

        // Live preview of the radius without the wrapper. Text that does not parse gives 0.
        EventDelegate.Add(m_Input_Border_Radius.onChange, delegate ()
        {
            // Unlike thickness, no "px" is stripped here, so "4px" lands in the catch and gives 0.
            // "4" gives 4, and an empty field also gives 0.
            try
            {
                _currentStepItemData.SubmodelPreviewBorderRadius = Int32.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                _currentStepItemData.SubmodelPreviewBorderRadius = 0;
            }
            // As with thickness, editing the radius turns the border on during the preview.
            _currentStepItemData.IsSubModelUseBorder = true;
        });

        EventDelegate.Add(m_Input_Border_Radius.onSelected, delegate ()
        {
            // This writes the same prevUseBorder field as the thickness field's snapshot, so
            // whichever field gained focus last owns the value.
            prevUseBorder = _currentStepItemData.IsSubModelUseBorder;
            prevBorderRadius = _currentStepItemData.SubmodelPreviewBorderRadius;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        // Commits the typed radius with the border enabled, after restoring the state captured on
        // select.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, delegate ()
        {
            // The typed radius is kept in temp, the object is reset to its snapshot, and the
            // radius is sent with the border forced on, in the same way as the thickness commit.
            int temp = _currentStepItemData.SubmodelPreviewBorderRadius;
            _currentStepItemData.SubmodelPreviewBorderRadius = prevBorderRadius;
            _currentStepItemData.IsSubModelUseBorder = prevUseBorder;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            true,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            temp,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // Sends true in the multiplier-visibility position. InitComponents maps that to tab 0 when
        // it next runs, and the tab control is not switched here.
        EventDelegate.Add(m_Button_Visiblity_On.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            true,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // Sends false in the same position, which InitComponents shows as tab 1. All other values
        // are resent unchanged.
        EventDelegate.Add(m_Button_Visiblity_Off.onClick, delegate ()
        {
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            false,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // The typeface is the menu item's original text, stored as is.
        m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // No parsing is done, so any OriginalText, including an empty one, is passed on as the
            // font family.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
               (
                           _currentStepItemData,
                           false,
                           _currentStepItemData.IsSubModelUseBackground,
                           _currentStepItemData.SubmodelPreviewBgColor,
                           _currentStepItemData.IsSubModelUseBorder,
                           _currentStepItemData.SubmodelPreviewBorderColor,
                           _currentStepItemData.SubmodelPreviewBorderThickness,
                           _currentStepItemData.SubmodelPreviewBorderRadius,
                           _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                           _currentStepItemData.SubModelPreviewMultiplierPos,
                           item.OriginalText,
                           _currentStepItemData.SubModelPreviewFontStyle,
                           _currentStepItemData.SubModelPreviewFontSize,
                           _currentStepItemData.SubModelPreviewFontColor,
                           _currentStepItemData.SubmodelPreviewPaddingInMili,
                           _currentStepItemData.PaddingUnit,
                           true

                       );
        };

        // The item text must match a FontStyle member name exactly, because Enum.Parse is case
        // sensitive here.
        m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The parse runs while the arguments are evaluated, so a name that does not match
            // throws before the wrapper is reached.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        };

        // The item text has to be an integer font size.
        m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The menu text is parsed with Int32.Parse before the call. Only the font size
            // argument differs from the step's current values.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            Int32.Parse(item.OriginalText),
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        };

        // Live preview of the font size, committed in onDeselected.
        EventDelegate.Add(m_Input_Size.onChange, delegate ()
        {
            // An empty catch means text that does not parse leaves the previous size in place,
            // unlike thickness and radius, which drop to 0. For example, typing "12a" after "12"
            // keeps 12.
            try
            {
                _currentStepItemData.SubModelPreviewFontSize = Int32.Parse(m_Input_Size.value);
            }
            catch { }
        });

        // Only the size and the global flag are captured. Editing the size does not touch any
        // enable flag, so there is nothing else to restore.
        EventDelegate.Add(m_Input_Size.onSelected, delegate ()
        {
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
            prevFontSize = _currentStepItemData.SubModelPreviewFontSize;
        });

        // Restore the snapshot, then commit the typed size through the wrapper.
        EventDelegate.Add(m_Input_Size.onDeselected, delegate ()
        {
            // The last size written by onChange, or the snapshot size if nothing parsed, is the
            // value committed.
            int tmp = _currentStepItemData.SubModelPreviewFontSize;
            _currentStepItemData.SubModelPreviewFontSize = prevFontSize;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            tmp,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            _currentStepItemData.PaddingUnit,
                            true

                        );
        });

        // The font colour picker uses the same preview and commit pattern, with no flag to force
        // on.
        EventDelegate.Add(m_Button_Color.onClick, delegate ()
        {
            // Only the colour and the shared global flag are captured, because the font colour has
            // no enable flag to force on.
            Color prevColor = _currentStepItemData.SubModelPreviewFontColor;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;

            // The dialog opens at the step's current font colour.
            Ins_ColorPickerDialog cpd = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), _currentStepItemData.SubModelPreviewFontColor, true);
            cpd.onColorChange = delegate (Color newColor)
            {
                // Live font colour preview, written straight to the step.
                _currentStepItemData.SubModelPreviewFontColor = newColor;
            };

            //Undo the preview when close the color picker.
            cpd.onClose = delegate ()
            {
                // Closing the picker commits the last previewed colour after the original colour
                // is restored.
                Color tmp = _currentStepItemData.SubModelPreviewFontColor;
                // The object is reset to the pre-picker colour, and the last previewed colour in
                // tmp goes to the wrapper. This happens on every close, even when no colour was
                // chosen.
                _currentStepItemData.SubModelPreviewFontColor = prevColor;
                _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                    (
                                _currentStepItemData,
                                false,
                                _currentStepItemData.IsSubModelUseBackground,
                                _currentStepItemData.SubmodelPreviewBgColor,
                                _currentStepItemData.IsSubModelUseBorder,
                                _currentStepItemData.SubmodelPreviewBorderColor,
                                _currentStepItemData.SubmodelPreviewBorderThickness,
                                _currentStepItemData.SubmodelPreviewBorderRadius,
                                _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                                _currentStepItemData.SubModelPreviewMultiplierPos,
                                _currentStepItemData.SubModelPreviewFontFamily,
                                _currentStepItemData.SubModelPreviewFontStyle,
                                _currentStepItemData.SubModelPreviewFontSize,
                                tmp,
                                _currentStepItemData.SubmodelPreviewPaddingInMili,
                                _currentStepItemData.PaddingUnit,
                                true

                            );
            };
        });

        // Padding is typed in the step's PaddingUnit but stored in millimetres. This handler keeps
        // the stored vector in millimetres on every keystroke.
        EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate ()
        {
            // An empty or unparseable field leaves newValue at 0, so clearing the field previews
            // zero left padding. float.Parse reads the text with the current culture's number
            // format.
            float newValue = 0;
            try
            {
                newValue = float.Parse(m_Input_PaddingLeft.value);
            }
            catch { }
            // The number is converted from the display unit into millimetres before it is stored,
            // so the vector never holds display-unit values.
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // The vector's components are x = left, y = right, z = bottom and w = top. Only the
            // component for this field is replaced. The other three are copied from the current
            // vector, so edits in one field never reset another.
            _currentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(newValue, _currentStepItemData.SubmodelPreviewPaddingInMili.y, _currentStepItemData.SubmodelPreviewPaddingInMili.z, _currentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        // The whole vector is captured, not just x, because the commit restores the full vector.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate ()
        {
            // prevPadding is shared by all four padding fields, and each onSelected overwrites it.
            prevPadding = _currentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        // Restore the padding captured on select, then commit the whole edited vector through the
        // wrapper.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate ()
        {
            // tmp holds all four components. Only x was edited, so y, z and w are resent at their
            // current values.
            Vector4 tmp = _currentStepItemData.SubmodelPreviewPaddingInMili;
            _currentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            // The committed padding is passed in millimetres together with the unchanged
            // PaddingUnit.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                            (
                                        _currentStepItemData,
                                        false,
                                        _currentStepItemData.IsSubModelUseBackground,
                                        _currentStepItemData.SubmodelPreviewBgColor,
                                        _currentStepItemData.IsSubModelUseBorder,
                                        _currentStepItemData.SubmodelPreviewBorderColor,
                                        _currentStepItemData.SubmodelPreviewBorderThickness,
                                        _currentStepItemData.SubmodelPreviewBorderRadius,
                                        _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                                        _currentStepItemData.SubModelPreviewMultiplierPos,
                                        _currentStepItemData.SubModelPreviewFontFamily,
                                        _currentStepItemData.SubModelPreviewFontStyle,
                                        _currentStepItemData.SubModelPreviewFontSize,
                                        _currentStepItemData.SubModelPreviewFontColor,
                                        tmp,
                                        _currentStepItemData.PaddingUnit,
                                        true

                                    );
        });

        // Right padding goes in the y component, using the same parse and conversion steps as the
        // left field.
        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate ()
        {
            float newValue = 0;
            try
            {
                // Unparseable or empty text falls back to 0 before conversion.
                newValue = float.Parse(m_Input_PaddingRight.value);
            }
            catch { }
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Only y is replaced. x, z and w are copied from the current vector.
            _currentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(_currentStepItemData.SubmodelPreviewPaddingInMili.x, newValue, _currentStepItemData.SubmodelPreviewPaddingInMili.z, _currentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        // Snapshot of the full vector and the global flag for the right field.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate ()
        {
            prevPadding = _currentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate ()
        {
            // The edited vector is kept in tmp and the snapshot is restored before the wrapper
            // call.
            Vector4 tmp = _currentStepItemData.SubmodelPreviewPaddingInMili;
            _currentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                            (
                                        _currentStepItemData,
                                        false,
                                        _currentStepItemData.IsSubModelUseBackground,
                                        _currentStepItemData.SubmodelPreviewBgColor,
                                        _currentStepItemData.IsSubModelUseBorder,
                                        _currentStepItemData.SubmodelPreviewBorderColor,
                                        _currentStepItemData.SubmodelPreviewBorderThickness,
                                        _currentStepItemData.SubmodelPreviewBorderRadius,
                                        _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                                        _currentStepItemData.SubModelPreviewMultiplierPos,
                                        _currentStepItemData.SubModelPreviewFontFamily,
                                        _currentStepItemData.SubModelPreviewFontStyle,
                                        _currentStepItemData.SubModelPreviewFontSize,
                                        _currentStepItemData.SubModelPreviewFontColor,
                                        tmp,
                                        _currentStepItemData.PaddingUnit,
                                        true

                                    );
        });

        // Bottom padding goes in the z component, with the same 0 fallback and millimetre
        // conversion.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate ()
        {
            float newValue = 0;
            try
            {
                newValue = float.Parse(m_Input_PaddingBottom.value);
            }
            catch { }
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Only z is replaced in the stored vector.
            _currentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(_currentStepItemData.SubmodelPreviewPaddingInMili.x, _currentStepItemData.SubmodelPreviewPaddingInMili.y, newValue, _currentStepItemData.SubmodelPreviewPaddingInMili.w);
        });

        // Snapshot for the bottom field, written to the same shared prevPadding.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate ()
        {
            prevPadding = _currentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate ()
        {
            // Commit for the bottom field: restore the snapshot, then send the edited vector.
            Vector4 tmp = _currentStepItemData.SubmodelPreviewPaddingInMili;
            _currentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                            (
                                        _currentStepItemData,
                                        false,
                                        _currentStepItemData.IsSubModelUseBackground,
                                        _currentStepItemData.SubmodelPreviewBgColor,
                                        _currentStepItemData.IsSubModelUseBorder,
                                        _currentStepItemData.SubmodelPreviewBorderColor,
                                        _currentStepItemData.SubmodelPreviewBorderThickness,
                                        _currentStepItemData.SubmodelPreviewBorderRadius,
                                        _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                                        _currentStepItemData.SubModelPreviewMultiplierPos,
                                        _currentStepItemData.SubModelPreviewFontFamily,
                                        _currentStepItemData.SubModelPreviewFontStyle,
                                        _currentStepItemData.SubModelPreviewFontSize,
                                        _currentStepItemData.SubModelPreviewFontColor,
                                        tmp,
                                        _currentStepItemData.PaddingUnit,
                                        true

                                    );
        });

        // Top padding goes in the w component, with the same 0 fallback and millimetre conversion.
        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate ()
        {
            float newValue = 0;
            try
            {
                newValue = float.Parse(m_Input_PaddingTop.value);
            }
            catch { }
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // Only w is replaced in the stored vector.
            _currentStepItemData.SubmodelPreviewPaddingInMili = new Vector4(_currentStepItemData.SubmodelPreviewPaddingInMili.x, _currentStepItemData.SubmodelPreviewPaddingInMili.y, _currentStepItemData.SubmodelPreviewPaddingInMili.z, newValue);
        });

        // Snapshot for the top field.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate ()
        {
            prevPadding = _currentStepItemData.SubmodelPreviewPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsSubModelPreviewUseGlobalStyle;
        });

        // Commit for the top field, following the same restore-then-send order as the other
        // padding fields.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate ()
        {
            Vector4 tmp = _currentStepItemData.SubmodelPreviewPaddingInMili;
            _currentStepItemData.SubmodelPreviewPaddingInMili = prevPadding;
            _currentStepItemData.IsSubModelPreviewUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                            (
                                        _currentStepItemData,
                                        false,
                                        _currentStepItemData.IsSubModelUseBackground,
                                        _currentStepItemData.SubmodelPreviewBgColor,
                                        _currentStepItemData.IsSubModelUseBorder,
                                        _currentStepItemData.SubmodelPreviewBorderColor,
                                        _currentStepItemData.SubmodelPreviewBorderThickness,
                                        _currentStepItemData.SubmodelPreviewBorderRadius,
                                        _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                                        _currentStepItemData.SubModelPreviewMultiplierPos,
                                        _currentStepItemData.SubModelPreviewFontFamily,
                                        _currentStepItemData.SubModelPreviewFontStyle,
                                        _currentStepItemData.SubModelPreviewFontSize,
                                        _currentStepItemData.SubModelPreviewFontColor,
                                        tmp,
                                        _currentStepItemData.PaddingUnit,
                                        true

                                    );
        });

        // The item text must be a LengthUnitT member name. The stored millimetre padding is passed
        // unchanged, so only the displayed numbers change with the unit.
        m_PopUpRoot_Unit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // Enum.Parse is called without ignoreCase, so the item text has to match the member
            // name's case exactly. It is parsed before the call is made.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeSubModelPreview
                 (
                            _currentStepItemData,
                            false,
                            _currentStepItemData.IsSubModelUseBackground,
                            _currentStepItemData.SubmodelPreviewBgColor,
                            _currentStepItemData.IsSubModelUseBorder,
                            _currentStepItemData.SubmodelPreviewBorderColor,
                            _currentStepItemData.SubmodelPreviewBorderThickness,
                            _currentStepItemData.SubmodelPreviewBorderRadius,
                            _currentStepItemData.IsShowSubmodelPreviewMultiplier,
                            _currentStepItemData.SubModelPreviewMultiplierPos,
                            _currentStepItemData.SubModelPreviewFontFamily,
                            _currentStepItemData.SubModelPreviewFontStyle,
                            _currentStepItemData.SubModelPreviewFontSize,
                            _currentStepItemData.SubModelPreviewFontColor,
                            _currentStepItemData.SubmodelPreviewPaddingInMili,
                            (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                            true

                        );
        };
    }

    /// <summary>
    /// Copies the current step's sub-model preview style into the widgets. Nothing happens while no
    /// step is bound. It is also the handler for the global style events, so it has to tolerate
    /// being called at any time.
    /// </summary>
    protected override void InitComponents()
    {
        // This return also covers a selection whose cached step data was null, in which case the
        // widgets keep showing their previous values.
        if (_currentStepItemData == null)
            return;

        //Builder-wide things.
        if (!_currentStepItemData.IsSubModelPreviewUseGlobalStyle)
        {
            // Revert and update-global only make sense while the step has its own style. Both are
            // disabled whenever the step follows the global style.
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        // IsChecked mirrors the stored flag. The checkbox click handlers rely on this refresh
        // instead of toggling the box themselves.
        m_Button_Colors_Fill_CheckBox.IsChecked = _currentStepItemData.IsSubModelUseBackground;
        // The tile sprite is tinted with the stored fill colour, even when the fill is off.
        m_Sprite_Colors_Fill_Tile.color = _currentStepItemData.SubmodelPreviewBgColor;

        // The border checkbox follows the stored flag in the same way, including after a thickness
        // or radius commit that forced it on.
        m_Button_Colors_Border_CheckBox.IsChecked = _currentStepItemData.IsSubModelUseBorder;
        // A field that has focus is not overwritten. The live preview raises refresh events while
        // the user types, and resetting the text would fight the input.
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set(_currentStepItemData.SubmodelPreviewBorderThickness + "px", false);
        // The border tile shows the stored border colour.
        m_Sprite_Colors_Border_Tile.color = _currentStepItemData.SubmodelPreviewBorderColor;

        // The radius is written without a suffix, which matches the onChange parser. That parser
        // does not strip "px".
        if (!m_Input_Border_Radius.isSelected)
            m_Input_Border_Radius.Set((_currentStepItemData.SubmodelPreviewBorderRadius).ToString() ?? "", false);

        // Tab 0 is shown when the multiplier is visible, and tab 1 when it is hidden.
        m_TabControl_Visiblity.SetActiveTab(_currentStepItemData.IsShowSubmodelPreviewMultiplier ? 0 : 1, false);

        // The popup label is set directly from the stored family and style, so a value that does
        // not appear in the menu still shows as text.
        m_PopUpRoot_Typeface.valueLabel.text = _currentStepItemData.SubModelPreviewFontFamily;
        // FontStyle.ToString gives the member name, the same form the weight popup parses.
        m_PopUpRoot_Weight.valueLabel.text = _currentStepItemData.SubModelPreviewFontStyle.ToString();

        // An unfocused size field is overwritten with the stored size on each refresh.
        if (!m_Input_Size.isSelected)
            m_Input_Size.Set((_currentStepItemData.SubModelPreviewFontSize).ToString() ?? "", false);

        // The font colour sprite follows the stored colour.
        m_Sprite_Color.color = _currentStepItemData.SubModelPreviewFontColor;

        // The stored millimetres are converted back to the display unit, rounded to 3 places by
        // the final argument, so that the fields read in the unit chosen in the unit popup.
        if (!m_Input_PaddingLeft.isSelected)
            m_Input_PaddingLeft.Set((Ins_StyleHelper.LengthUnit.ConvertUnits((float)(_currentStepItemData.SubmodelPreviewPaddingInMili.x), Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3)).ToString() ?? "", false);
        // The right field shows the y component, using the same conversion and 3-place rounding.
        if (!m_Input_PaddingRight.isSelected)
            m_Input_PaddingRight.Set((Ins_StyleHelper.LengthUnit.ConvertUnits((float)(_currentStepItemData.SubmodelPreviewPaddingInMili.y), Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3)).ToString() ?? "", false);
        // The bottom field shows the z component.
        if (!m_Input_PaddingBottom.isSelected)
            m_Input_PaddingBottom.Set((Ins_StyleHelper.LengthUnit.ConvertUnits((float)(_currentStepItemData.SubmodelPreviewPaddingInMili.z), Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3)).ToString() ?? "", false);
        // The top field shows the w component.
        if (!m_Input_PaddingTop.isSelected)
            m_Input_PaddingTop.Set((Ins_StyleHelper.LengthUnit.ConvertUnits((float)(_currentStepItemData.SubmodelPreviewPaddingInMili.w), Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3)).ToString() ?? "", false);

        // The unit label uses the enum member name, which matches the form the unit popup parses.
        m_PopUpRoot_Unit.valueLabel.text = _currentStepItemData.PaddingUnit.ToString();

        // The layout runs last because the multiplier count decides whether widget 2 takes space.
        UpdateStyleWidgets();
    }


    // Cleans up the bindings in EventDelegate.
    protected override void CleanUp()
    {
        // Remove is passed the same method group as the earlier Add, so it can match the
        // registered delegate.
        EventDelegate.Remove(Ins_StyleData.onChangedSubModel, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedSubModelStyle, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // The static selection event is unhooked with the same method group used in
        // InitEventHandlers.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;

        // The step may be null if nothing was ever bound, so the step events are only detached
        // when a step exists.
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onSubModelDataChanged -= InitComponents;
            _currentStepItemData.onSubModelStyleChanged -= InitComponents;
        }
    }

    #endregion
    #region Private Methods
    /// <summary>
    /// Stacks the child widgets top to bottom by rewriting their anchors, then sizes this panel to
    /// their total height. Index 2 is hidden when the multiplier count is below 2, and it takes no
    /// space. For example, with heights 20, 30 and 40 and index 2 hidden, the tops are 0 and -20,
    /// the bottoms are -20 and -50, and the panel height is 50.
    /// </summary>
    private void UpdateStyleWidgets()
    {
        // With no list assigned, nothing is laid out and the panel height is left unchanged.
        if (m_WidgetList_childWidgetList == null)
            return;

        // temp is the running offset from the panel's top and ends as the total height of the
        // visible children.
        int temp = 0;
        // Every child is visited in list order, and each visible one starts where the previous
        // visible one ended.
        for (int i = 0; i < m_WidgetList_childWidgetList.Count; i++)
        {
            // Only position 2 in the list depends on the multiplier count, so reordering
            // m_WidgetList_childWidgetList in the scene changes which widget is hidden.
            if (i == 2 && _currentStepItemData != null && _currentStepItemData.SubmMdelPreivewMultiplierCount < 2)
            {
                // A hidden child adds nothing to temp, and its anchors are left as they were.
                m_WidgetList_childWidgetList[i].gameObject.SetActive(false);
                // Skipping the anchor and height steps is what lets the next child move up into
                // the freed space.
                continue;
            }
            // Children are re-enabled on every pass, so a widget hidden earlier comes back once
            // the count reaches 2 or more.
            m_WidgetList_childWidgetList[i].gameObject.SetActive(true);
            // Offsets are negative because each child sits below the panel's top edge. The first
            // visible child gets a top of 0.
            m_WidgetList_childWidgetList[i].topAnchor.absolute = -temp;
            // temp advances by this child's own height, so the bottom anchor lands exactly one
            // height below the top.
            temp += m_WidgetList_childWidgetList[i].height;
            m_WidgetList_childWidgetList[i].bottomAnchor.absolute = -temp;

            // Changing the anchor offsets alone does not move the widget. It has to be told to
            // recompute its anchors on the next update.
            m_WidgetList_childWidgetList[i].ForceToUpdateAnchorsInNextUpdate();
        }
        // The panel's own widget takes the summed height. An empty list, or a list with every
        // child hidden, gives a height of 0.
        GetComponent<UIWidget>().height = temp;
    }

    /// <summary>
    /// Rebinds the panel when the page view selects a sub-model preview. Selections of other
    /// component types are ignored, and the panel keeps its current step in that case.
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        // Only a sub-model preview selection is handled. Any other selection type, or no current
        // page view, leaves the binding and the widgets untouched.
        if (Ins_PageDesign_PageView.Current != null && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview)
        {
            // The same step is already bound. Returning here avoids a second subscription and a
            // needless refresh.
            if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta != null &&
                _currentStepItemData == Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData)
                return;

            // Unsubscribe from the old step before switching, otherwise that step would keep
            // refreshing this panel after it is deselected.
            if (_currentStepItemData != null)
            {
                // These are the same handlers that were added at bind time, so the old step stops
                // refreshing the panel.
                _currentStepItemData.onSubModelDataChanged -= InitComponents;
                _currentStepItemData.onSubModelStyleChanged -= InitComponents;
            }

            // With no step item meta, the old subscriptions are already removed but
            // _currentStepItemData still points to the old step. InitComponents is not called.
            if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
                return;

            // The new step comes from the selection's cached data and may itself be null.
            _currentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;

            // If the cached data is null, _currentStepItemData becomes null, no events are
            // attached, and the InitComponents call below returns at once.
            if (_currentStepItemData != null)
            {
                // The step's own change events refresh the panel when the wrapper applies an edit.
                _currentStepItemData.onSubModelDataChanged += InitComponents;
                _currentStepItemData.onSubModelStyleChanged += InitComponents;
            }

            // The refresh runs right after the switch, so the widgets show the new step before any
            // of its events fire.
            InitComponents();
        }
    }
    #endregion
}
