/*
 * Edits the style of the selected color guide box: fill, border, radius, color-name text, padding
 * and spacing. HandleOnSelectingComponentChanged binds the panel to the item data of the current
 * selection and subscribes InitComponents to that item's change events. InitEventHandlers wires
 * the controls to handlers that either preview an edit by writing straight into the item data, or
 * commit it through _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide. Text inputs
 * share snapshot fields that are filled on focus and read on blur, so an input's onSelected must
 * run before its onDeselected. Lengths are kept in millimetres and converted to PaddingUnit only
 * for display and typing. CleanUp removes the subscriptions to static events and to the bound
 * item.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_Properties_ColorGuide : Base_PageDesign_Property
{
    /// <summary>
    /// Laid out again and scrolled to the top by Reposition, which runs after Start and after each
    /// rebind to a new color guide.
    /// </summary>
    public UIFlow m_Flow;
    public UIScrollView m_ScrollView;

    /// <summary>
    /// InitComponents enables both buttons only while the bound item has its own style rather than
    /// the global one, and it updates them on every refresh.
    /// </summary>
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;

    /// <summary>
    /// Fill group: the checkbox toggles the fill flag, the tile opens a color picker, and the
    /// sprite is tinted with the stored fill color.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Border group: the thickness can come from the popup or from the text input, and both paths
    /// switch the border on when they commit.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// The radius can be picked from the popup or typed as a plain integer; neither path changes
    /// whether the border is used.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Border_Radius;

    /// <summary>
    /// The tab control only mirrors the visibility flag; the On and Off buttons do the committing.
    /// </summary>
    public SBTabControl m_TabControl_FontVisibility;
    public SBButton m_Button_FontVisibility_On;
    public SBButton m_Button_FontVisibility_Off;

    /// <summary>
    /// InitComponents writes the popup labels from the data, but the handlers parse the text of the
    /// chosen menu item, so each menu must hold values in the form its handler expects.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_FontTypeface;
    public SBPopupListRoot m_PopUpRoot_FontWeight;
    public SBPopupListRoot m_PopUpRoot_FontSize;
    /// <summary>
    /// The typed font size; the popup above it offers preset sizes for the same value.
    /// </summary>
    public UIInput m_Input_FontSize;
    public SBButton m_Button_FontColor;
    public UISprite m_Sprite_FontColor;

    /// <summary>
    /// The padding inputs show and accept values in the item's PaddingUnit. m_PopUpRoot_Unit
    /// changes that unit for these inputs and for the spacing inputs.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    public SBPopupListRoot m_PopUpRoot_Unit;

    /// <summary>
    /// The spacing inputs edit the two components of the millimetre spacing vector.
    /// m_PopUpRoot_SpacingUnit sets the same PaddingUnit as m_PopUpRoot_Unit.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    /// <summary>
    /// The item data the panel is bound to. Only HandleOnSelectingComponentChanged assigns it, and
    /// it stays null until a color guide with item data is selected. Every handler reads and writes
    /// it directly.
    /// </summary>
    private Ins_ColorGuideItemData _currentColorGuideItemData;

    /// <summary>
    /// Snapshot fields. A text input's onSelected handler fills them and the same input's
    /// onDeselected handler reads them back to roll back the live preview before committing. The
    /// inputs share these fields, so a snapshot belongs to the input that was focused last. The
    /// color tiles keep their snapshots in locals instead.
    /// </summary>
    private bool prevUseGlobal;
    private bool prevUseBorder;
    private int prevBorderThickness;
    private int prevBorderRadius;
    private float prevScale;
    private int prevFontSize;
    /// <summary>
    /// The millimetre padding from before the current edit; one vector holds all four sides.
    /// </summary>
    private Vector4 prevPadding;
    private Vector2 prevAssemblyMargin;

    /// <summary>
    /// Bind to the current selection before base.Start so that InitComponents has data to show.
    /// Reposition runs last, once the controls are filled in.
    /// </summary>
    public override void Start()
    {
        HandleOnSelectingComponentChanged();
        base.Start();
        Reposition();
    }

    /// <summary>
    /// Lays out the flow again and scrolls back to the top after content has changed.
    /// </summary>
    private void Reposition()
    {
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Copies the current item data into every control. It runs on selection changes, on the item's
    /// data and style events, and on the shared style events, so it must not commit anything. Text
    /// inputs that have focus are left alone so that a refresh cannot overwrite what the user is
    /// typing. It does nothing when no color guide item is selected.
    /// </summary>
    protected override void InitComponents()
    {
        if (_currentColorGuideItemData == null)
        {
            return;
        }

        // Revert and update-global only make sense once the box has its own style; while it
        // follows the global style both are disabled.
        if (!_currentColorGuideItemData.IsPartColorGuideUseGlobalStyle)
        {
            // Only these two buttons change here; the style controls below stay editable whether
            // or not the box follows the global style.
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        m_Button_Colors_Fill_CheckBox.IsChecked = _currentColorGuideItemData.IsPartColorGuideUseBackground;
        // The tile is tinted with the stored fill color even when the fill is switched off, and
        // the fill picker opens on that same stored color.
        m_Sprite_Colors_Fill_Tile.color = _currentColorGuideItemData.PartColorGuideBgColor;

        m_Button_Colors_Border_CheckBox.IsChecked = _currentColorGuideItemData.IsPartColorGuideUseBorder;
        // Shown with a "px" suffix. The onChange parser only runs while the field has focus,
        // removes the suffix, and treats text it cannot parse as 0.
        if (!m_Input_Colors_Border.isSelected)
        {
            // For example, a stored thickness of 2 appears as "2px", and later typing either "3px"
            // or "3" stores 3.
            m_Input_Colors_Border.Set(_currentColorGuideItemData.PartColorGuideBorderThickness.ToString() + "px", false);
        }

        m_Sprite_Colors_Border_Tile.color = _currentColorGuideItemData.PartColorGuideBorderColor;
        if (!m_Input_Border_Radius.isSelected)
        {
            // The radius is shown with no suffix, and its parser does not strip one, so "4px"
            // typed into this field is read as 0.
            m_Input_Border_Radius.Set(_currentColorGuideItemData.PartColorGuideBorderRadius.ToString() ?? "", false);
        }

        // Tab 0 is shown when the color name is visible and tab 1 when it is hidden.
        m_TabControl_FontVisibility.SetActiveTab(_currentColorGuideItemData.IsShowColorName ? 0 : 1, false);

        m_PopUpRoot_FontTypeface.valueLabel.text = _currentColorGuideItemData.PartColorGuideFontFamily;
        // FontStyle.ToString gives the enum member name, such as Bold, which is the same text the
        // weight popup passes to Enum.Parse.
        m_PopUpRoot_FontWeight.valueLabel.text = _currentColorGuideItemData.PartColorGuideFontStyle.ToString();
        if (!m_Input_FontSize.isSelected)
        {
            // Shown as a bare integer, such as 12, which matches the int.Parse used by the
            // font-size input.
            m_Input_FontSize.Set(_currentColorGuideItemData.PartColorGuideFontSize.ToString() ?? "", false);
        }

        m_Sprite_FontColor.color = _currentColorGuideItemData.PartColorGuideFontColor;

        // Padding is stored in millimetres and converted into PaddingUnit for display, with 3
        // passed to ConvertUnits. Vector components: x is left, y is right, z is bottom, w is top.
        if (!m_Input_PaddingLeft.isSelected)
        {
            m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!m_Input_PaddingRight.isSelected)
        {
            m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!m_Input_PaddingBottom.isSelected)
        {
            m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!m_Input_PaddingTop.isSelected)
        {
            m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        // Spacing uses the same display unit as the padding.
        if (!m_Input_SpacingX.isSelected)
        {
            m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        if (!m_Input_SpacingY.isSelected)
        {
            m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentColorGuideItemData.PaddingUnit, 3).ToString() ?? "", false);
        }

        // Both unit labels come from the single PaddingUnit, so after a refresh they always show
        // the same unit.
        m_PopUpRoot_Unit.valueLabel.text = _currentColorGuideItemData.PaddingUnit.ToString();
        m_PopUpRoot_SpacingUnit.valueLabel.text = _currentColorGuideItemData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Every edit goes through the same pattern. While a value is being edited, the item data is
    /// changed directly as a live preview. When the edit ends (deselect or dialog close), the data
    /// is rolled back to a snapshot and the final value is passed to
    /// Ins_PageDesign_StepItem_ChangePartColorGuide. Popups and checkboxes have no preview phase
    /// and commit at once. Handlers registered here are removed in CleanUp.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // A static event. CleanUp removes this subscription, and the handler ignores selections
        // that are not color guides.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;
        // Passes the item's own current values back with true in the two flag positions; whatever
        // the wrapper does with those flags decides what "revert" restores.
        EventDelegate.Add(this.m_Button_Revert.onClick, delegate ()
        {
            // 기존에 설정되어있던 Style 값으로 되돌림.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                true,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                true
            );
        });

        // Pushes this box's current values into CurrentStyleData so that every color guide shares
        // them.
        EventDelegate.Add(this.m_Button_UpdateGlobal.onClick, delegate ()
        {
            // 컴포넌트 스타일 전체 공통으로 변경
            this._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(
                this.CurrentStyleData,
                _currentColorGuideItemData,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Shared style events can change what this box displays even when the box itself did not
        // change, so the panel refreshes on them too.
        EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, InitComponents);
        // Refreshes when the shared padding unit changes. Because InitComponents skips focused
        // inputs, a field the user is typing in keeps its text.
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        // Color
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate
        {
            // The new fill flag is the negation of the stored one; the checkbox's own IsChecked is
            // not read. Every other argument repeats the current data, so only the fill flag
            // changes in the committed step.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                !_currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Enables the fill immediately so the preview shows the color while the dialog is open.
        // The enable flag and the color are captured first, in locals that shadow the fields, so
        // that onClose can restore them. The fill is always committed as enabled.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate
        {
            // Captured before the fill flag is forced on below, so prevUseBG holds the user's real
            // setting and not the preview value.
            Color prevColor = _currentColorGuideItemData.PartColorGuideBgColor;
            bool prevUseBG = _currentColorGuideItemData.IsPartColorGuideUseBackground;
            bool prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            // Turning the flag on before the dialog opens lets the data carry a visible fill for
            // the color being picked; on close, prevUseBG puts the real setting back.
            _currentColorGuideItemData.IsPartColorGuideUseBackground = true;

            // The picker is anchored to the tile's widget and starts from the stored fill color.
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), _currentColorGuideItemData.PartColorGuideBgColor, true);
            dialog.onColorChange = delegate (Color newColor)
            {
                // Runs on every color change inside the dialog, so the item data follows each
                // pick. Nothing is committed until onClose.
                _currentColorGuideItemData.PartColorGuideBgColor = newColor;
                _currentColorGuideItemData.IsPartColorGuideUseBackground = true;
            };
            // Restore-then-commit: the picked color is read first, the fields the live preview
            // changed are put back to their values from before the dialog opened, and only then is
            // the change committed with the picked color. Committing without the restore would
            // hand the wrapper a before-state that already equals the after-state, so the step it
            // records could not return to the old color.
            dialog.onClose = delegate
            {
                // Read the final preview color before the restore below overwrites it; after that
                // line the picked color exists only in this local.
                Color color = _currentColorGuideItemData.PartColorGuideBgColor;
                _currentColorGuideItemData.PartColorGuideBgColor = prevColor;
                _currentColorGuideItemData.IsPartColorGuideUseBackground = prevUseBG;
                // The preview path never touches the global-style flag, but it is put back as
                // well, so the committed change sees exactly the flag the box had when the dialog
                // opened.
                _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                // All arguments except the fill flag and the color are read after the restore, so
                // they carry the values from before the dialog opened.
                this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                    _currentColorGuideItemData,
                    false,
                    _currentColorGuideItemData.ContentRect,
                    true,
                    color,
                    _currentColorGuideItemData.IsPartColorGuideUseBorder,
                    _currentColorGuideItemData.PartColorGuideBorderColor,
                    _currentColorGuideItemData.PartColorGuideBorderThickness,
                    _currentColorGuideItemData.PartColorGuideBorderRadius,
                    _currentColorGuideItemData.IsShowColorName,
                    _currentColorGuideItemData.PartColorGuideFontFamily,
                    _currentColorGuideItemData.PartColorGuideFontStyle,
                    _currentColorGuideItemData.PartColorGuideFontSize,
                    _currentColorGuideItemData.PartColorGuideFontColor,
                    _currentColorGuideItemData.PartColorGuidePaddingInMili,
                    _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    _currentColorGuideItemData.PaddingUnit,
                    useUndo: true
                );
            };
        });

        // Border
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate
        {
            // Border toggle, shaped like the fill checkbox: only the border flag is negated, and
            // every other value passes through unchanged.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                !_currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Mirrors the fill tile: enable the border for the preview, snapshot it, and restore it on
        // close before committing with border use set to true.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate
        {
            // The same snapshot as the fill tile, taken before the border flag is forced on. These
            // locals shadow the prevUseBorder and prevUseGlobal fields, so they leave a pending
            // text-input snapshot alone.
            Color prevColor = _currentColorGuideItemData.PartColorGuideBorderColor;
            bool prevUseBorder = _currentColorGuideItemData.IsPartColorGuideUseBorder;
            bool prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            _currentColorGuideItemData.IsPartColorGuideUseBorder = true;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentColorGuideItemData.PartColorGuideBorderColor, true);
            dialog.onColorChange = delegate (Color newColor)
            {
                // The live preview writes the color and keeps the border flag on for the whole
                // time the dialog is open.
                _currentColorGuideItemData.PartColorGuideBorderColor = newColor;
                _currentColorGuideItemData.IsPartColorGuideUseBorder = true;
            };
            dialog.onClose = delegate
            {
                // Reads the picked border color before the three restores below put back the
                // pre-dialog color, border flag and global-style flag.
                Color color = _currentColorGuideItemData.PartColorGuideBorderColor;
                _currentColorGuideItemData.PartColorGuideBorderColor = prevColor;
                _currentColorGuideItemData.IsPartColorGuideUseBorder = prevUseBorder;
                _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                    _currentColorGuideItemData,
                    false,
                    _currentColorGuideItemData.ContentRect,
                    _currentColorGuideItemData.IsPartColorGuideUseBackground,
                    _currentColorGuideItemData.PartColorGuideBgColor,
                    true,
                    color,
                    _currentColorGuideItemData.PartColorGuideBorderThickness,
                    _currentColorGuideItemData.PartColorGuideBorderRadius,
                    _currentColorGuideItemData.IsShowColorName,
                    _currentColorGuideItemData.PartColorGuideFontFamily,
                    _currentColorGuideItemData.PartColorGuideFontStyle,
                    _currentColorGuideItemData.PartColorGuideFontSize,
                    _currentColorGuideItemData.PartColorGuideFontColor,
                    _currentColorGuideItemData.PartColorGuidePaddingInMili,
                    _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    _currentColorGuideItemData.PaddingUnit,
                    useUndo: true
                );
            };
        });
        // Choosing a thickness from the list also turns the border on. The item text must parse as
        // an int, and there is no catch around the parse.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // For example, a menu item with the text "3" commits thickness 3 with the border on,
            // whatever the border flag was before. Text that is not an integer makes int.Parse
            // throw, because there is no catch here.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                true,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                int.Parse(item.OriginalText),
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        };
        // Live preview only: writes straight into the item data with no commit. Changes made by
        // code (InitComponents calls Set) are skipped by the isSelected check, so refreshing the
        // panel never feeds back into the data.
        EventDelegate.Add(m_Input_Colors_Border.onChange, delegate
        {
            // Text set by InitComponents never reaches the data: that method skips focused fields,
            // and this handler skips unfocused ones.
            if (!m_Input_Colors_Border.isSelected) return;
            try
            {
                // Example: "12px" becomes "12" and parses to 12. "12 px" becomes "12 " and still
                // parses, because int.Parse accepts trailing white space. An empty field, or "px"
                // alone, lands in the catch and previews 0.
                _currentColorGuideItemData.PartColorGuideBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                _currentColorGuideItemData.PartColorGuideBorderThickness = 0;
            }
            // Typing a thickness previews the border as switched on. onDeselected restores the
            // flag from prevUseBorder and then commits it as true.
            _currentColorGuideItemData.IsPartColorGuideUseBorder = true;
        });
        // Snapshot taken on focus so that onDeselected can roll back the live edits made by
        // onChange before committing. The snapshot lives in fields, not locals, because the three
        // handlers share it.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate
        {
            // The border flag is captured as well, because onChange forces it on during the edit.
            prevUseBorder = _currentColorGuideItemData.IsPartColorGuideUseBorder;
            prevBorderThickness = _currentColorGuideItemData.PartColorGuideBorderThickness;
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
        });
        // Same restore-then-commit order as the color dialogs: the typed thickness is kept in a
        // local, the data goes back to the snapshot from onSelected, and the wrapper then receives
        // the typed value. Border use is always committed as true here, matching the live preview.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate
        {
            // Once the next line restores the snapshot, the typed thickness exists only in this
            // local.
            int thickness = _currentColorGuideItemData.PartColorGuideBorderThickness;
            _currentColorGuideItemData.PartColorGuideBorderThickness = prevBorderThickness;
            _currentColorGuideItemData.IsPartColorGuideUseBorder = prevUseBorder;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                true,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                thickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Radius popup: commits at once, using the parsed menu text as the radius, and leaves the
        // border flag as it is. int.Parse has no catch, so the menu must contain only integer
        // text.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                int.Parse(item.OriginalText),
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        };
        EventDelegate.Add(m_Input_Border_Radius.onChange, delegate
        {
            // The same focus check as the thickness input, so only typing produces a radius
            // preview.
            if (!m_Input_Border_Radius.isSelected) return;
            try
            {
                // A plain int.Parse with no suffix handling: "6" previews 6, while "6px", "6.5" or
                // an empty field preview 0.
                _currentColorGuideItemData.PartColorGuideBorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                _currentColorGuideItemData.PartColorGuideBorderRadius = 0;
            }
        });
        // Only the radius and the global-style flag are captured, because the radius preview
        // writes nothing else.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, delegate
        {
            prevBorderRadius = _currentColorGuideItemData.PartColorGuideBorderRadius;
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
        });
        // Restore-then-commit for the radius: the typed radius is saved, the data goes back to the
        // snapshot from onSelected, then the wrapper commits the typed value so that the recorded
        // change goes from the old radius to the new one.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, delegate
        {
            // Unlike the thickness path, the border flag is neither restored nor forced here,
            // because editing the radius never changes it.
            int radius = _currentColorGuideItemData.PartColorGuideBorderRadius;
            _currentColorGuideItemData.PartColorGuideBorderRadius = prevBorderRadius;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                radius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true);
        });

        // Font
        EventDelegate.Add(m_Button_FontVisibility_On.onClick, delegate
        {
            // Commits a fixed true for the name visibility rather than toggling it. A click on the
            // button that is already active still calls the wrapper with the same value.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                true,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        EventDelegate.Add(m_Button_FontVisibility_Off.onClick, delegate
        {
            // The counterpart of the On button; it commits false, which InitComponents shows as
            // tab 1.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                false,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // The menu text is committed as the font family without parsing, so any item text is
        // accepted as it is.
        m_PopUpRoot_FontTypeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                item.OriginalText,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        };
        // The menu text must be a FontStyle name, because Enum.Parse throws on anything else.
        m_PopUpRoot_FontWeight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // This Enum.Parse overload is case-sensitive. An item reading "bold" throws, while
            // "Bold" parses to FontStyle.Bold. The valid names are those of UnityEngine.FontStyle:
            // Normal, Bold, Italic and BoldAndItalic.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        };
        m_PopUpRoot_FontSize.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // Font size from the popup: the menu text must be an integer, because int.Parse has no
            // catch here. The value is committed at once, with no preview.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                int.Parse(item.OriginalText),
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        };
        // Live preview of the font size; the isSelected check ignores values written by code.
        // Unlike the other inputs, text that int.Parse rejects keeps the previous size instead
        // of 0.
        EventDelegate.Add(m_Input_FontSize.onChange, delegate
        {
            if (!m_Input_FontSize.isSelected) return;
            try
            {
                // Example: typing "1" and then "14" previews 1 and then 14. Typing "14a" next
                // fails the parse, so the preview stays at 14.
                _currentColorGuideItemData.PartColorGuideFontSize = int.Parse(m_Input_FontSize.value);
            }
            catch
            {
            }
        });
        // Captured on focus so that onDeselected can put the size back before committing. No other
        // input uses prevFontSize.
        EventDelegate.Add(m_Input_FontSize.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevFontSize = _currentColorGuideItemData.PartColorGuideFontSize;
        });
        // Restore-then-commit for the font size: keep the typed size, roll back to the snapshot
        // from onSelected, then commit the typed size.
        EventDelegate.Add(m_Input_FontSize.onDeselected, delegate
        {
            // Holds the last size that parsed. That size is what gets committed, even when the
            // field still shows text that did not parse.
            int fontSize = _currentColorGuideItemData.PartColorGuideFontSize;
            _currentColorGuideItemData.PartColorGuideFontSize = prevFontSize;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                fontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // The font color dialog changes only the color, so no enable flag is snapshotted.
        // prevUseGlobal here is a local that shadows the field of the same name.
        EventDelegate.Add(m_Button_FontColor.onClick, delegate
        {
            Color prevColor = _currentColorGuideItemData.PartColorGuideFontColor;
            bool prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_FontColor.GetComponent<UIWidget>(), _currentColorGuideItemData.PartColorGuideFontColor, true);
            dialog.onColorChange = delegate (Color newColor)
            {
                // Live preview of the font color only; unlike the fill and border pickers, no flag
                // is forced on.
                _currentColorGuideItemData.PartColorGuideFontColor = newColor;
            };
            // Restore-then-commit for the font color. Unlike fill and border, no enable flag
            // changes here, so only the color and the global-style flag are put back.
            dialog.onClose = delegate
            {
                // The two restores below touch independent fields, so their order does not matter;
                // what matters is that the color is read first.
                Color color = _currentColorGuideItemData.PartColorGuideFontColor;
                _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                _currentColorGuideItemData.PartColorGuideFontColor = prevColor;
                this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                    _currentColorGuideItemData,
                    false,
                    _currentColorGuideItemData.ContentRect,
                    _currentColorGuideItemData.IsPartColorGuideUseBackground,
                    _currentColorGuideItemData.PartColorGuideBgColor,
                    _currentColorGuideItemData.IsPartColorGuideUseBorder,
                    _currentColorGuideItemData.PartColorGuideBorderColor,
                    _currentColorGuideItemData.PartColorGuideBorderThickness,
                    _currentColorGuideItemData.PartColorGuideBorderRadius,
                    _currentColorGuideItemData.IsShowColorName,
                    _currentColorGuideItemData.PartColorGuideFontFamily,
                    _currentColorGuideItemData.PartColorGuideFontStyle,
                    _currentColorGuideItemData.PartColorGuideFontSize,
                    color,
                    _currentColorGuideItemData.PartColorGuidePaddingInMili,
                    _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    _currentColorGuideItemData.PaddingUnit,
                    useUndo: true
                );
            };
        });

        // Margin
        EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate
        {
            // px starts at 0, so text that float.Parse rejects, including an empty field, previews
            // a padding of 0 instead of keeping the old one. float.Parse without a format provider
            // uses the current culture, so the decimal separator it accepts depends on that
            // culture.
            float px = 0;
            try
            {
                px = float.Parse(m_Input_PaddingLeft.value);
            }
            catch { }
            // The -1 passed here is where InitComponents and OnChangeUnit pass 3 when converting
            // for display. Whatever it controls inside ConvertUnits, the stored millimetre value
            // and the three-place figure shown in the field are produced with different arguments.
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Builds a new vector with only x replaced, so the other three sides keep their
            // current millimetre values.
            _currentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(px, _currentColorGuideItemData.PartColorGuidePaddingInMili.y, _currentColorGuideItemData.PartColorGuidePaddingInMili.z, _currentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        // Captures the whole padding vector and the global-style flag. All four padding inputs
        // share prevPadding.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restore-then-commit: the whole padding vector is swapped back to the snapshot from
        // onSelected, and the edited vector is committed. Since onSelected snapshots all four
        // sides, an edit to any one side commits as a single change.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate
        {
            // The edited vector, holding whatever the last onChange preview wrote.
            Vector4 newPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
            _currentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Right padding: the same parse, convert and preview steps as the left input, writing the
        // y component.
        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate
        {
            float px = 0;
            try
            {
                px = float.Parse(m_Input_PaddingRight.value);
            }
            catch { }
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            _currentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(_currentColorGuideItemData.PartColorGuidePaddingInMili.x, px, _currentColorGuideItemData.PartColorGuidePaddingInMili.z, _currentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // The same restore-then-commit as the left input, using the prevPadding snapshot taken by
        // this input's onSelected.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate
        {
            Vector4 newPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
            _currentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Bottom padding: the same steps as the left input, writing the z component.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate
        {
            float px = 0;
            try
            {
                px = float.Parse(m_Input_PaddingBottom.value);
            }
            catch { }
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            _currentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(_currentColorGuideItemData.PartColorGuidePaddingInMili.x, _currentColorGuideItemData.PartColorGuidePaddingInMili.y, px, _currentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restore-then-commit for the bottom side, using the vector captured when this input
        // gained focus.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate
        {
            Vector4 newPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
            _currentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Top padding: the same steps as the left input, writing the w component.
        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate
        {
            float px = 0;
            try
            {
                px = float.Parse(m_Input_PaddingTop.value);
            }
            catch { }
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            _currentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(_currentColorGuideItemData.PartColorGuidePaddingInMili.x, _currentColorGuideItemData.PartColorGuidePaddingInMili.y, _currentColorGuideItemData.PartColorGuidePaddingInMili.z, px);
        });
        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restore-then-commit for the top side, using the vector captured when this input gained
        // focus.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate
        {
            Vector4 newPadding = _currentColorGuideItemData.PartColorGuidePaddingInMili;
            _currentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // After the commit, OnChangeUnit rewrites every length field in the new unit. The stored
        // millimetre values are not touched, so switching the unit converts the displayed numbers
        // only. For example, 10 mm shows as 1 once the unit is centimetres.
        m_PopUpRoot_Unit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // Commits the unit parsed from the menu text and passes the millimetre padding and
            // spacing through unchanged. Enum.Parse throws unless the text is the name of a
            // LengthUnitT member.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                useUndo: true
            );
            // OnChangeUnit reads PaddingUnit back from the item data, so the fields show whatever
            // unit the data holds once the wrapper call has returned.
            OnChangeUnit();
        };
        // Spacing is stored as a millimetre Vector2 (x, y) and is read and shown in the same
        // PaddingUnit as the padding. This popup and the padding popup therefore always show the
        // same unit.
        EventDelegate.Add(m_Input_SpacingX.onChange, delegate
        {
            // Works like the padding inputs: text that does not parse previews 0, and the typed
            // value is converted from PaddingUnit to millimetres with -1.
            float px = 0;
            try
            {
                px = float.Parse(m_Input_SpacingX.value);
            }
            catch { }
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // Only x changes; y keeps its current millimetre value.
            _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili = new Vector2(px, _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y);
        });
        // Both spacing inputs share prevAssemblyMargin.
        EventDelegate.Add(m_Input_SpacingX.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevAssemblyMargin = _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
        });
        // Restore-then-commit for the spacing: swap back to the snapshot from onSelected, then
        // commit the edited vector.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate
        {
            Vector2 newAssemblyMargin = _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
            _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili = prevAssemblyMargin;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                newAssemblyMargin,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Spacing Y: the same steps as spacing X, writing the y component.
        EventDelegate.Add(m_Input_SpacingY.onChange, delegate
        {
            float px = 0;
            try
            {
                px = float.Parse(m_Input_SpacingY.value);
            }
            catch { }
            px = Ins_StyleHelper.LengthUnit.ConvertUnits(px, _currentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili = new Vector2(_currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, px);
        });
        EventDelegate.Add(m_Input_SpacingY.onSelected, delegate
        {
            prevUseGlobal = _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevAssemblyMargin = _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
        });
        // Restore-then-commit for spacing Y, using the vector captured when this input gained
        // focus.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate
        {
            Vector2 newAssemblyMargin = _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
            _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili = prevAssemblyMargin;
            _currentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                newAssemblyMargin,
                _currentColorGuideItemData.PaddingUnit,
                useUndo: true
            );
        });
        // Selecting a unit here changes the same PaddingUnit as the padding popup, so both groups
        // of inputs are rewritten.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The same commit as the padding-unit popup; the new unit applies to padding and
            // spacing together.
            this._belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(
                _currentColorGuideItemData,
                false,
                _currentColorGuideItemData.ContentRect,
                _currentColorGuideItemData.IsPartColorGuideUseBackground,
                _currentColorGuideItemData.PartColorGuideBgColor,
                _currentColorGuideItemData.IsPartColorGuideUseBorder,
                _currentColorGuideItemData.PartColorGuideBorderColor,
                _currentColorGuideItemData.PartColorGuideBorderThickness,
                _currentColorGuideItemData.PartColorGuideBorderRadius,
                _currentColorGuideItemData.IsShowColorName,
                _currentColorGuideItemData.PartColorGuideFontFamily,
                _currentColorGuideItemData.PartColorGuideFontStyle,
                _currentColorGuideItemData.PartColorGuideFontSize,
                _currentColorGuideItemData.PartColorGuideFontColor,
                _currentColorGuideItemData.PartColorGuidePaddingInMili,
                _currentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                useUndo: true
            );
            // Rewrites both groups of length fields and both unit labels in the new unit.
            OnChangeUnit();
        };
    }

    /// <summary>
    /// Removes everything InitEventHandlers and HandleOnSelectingComponentChanged subscribed to
    /// static or shared events. Those events outlive this panel and would otherwise keep calling
    /// into it.
    /// </summary>
    protected override void CleanUp()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;
        // The item's events are removed only when an item is bound; with nothing bound there is
        // nothing to drop.
        if (_currentColorGuideItemData != null)
        {
            _currentColorGuideItemData.onDataChanged -= InitComponents;
            _currentColorGuideItemData.onStyleChanged -= InitComponents;
        }
    }

    /// <summary>
    /// Refreshes every padding and spacing input, and both unit labels, from the millimetre data in
    /// the current unit, rounded through ConvertUnits with 3. Unlike InitComponents it writes over
    /// a field even while that field has focus.
    /// </summary>
    private void OnChangeUnit()
    {
        // The unit is read once and used for all six conversions and both labels.
        Ins_StyleHelper.LengthUnitT unit = this._currentColorGuideItemData.PaddingUnit;

        // Converted with 3, the same argument InitComponents passes, so these numbers match what a
        // normal refresh would show.
        float left = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float right = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float bottom = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float top = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

        this.m_Input_PaddingLeft.Set(left.ToString(), selectOnFocus: false);
        this.m_Input_PaddingRight.Set(right.ToString(), selectOnFocus: false);
        this.m_Input_PaddingBottom.Set(bottom.ToString(), selectOnFocus: false);
        this.m_Input_PaddingTop.Set(top.ToString(), selectOnFocus: false);
        this.m_PopUpRoot_Unit.valueLabel.text = unit.ToString();

        // Spacing is converted the same way as the padding, in the same unit.
        float spacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float spacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(this._currentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        this.m_Input_SpacingX.Set(spacingX.ToString(), selectOnFocus: false);
        this.m_Input_SpacingY.Set(spacingY.ToString(), selectOnFocus: false);
        this.m_PopUpRoot_SpacingUnit.valueLabel.text = unit.ToString();
    }

    /// <summary>
    /// Rebinds the panel to a newly selected color guide. It returns early when the selection is
    /// not a color guide, and again when the item is the same one already bound, so that the events
    /// are not subscribed twice. The old item's events are dropped before the new one is bound.
    /// When the selection is cleared, the panel keeps its previous data reference but no longer
    /// receives updates from it.
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        // When the selection is not a color guide, the method returns before unsubscribing. The
        // previously bound item then stays bound and keeps refreshing the panel through its
        // events.
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
        {
            return;
        }

        // Compares the bound item with the selection's item data using ==. A selection with no
        // meta skips this check and goes on to the unsubscribe below.
        if (Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta != null &&
            _currentColorGuideItemData == Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData)
        {
            return;
        }

        // Old subscriptions are removed before _currentColorGuideItemData is replaced, because
        // after that the old item can no longer be reached from here.
        if (_currentColorGuideItemData != null)
        {
            _currentColorGuideItemData.onDataChanged -= InitComponents;
            _currentColorGuideItemData.onStyleChanged -= InitComponents;
        }

        // Returning here leaves _currentColorGuideItemData pointing at the old item with no
        // subscriptions. InitComponents still reads that item when a shared style event fires.
        if (Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta == null)
        {
            return;
        }

        // The meta can carry null item data. In that case the field becomes null, InitComponents
        // returns at once, and only Reposition has an effect.
        _currentColorGuideItemData = Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData;
        if (_currentColorGuideItemData != null)
        {
            _currentColorGuideItemData.onDataChanged += InitComponents;
            _currentColorGuideItemData.onStyleChanged += InitComponents;
        }

        // Fills the controls from the newly bound item, then lays the panel out again for the new
        // content.
        InitComponents();
        Reposition();
    }
}
