/*
 * Binds the page-level style controls (background fill, border, line separators and slot spacing)
 * to CurrentStyleData and commits each edit through
 * _belleMexWrapper.Ins_PageDesign_Style_Page_Colors. InitEventHandlers wires the widgets. Toggles
 * and popup choices call the wrapper at once. Text inputs and color dialogs first write straight
 * into CurrentStyleData as a live preview; on deselect or close they restore a snapshot taken
 * earlier and pass the edited value to the wrapper as an argument. InitComponents copies
 * CurrentStyleData back into the widgets and runs whenever Ins_StyleData raises its
 * page-background or padding-unit event, until CleanUp unsubscribes it. The three prev* fields
 * carry each input's snapshot from its select to its deselect.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Each wrapper call in this class passes the whole page style read from CurrentStyleData, with
/// only the edited value swapped in. A change to the wrapper's parameter list therefore touches
/// every call here.
/// </summary>
public class InsPageDesignPropertyPage : Base_PageDesign_Property
{
  #region Members
#pragma warning disable 0649

  public SBButton m_Button_Colors_Fill_CheckBox;
  public SBButton m_Button_Colors_Fill_Tile;
  public UISprite m_Sprite_Colors_Fill_TileColor;
  public UITexture m_Texture_Colors_Fill_TileTexture;

  public SBButton m_Button_Colors_Border_CheckBox;
  public SBButton m_Button_Colors_Border_Tile;
  public UISprite m_Sprite_Colors_Border_Tile;
  public SBPopupListRoot m_PopUpRoot_Colors_Border;
  public UIInput m_Input_Colors_Border;

  public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
  public UIInput m_Input_Border_Radius;

  public SBButton m_Button_LineSeparator_Columns;
  public SBButton m_Button_LineSeparator_Rows;
  public SBButton m_Button_LineSeparator_Tile;
  public UISprite m_Sprite_LineSeparator_Tile;
  public SBPopupListRoot m_PopUpRoot_LineSeparator;
  public UIInput m_Input_LineSeparator;

  public UIInput m_Input_SlotSpacingX;
  public UIInput m_Input_SlotSpacingY;
  public SBPopupListRoot m_PopUpRoot_SlotSpacingUnit;

#pragma warning restore 0649
  #endregion

  /// <summary>
  /// Flag snapshot taken when an input gains focus. Only the border-thickness input sets and reads
  /// it.
  /// </summary>
  private bool prevBoolValue;
  /// <summary>
  /// Integer snapshot shared by the border-thickness, border-radius and separator-thickness inputs.
  /// It is only meaningful between one input's onSelected and that same input's onDeselected.
  /// </summary>
  private int prevIntValue;
  /// <summary>
  /// Slot-spacing snapshot in millimetres, shared by the X and Y inputs. The whole vector is saved,
  /// so a restore reverts both components.
  /// </summary>
  private Vector2 prevVector2;

  /// <summary>
  /// CleanUp removes only the two Ins_StyleData subscriptions made at the top. The widget handlers
  /// stay attached to their widgets.
  /// </summary>
  protected override void InitEventHandlers()
  {
    // Re-reads every widget from CurrentStyleData whenever Ins_StyleData raises either of these
    // events.
    EventDelegate.Add(Ins_StyleData.onChangedPageBackground, InitComponents);
    EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

    // Fill toggle. It passes the negated IsPageUseBgColor and leaves CurrentStyleData and the
    // checkbox untouched; the checkbox is only set in InitComponents.
    EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () => _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, !CurrentStyleData.IsPageUseBgColor,
                                                                                                                     CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                                                                                     CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                                                                                     CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                                                                                     CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true));
    // Opens the fill color/image dialog. OnClickPageBgColor runs the preview-then-commit sequence.
    EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, OnClickPageBgColor);

    // Border toggle, built like the fill toggle but negating IsPageUseBorder.
    EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () => _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor,
                                                                                                                     CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, !CurrentStyleData.IsPageUseBorder,
                                                                                                                     CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                                                                                     CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                                                                                     CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true));
    // The picker is anchored to the tile's widget and starts at the current border color.
    EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
    {
      // Snapshot taken before the picker opens. onClose restores these two values before
      // committing.
      var prevColor = CurrentStyleData.PageBorderColor;
      var prevUseBorder = CurrentStyleData.IsPageUseBorder;
      var colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PageBorderColor, true);
      // Live preview. Each picked color goes into CurrentStyleData and switches the border on,
      // without calling the wrapper.
      colorPicker.onColorChange = (newColor) =>
      {
        CurrentStyleData.PageBorderColor = newColor;
        CurrentStyleData.IsPageUseBorder = true;
      };
      // Runs on every close, even when no color was picked. In that case backupColor equals
      // prevColor, and the commit still passes true for the border flag.
      colorPicker.onClose = () =>
      {
        // The final previewed color must be read before the restore below overwrites it.
        var backupColor = CurrentStyleData.PageBorderColor;
        CurrentStyleData.PageBorderColor = prevColor;
        CurrentStyleData.IsPageUseBorder = prevUseBorder;
        // The wrapper receives CurrentStyleData in its pre-dialog state. The picked color and a
        // true border flag travel only as arguments.
        _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, true, backupColor,
                                                           CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                           CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                           CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
      };
    });

    // Border-thickness preset. The item text must be a bare integer, because this int.Parse has no
    // try/catch. Picking a preset also turns the border on.
    m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) =>
    {
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, true,
                                                         CurrentStyleData.PageBorderColor, int.Parse(item.OriginalText), CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    };
    // Preview only while typing. The wrapper is not called until the field loses focus.
    EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
    {
      try
      {
        // A "px" suffix, as set in InitComponents, is ignored. If the rest does not parse as an
        // int, the exception is swallowed and the last parsed thickness is kept.
        CurrentStyleData.PageBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
      }
      catch
      {
      }
      // Set even when parsing fails, so any typing in this field previews the border as on.
      CurrentStyleData.IsPageUseBorder = true;
    });
    // Saves the flag and thickness, so onDeselected can put them back before committing.
    EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
    {
      prevBoolValue = CurrentStyleData.IsPageUseBorder;
      prevIntValue = CurrentStyleData.PageBorderThickness;
    });
    // Commits on focus loss: it keeps the typed thickness, restores the snapshot, then passes that
    // thickness with a true border flag. Example: the border is off at 2 and the user types "5px".
    // The data returns to off and 2, and the call receives true and 5.
    EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
    {
      // Read the typed thickness before the restore on the next line overwrites it.
      var value = CurrentStyleData.PageBorderThickness;
      CurrentStyleData.PageBorderThickness = prevIntValue;
      CurrentStyleData.IsPageUseBorder = prevBoolValue;
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, true,
                                                         CurrentStyleData.PageBorderColor, value, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    });

    // Radius preset. The item text must parse as an int. The current border flag is passed
    // unchanged, so choosing a radius does not turn the border on.
    m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) =>
    {
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, int.Parse(item.OriginalText),
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    };
    // Unlike the thickness inputs, a parse failure resets the radius to 0. No "px" is stripped, so
    // an empty field or text such as "4px" previews a radius of 0.
    EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
    {
      try
      {
        CurrentStyleData.PageBorderRadius = int.Parse(m_Input_Border_Radius.value);
      }
      catch
      {
        CurrentStyleData.PageBorderRadius = 0;
      }
    });
    // Only the radius is saved, because this input never changes the border flag.
    EventDelegate.Add(m_Input_Border_Radius.onSelected, () => prevIntValue = CurrentStyleData.PageBorderRadius);
    // Same commit sequence as the thickness input: restore the snapshot, then pass the typed
    // radius as an argument.
    EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
    {
      var value = CurrentStyleData.PageBorderRadius;
      CurrentStyleData.PageBorderRadius = prevIntValue;
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, value,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    });

    // Column and row separators toggle independently. Each handler negates only its own flag.
    EventDelegate.Add(m_Button_LineSeparator_Columns.onClick, () => _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                                                                                                       CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                                                                                                       !CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                                                                                                       CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true));
    EventDelegate.Add(m_Button_LineSeparator_Rows.onClick, () => _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                                                                                                CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                                                                                                CurrentStyleData.IsPageUseLineSeparator_Columns, !CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                                                                                                CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true));
    // Same preview-then-commit flow as the border color, except that no on/off flag is forced or
    // restored.
    EventDelegate.Add(m_Button_LineSeparator_Tile.onClick, () =>
    {
      var prevColor = CurrentStyleData.PageLineSeparatorColor;
      var colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_LineSeparator_Tile.GetComponent<UIWidget>(), CurrentStyleData.PageLineSeparatorColor, true);
      colorPicker.onColorChange = (newColor) =>
      {
        CurrentStyleData.PageLineSeparatorColor = newColor;
      };
      colorPicker.onClose = () =>
      {
        // The previewed color is kept before the restore and passed as the separator color
        // argument.
        var backupColor = CurrentStyleData.PageLineSeparatorColor;
        CurrentStyleData.PageLineSeparatorColor = prevColor;
        _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                           CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                           CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, backupColor,
                                                           CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
      };
    });

    // Separator-thickness preset. The item text must parse as an int, and the thickness exceptions
    // are not caught here.
    m_PopUpRoot_LineSeparator.onSelectMenuItem += (SBMenuItem item) =>
    {
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, int.Parse(item.OriginalText), CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    };
    // A "px" suffix is stripped. When the rest does not parse, the last parsed thickness stays in
    // place.
    EventDelegate.Add(m_Input_LineSeparator.onChange, () =>
    {
      try
      {
        CurrentStyleData.PageLineSeparatorThickness = int.Parse(m_Input_LineSeparator.value.Replace("px", ""));
      }
      catch
      {
      }
    });
    // Shares prevIntValue with the border inputs. It is overwritten each time this field gains
    // focus.
    EventDelegate.Add(m_Input_LineSeparator.onSelected, () => prevIntValue = CurrentStyleData.PageLineSeparatorThickness);
    // Restores the focus-time thickness, then commits the typed one as an argument.
    EventDelegate.Add(m_Input_LineSeparator.onDeselected, () =>
    {
      var value = CurrentStyleData.PageLineSeparatorThickness;
      CurrentStyleData.PageLineSeparatorThickness = prevIntValue;
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, value, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    });

    // The typed spacing is read in the current PaddingUnit and converted to millimetres before it
    // is stored. Only the X component changes.
    EventDelegate.Add(m_Input_SlotSpacingX.onChange, () =>
    {
      // Fallback that stays in place when float.Parse throws, for example on an empty field. It is
      // still passed through the unit conversion.
      float x = 0f;
      try
      {
        x = float.Parse(m_Input_SlotSpacingX.value);
      }
      catch
      {
      }
      x = Ins_StyleHelper.LengthUnit.ConvertUnits(x, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
      CurrentStyleData.PageSlotSpacingInMili = new Vector2(x, CurrentStyleData.PageSlotSpacingInMili.y);
    });
    // Saves the whole vector, so the deselect restore also covers Y.
    EventDelegate.Add(m_Input_SlotSpacingX.onSelected, () => prevVector2 = CurrentStyleData.PageSlotSpacingInMili);
    // Commit. The restored pre-edit vector stays in CurrentStyleData, and the typed vector goes to
    // the wrapper as the spacing argument.
    EventDelegate.Add(m_Input_SlotSpacingX.onDeselected, () =>
    {
      var value = CurrentStyleData.PageSlotSpacingInMili;
      CurrentStyleData.PageSlotSpacingInMili = prevVector2;
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         value, CurrentStyleData.PaddingUnit, true);
    });

    // Mirror of the X input, changing only the Y component.
    EventDelegate.Add(m_Input_SlotSpacingY.onChange, () =>
    {
      float y = 0f;
      try
      {
        y = float.Parse(m_Input_SlotSpacingY.value);
      }
      catch
      {
      }
      y = Ins_StyleHelper.LengthUnit.ConvertUnits(y, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
      CurrentStyleData.PageSlotSpacingInMili = new Vector2(CurrentStyleData.PageSlotSpacingInMili.x, y);
    });
    EventDelegate.Add(m_Input_SlotSpacingY.onSelected, () => prevVector2 = CurrentStyleData.PageSlotSpacingInMili);
    // Same restore-then-commit sequence as the X input.
    EventDelegate.Add(m_Input_SlotSpacingY.onDeselected, () =>
    {
      var value = CurrentStyleData.PageSlotSpacingInMili;
      CurrentStyleData.PageSlotSpacingInMili = prevVector2;
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         value, CurrentStyleData.PaddingUnit, true);
    });

    // Changes only the unit. PageSlotSpacingInMili is passed unchanged because spacing is stored
    // in millimetres, so only the numbers InitComponents converts for display change. The item
    // text must match a LengthUnitT member name, or Enum.Parse throws.
    m_PopUpRoot_SlotSpacingUnit.onSelectMenuItem += (SBMenuItem item) =>
    {
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, CurrentStyleData.IsPageUseBgColor, CurrentStyleData.PageBgColor, CurrentStyleData.PageBgImageData, CurrentStyleData.PageBgImageDisplayType, CurrentStyleData.PageBgImageScale, CurrentStyleData.IsPageUseBorder,
                                                         CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                         CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                         CurrentStyleData.PageSlotSpacingInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
    };

  }

  /// <summary>
  /// Copies CurrentStyleData into the widgets. Inputs that have focus are skipped, so a refresh
  /// fired mid-edit does not overwrite text the user is still typing.
  /// </summary>
  protected override void InitComponents()
  {
    m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPageUseBgColor;
    m_Sprite_Colors_Fill_TileColor.color = CurrentStyleData.m_pageBgColor;

    m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPageUseBorder;
    m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_pageBorderColor;
    if (!m_Input_Colors_Border.isSelected)
    {
      // The "px" suffix is for display only. The onChange parser ignores it when reading the
      // thickness.
      m_Input_Colors_Border.Set(CurrentStyleData.PageBorderThickness.ToString() + "px", false);
    }
    // Shown without a suffix, which suits the radius parser because it does not strip "px".
    if (!m_Input_Border_Radius.isSelected)
    {
      m_Input_Border_Radius.Set(CurrentStyleData.PageBorderRadius + "", false);
    }

    m_Button_LineSeparator_Columns.IsChecked = CurrentStyleData.IsPageUseLineSeparator_Columns;
    m_Button_LineSeparator_Rows.IsChecked = CurrentStyleData.IsPageUseLineSeparator_Rows;
    m_Sprite_LineSeparator_Tile.color = CurrentStyleData.PageLineSeparatorColor;
    if (!m_Input_LineSeparator.isSelected)
    {
      // Same display suffix as the border thickness. The separator parser strips it too.
      m_Input_LineSeparator.Set(CurrentStyleData.PageLineSeparatorThickness.ToString() + "px", false);
    }

    if (!m_Input_SlotSpacingX.isSelected)
    {
      // Converts the stored millimetres into PaddingUnit for display, the reverse of the
      // conversion done in the onChange handlers.
      m_Input_SlotSpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PageSlotSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3) + "", false);
    }
    if (!m_Input_SlotSpacingY.isSelected)
    {
      m_Input_SlotSpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PageSlotSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3) + "", false);
    }
    // Shows the enum member name, the same form the unit popup's Enum.Parse reads back.
    m_PopUpRoot_SlotSpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit + "";
  }

  /// <summary>
  /// Removes the two Ins_StyleData subscriptions added in InitEventHandlers, so those events stop
  /// calling InitComponents.
  /// </summary>
  protected override void CleanUp()
  {
    EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, InitComponents);
    EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
  }

  /// <summary>
  /// Opens the combined color/image dialog for the page fill. Five fill values are snapshotted, and
  /// each dialog callback previews by writing into CurrentStyleData and enabling the fill. onClosed
  /// then restores the snapshot and commits the final values with the fill flag set to true.
  /// </summary>
  private void OnClickPageBgColor()
  {
    var useBg = CurrentStyleData.IsPageUseBgColor;
    var color = CurrentStyleData.PageBgColor;
    var image = CurrentStyleData.PageBgImageData;
    var imageType = CurrentStyleData.PageBgImageDisplayType;
    var imageScale = CurrentStyleData.PageBgImageScale;

    // Anchored to this page's own widget rather than the fill tile, and seeded with the current
    // color and image.
    var dlg = Ins_ColorPickerWithImageDialog.Instantiate(GetComponent<UIWidget>(), color, image);
    // Display type and scale are not constructor arguments, so they are set on the dialog right
    // after it is created.
    dlg.m_imageDisplayType = CurrentStyleData.PageBgImageDisplayType;
    dlg.m_imageScale = CurrentStyleData.PageBgImageScale;

    // Every preview callback also forces IsPageUseBgColor to true, so any change shows the fill.
    dlg.onColorChange = (newColor) =>
    {
      CurrentStyleData.PageBgColor = newColor;
      CurrentStyleData.IsPageUseBgColor = true;
    };
    dlg.onImageChange = (data) =>
    {
      CurrentStyleData.PageBgImageData = data;
      CurrentStyleData.IsPageUseBgColor = true;
    };
    dlg.onImageDisplayTypeChange = (type) =>
    {
      CurrentStyleData.PageBgImageDisplayType = type;
      CurrentStyleData.IsPageUseBgColor = true;
    };
    dlg.onImageScaleChange = (scale) =>
    {
      CurrentStyleData.PageBgImageScale = scale;
      CurrentStyleData.IsPageUseBgColor = true;
    };
    dlg.onClosed = () =>
    {
      // Capture the previewed values before the restore below overwrites them.
      var newColor = CurrentStyleData.PageBgColor;
      var newImage = CurrentStyleData.PageBgImageData;
      var newImageType = CurrentStyleData.PageBgImageDisplayType;
      var newImageScale = CurrentStyleData.PageBgImageScale;

      // Restore the pre-dialog state, so the wrapper sees the old fill in CurrentStyleData and the
      // new one only in its arguments.
      CurrentStyleData.IsPageUseBgColor = useBg;
      CurrentStyleData.PageBgColor = color;
      CurrentStyleData.PageBgImageData = image;
      CurrentStyleData.PageBgImageDisplayType = imageType;
      CurrentStyleData.PageBgImageScale = imageScale;

      // The fill flag is always true here, even when the dialog closes with no change made.
      _belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData, null, true, newColor, newImage, newImageType, newImageScale, CurrentStyleData.IsPageUseBorder,
                                                        CurrentStyleData.PageBorderColor, CurrentStyleData.PageBorderThickness, CurrentStyleData.PageBorderRadius,
                                                        CurrentStyleData.IsPageUseLineSeparator_Columns, CurrentStyleData.IsPageUseLineSeparator_Rows, CurrentStyleData.PageLineSeparatorThickness, CurrentStyleData.PageLineSeparatorColor,
                                                        CurrentStyleData.PageSlotSpacingInMili, CurrentStyleData.PaddingUnit, true);
    };
  }
}
