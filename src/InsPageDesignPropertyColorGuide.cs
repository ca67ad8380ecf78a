/*
 * Edits the part colour guide style held in CurrentStyleData from a settings panel. It covers fill
 * and border colours and flags, border thickness and radius, colour-name visibility, font
 * typeface, weight, size and colour, four-sided padding, two-axis spacing and their shared length
 * unit. InitEventHandlers wires each control. InitComponents repaints every control from
 * CurrentStyleData and is subscribed to the style data's two change lists, which CleanUp removes.
 * Text inputs and colour pickers preview by writing CurrentStyleData on each change, keep the old
 * value in a prev field when an edit starts, and commit when it ends. Lengths are stored in
 * millimetres and shown in PaddingUnit.
 */
using System;
using UnityEngine;

/// <summary>
/// Settings panel for the part colour guide. Every edit follows one pattern: live changes go
/// straight into CurrentStyleData for preview. The finished edit then restores the old value and
/// sends the new one through _belleMexWrapper as a single style change.
/// </summary>
public class InsPageDesignPropertyColorGuide : Base_PageDesign_Property
{
	/// <summary>
	/// Does not change CurrentStyleData locally; its checked state is only set from
	/// IsPartColorGuideUseBgColor in InitComponents.
	/// </summary>
	public SBButton m_Button_Colors_Fill_CheckBox;

	public SBButton m_Button_Colors_Fill_Tile;

	/// <summary>
	/// Tinted with the stored fill colour by InitComponents. The colour picker anchors to
	/// m_Button_Colors_Fill_Tile, not to this sprite.
	/// </summary>
	public UISprite m_Sprite_Colors_Fill_Tile;

	public SBButton m_Button_Colors_Border_CheckBox;

	public SBButton m_Button_Colors_Border_Tile;

	public UISprite m_Sprite_Colors_Border_Tile;

	/// <summary>
	/// Preset border thicknesses. Each item's OriginalText must parse as an int, and choosing one
	/// also turns the border on.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Colors_Border;

	/// <summary>
	/// Border thickness text, shown with a "px" suffix. Typing previews the value and leaving the
	/// field commits it.
	/// </summary>
	public UIInput m_Input_Colors_Border;

	/// <summary>
	/// Preset radii. Each item's OriginalText must parse as an int, and choosing one leaves the
	/// border flag as it is.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;

	public UIInput m_Input_Colors_Border_Radius;

	public SBTabControl m_TabControl_FontVisibility;

	public SBButton m_Button_FontVisibility_On;

	public SBButton m_Button_FontVisibility_Off;

	public SBPopupListRoot m_PopUpRoot_FontTypeface;

	/// <summary>
	/// Item texts must match a FontStyle member name exactly, because the handler converts them
	/// with Enum.Parse.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_FontWeight;

	public SBPopupListRoot m_PopUpRoot_FontSize;

	public UIInput m_Input_FontSize;

	public SBButton m_Button_FontColor;

	public UISprite m_Sprite_FontColor;

	/// <summary>
	/// The four padding inputs map to PartColorGuidePaddingInMili as left to x, right to y, bottom
	/// to z and top to w. Their text is in the unit shown by m_PopUpRoot_PaddingUnit.
	/// </summary>
	public UIInput m_Input_PaddingLeft;

	public UIInput m_Input_PaddingRight;

	public UIInput m_Input_PaddingBottom;

	public UIInput m_Input_PaddingTop;

	/// <summary>
	/// This popup and m_PopUpRoot_SpacingUnit both set the same PaddingUnit argument, so padding
	/// and spacing share one unit and both labels show it.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_PaddingUnit;

	/// <summary>
	/// The two spacing inputs map to PartColorGuideAssemblyMarginInMili x and y, in PaddingUnit.
	/// </summary>
	public UIInput m_Input_SpacingX;

	public UIInput m_Input_SpacingY;

	public SBPopupListRoot m_PopUpRoot_SpacingUnit;

	/// <summary>
	/// Shared by three edits: the fill picker, the border picker and the border thickness input.
	/// Each one overwrites it when it starts and reads it back when it ends.
	/// </summary>
	private bool prevBoolValue;

	/// <summary>
	/// Shared by the border thickness, border radius and font size inputs. It is set on select and
	/// restored on deselect.
	/// </summary>
	private int prevIntValue;

	/// <summary>
	/// The whole padding vector as it was when one of the four padding inputs was selected.
	/// Deselect restores all four sides from it, not just the edited one.
	/// </summary>
	private Vector4 prevVector4Value;

	/// <summary>
	/// The spacing vector as it was when either spacing input was selected.
	/// </summary>
	private Vector2 prevVector2Value;

	/// <summary>
	/// Each delegate reads CurrentStyleData when the event fires, not when it is registered.
	/// Handlers therefore follow whatever style object is current at that moment.
	/// </summary>
	protected override void InitEventHandlers()
	{
		// InitComponents runs whenever either style-data list is invoked, so the controls track
		// changes made elsewhere. CleanUp removes exactly these two entries.
		EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, InitComponents);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);
		// Sends the negated fill flag and passes every other setting unchanged, so only one value
		// differs. For example, fill on becomes a call with false.
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, !CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Saves the fill flag in the shared field and the colour in a local, then opens a picker
		// anchored to the tile and seeded with the current colour.
		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate
		{
			prevBoolValue = CurrentStyleData.IsPartColorGuideUseBgColor;
			Color prevColor = CurrentStyleData.PartColorGuideBgColor;
			Ins_ColorPickerDialog ins_ColorPickerDialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideBgColor);
			// The preview forces the fill on so the picked colour is visible even if the fill was
			// off.
			ins_ColorPickerDialog.onColorChange = delegate(Color newColor)
			{
				CurrentStyleData.PartColorGuideBgColor = newColor;
				CurrentStyleData.IsPartColorGuideUseBgColor = true;
			};
			// Reads the last previewed colour, then restores the saved colour and flag so the
			// commit starts from the pre-edit state. It then sends true with that colour. Example:
			// fill off and white, user picks red then blue. The style goes back to off and white,
			// and the call sends true and blue. Closing without picking still sends true with the
			// unchanged colour.
			ins_ColorPickerDialog.onClose = delegate
			{
				Color partColorGuideBgColor = CurrentStyleData.PartColorGuideBgColor;
				CurrentStyleData.PartColorGuideBgColor = prevColor;
				CurrentStyleData.IsPartColorGuideUseBgColor = prevBoolValue;
				base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, true, partColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
			};
		});
		// Same as the fill check box, but it negates IsPartColorGuideUseBorder.
		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, !CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Mirrors the fill picker using the border colour and IsPartColorGuideUseBorder. The close
		// handler always sends true for the border flag.
		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate
		{
			prevBoolValue = CurrentStyleData.IsPartColorGuideUseBorder;
			Color prevColor = CurrentStyleData.PartColorGuideBorderColor;
			Ins_ColorPickerDialog ins_ColorPickerDialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideBorderColor);
			ins_ColorPickerDialog.onColorChange = delegate(Color newColor)
			{
				CurrentStyleData.PartColorGuideBorderColor = newColor;
				CurrentStyleData.IsPartColorGuideUseBorder = true;
			};
			ins_ColorPickerDialog.onClose = delegate
			{
				Color partColorGuideBorderColor = CurrentStyleData.PartColorGuideBorderColor;
				CurrentStyleData.PartColorGuideBorderColor = prevColor;
				CurrentStyleData.IsPartColorGuideUseBorder = prevBoolValue;
				base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, true, partColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
			};
		});
		// int.Parse has no catch here, so a non-integer item text throws before any call is made.
		// The border flag is sent as true.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, true, CurrentStyleData.PartColorGuideBorderColor, int.Parse(item.OriginalText), CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		};
		// Removes "px" before parsing, so "3px" and "3" both give 3. If parsing fails, for example
		// "3p", the thickness keeps its previous value, but the border flag is still set true for
		// the preview.
		EventDelegate.Add(m_Input_Colors_Border.onChange, delegate
		{
			try
			{
				CurrentStyleData.PartColorGuideBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
			}
			catch
			{
			}
			CurrentStyleData.IsPartColorGuideUseBorder = true;
		});
		// Records the state before typing so deselect can restore it before committing.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate
		{
			prevBoolValue = CurrentStyleData.IsPartColorGuideUseBorder;
			prevIntValue = CurrentStyleData.PartColorGuideBorderThickness;
		});
		// Takes the typed thickness, restores the saved thickness and flag, and sends the typed
		// value with the border flag true. Deselecting without typing still sends true, which
		// turns a disabled border on.
		EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate
		{
			int partColorGuideBorderThickness = CurrentStyleData.PartColorGuideBorderThickness;
			CurrentStyleData.PartColorGuideBorderThickness = prevIntValue;
			CurrentStyleData.IsPartColorGuideUseBorder = prevBoolValue;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, true, CurrentStyleData.PartColorGuideBorderColor, partColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Changes only the radius and keeps the current border flag, unlike the thickness popup.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, int.Parse(item.OriginalText), CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		};
		// Unlike thickness, there is no "px" stripping and a failed parse sets 0. Clearing the
		// field previews a radius of 0, and deselecting then commits 0.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, delegate
		{
			try
			{
				CurrentStyleData.PartColorGuideBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
			}
			catch
			{
				CurrentStyleData.PartColorGuideBorderRadius = 0;
			}
		});
		// Only the radius is saved, because radius edits never touch the border flag.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onSelected, delegate
		{
			prevIntValue = CurrentStyleData.PartColorGuideBorderRadius;
		});
		// Restores the saved radius, then sends the previewed one.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onDeselected, delegate
		{
			int partColorGuideBorderRadius = CurrentStyleData.PartColorGuideBorderRadius;
			CurrentStyleData.PartColorGuideBorderRadius = prevIntValue;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, partColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// These buttons write the visibility flag directly, without going through
		// _belleMexWrapper, so this edit is not sent as a style change. InitComponents maps the
		// flag to tab 0 when it is true and to tab 1 when it is false.
		EventDelegate.Add(m_Button_FontVisibility_On.onClick, delegate
		{
			CurrentStyleData.IsVisiblePartColorGuideColorName = true;
		});
		EventDelegate.Add(m_Button_FontVisibility_Off.onClick, delegate
		{
			CurrentStyleData.IsVisiblePartColorGuideColorName = false;
		});
		// The item's OriginalText goes through unchecked as the family name. InitComponents shows
		// the stored family as the popup label.
		m_PopUpRoot_FontTypeface.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, item.OriginalText, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		};
		// Enum.Parse throws ArgumentException for text that is not a FontStyle name. The label set
		// in InitComponents uses FontStyle.ToString, so it matches these names.
		m_PopUpRoot_FontWeight.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		};
		// int.Parse has no catch, so item texts must be plain integers.
		m_PopUpRoot_FontSize.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, int.Parse(item.OriginalText), CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		};
		// A failed parse leaves the previous size in the preview. With size 12, typing "1a" keeps
		// 12 until the text parses again.
		EventDelegate.Add(m_Input_FontSize.onChange, delegate
		{
			try
			{
				CurrentStyleData.PartColorGuideFontSize = int.Parse(m_Input_FontSize.value);
			}
			catch
			{
			}
		});
		// Saved so deselect can send the typed size as a single change from this value.
		EventDelegate.Add(m_Input_FontSize.onSelected, delegate
		{
			prevIntValue = CurrentStyleData.PartColorGuideFontSize;
		});
		// Restores the saved size, then sends the previewed size.
		EventDelegate.Add(m_Input_FontSize.onDeselected, delegate
		{
			int partColorGuideFontSize = CurrentStyleData.PartColorGuideFontSize;
			CurrentStyleData.PartColorGuideFontSize = prevIntValue;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, partColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Same picker pattern as fill and border, but with no flag. Only the font colour is
		// previewed and saved, in a local captured by the close handler.
		EventDelegate.Add(m_Button_FontColor.onClick, delegate
		{
			Color prevColor = CurrentStyleData.PartColorGuideFontColor;
			Ins_ColorPickerDialog ins_ColorPickerDialog = Ins_ColorPickerDialog.Instantiate(m_Button_FontColor.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideFontColor);
			ins_ColorPickerDialog.onColorChange = delegate(Color newColor)
			{
				CurrentStyleData.PartColorGuideFontColor = newColor;
			};
			// Closing without picking sends the unchanged colour.
			ins_ColorPickerDialog.onClose = delegate
			{
				Color partColorGuideFontColor = CurrentStyleData.PartColorGuideFontColor;
				CurrentStyleData.PartColorGuideFontColor = prevColor;
				base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, partColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
			};
		});
		// The value starts at 0, so empty or unparsable text previews a zero left padding.
		// float.Parse uses the current culture, so the decimal separator follows system settings,
		// the same as the ToString calls that fill these inputs.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_PaddingLeft.value);
			}
			catch
			{
			}
			// Converts the displayed number from PaddingUnit into millimetres, the unit the
			// padding is stored in.
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			// Rebuilds the vector with a new x and the other three sides unchanged, because this
			// handler owns only the left side.
			CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(value, CurrentStyleData.PartColorGuidePaddingInMili.y, CurrentStyleData.PartColorGuidePaddingInMili.z, CurrentStyleData.PartColorGuidePaddingInMili.w);
		});
		// Saves the whole vector, since deselect restores all four sides at once.
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate
		{
			prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
		});
		// Restores the whole saved vector, then sends the edited one. If no other side changed
		// during the edit, the two differ only in x.
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate
		{
			Vector4 partColorGuidePaddingInMili = CurrentStyleData.PartColorGuidePaddingInMili;
			CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, partColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Right padding, handled like left but writing y.
		EventDelegate.Add(m_Input_PaddingRight.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_PaddingRight.value);
			}
			catch
			{
			}
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(CurrentStyleData.PartColorGuidePaddingInMili.x, value, CurrentStyleData.PartColorGuidePaddingInMili.z, CurrentStyleData.PartColorGuidePaddingInMili.w);
		});
		EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate
		{
			prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate
		{
			Vector4 partColorGuidePaddingInMili = CurrentStyleData.PartColorGuidePaddingInMili;
			CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, partColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Bottom padding, handled like left but writing z.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_PaddingBottom.value);
			}
			catch
			{
			}
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(CurrentStyleData.PartColorGuidePaddingInMili.x, CurrentStyleData.PartColorGuidePaddingInMili.y, value, CurrentStyleData.PartColorGuidePaddingInMili.w);
		});
		EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate
		{
			prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate
		{
			Vector4 partColorGuidePaddingInMili = CurrentStyleData.PartColorGuidePaddingInMili;
			CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, partColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Top padding, handled like left but writing w.
		EventDelegate.Add(m_Input_PaddingTop.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_PaddingTop.value);
			}
			catch
			{
			}
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(CurrentStyleData.PartColorGuidePaddingInMili.x, CurrentStyleData.PartColorGuidePaddingInMili.y, CurrentStyleData.PartColorGuidePaddingInMili.z, value);
		});
		EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate
		{
			prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate
		{
			Vector4 partColorGuidePaddingInMili = CurrentStyleData.PartColorGuidePaddingInMili;
			CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, partColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Enum.Parse throws if the item text is not a LengthUnitT name. Stored lengths stay in
		// millimetres and only the unit sent changes.
		m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), useUndo: true);
			// OnChangeUnit reads CurrentStyleData.PaddingUnit, so the inputs show the new unit
			// only if the call above has already stored it.
			OnChangeUnit();
		};
		// Spacing X, handled like the padding inputs. Unparsable text becomes 0 and is converted
		// from PaddingUnit to millimetres before it replaces x.
		EventDelegate.Add(m_Input_SpacingX.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_SpacingX.value);
			}
			catch
			{
			}
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			CurrentStyleData.PartColorGuideAssemblyMarginInMili = new Vector2(value, CurrentStyleData.PartColorGuideAssemblyMarginInMili.y);
		});
		// Saves the whole spacing vector for restore on deselect.
		EventDelegate.Add(m_Input_SpacingX.onSelected, delegate
		{
			prevVector2Value = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
		});
		// Restores the saved spacing, then sends the edited vector.
		EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate
		{
			Vector2 partColorGuideAssemblyMarginInMili = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
			CurrentStyleData.PartColorGuideAssemblyMarginInMili = prevVector2Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, partColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Spacing Y, handled like spacing X but writing y.
		EventDelegate.Add(m_Input_SpacingY.onChange, delegate
		{
			float value = 0f;
			try
			{
				value = float.Parse(m_Input_SpacingY.value);
			}
			catch
			{
			}
			value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
			CurrentStyleData.PartColorGuideAssemblyMarginInMili = new Vector2(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x, value);
		});
		EventDelegate.Add(m_Input_SpacingY.onSelected, delegate
		{
			prevVector2Value = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
		});
		EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate
		{
			Vector2 partColorGuideAssemblyMarginInMili = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
			CurrentStyleData.PartColorGuideAssemblyMarginInMili = prevVector2Value;
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, partColorGuideAssemblyMarginInMili, CurrentStyleData.PaddingUnit, useUndo: true);
		});
		// Sets the same PaddingUnit as the padding unit popup, so changing spacing units also
		// changes how padding is shown.
		m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate(SBMenuItem item)
		{
			base._belleMexWrapper.Ins_PageDesign_Style_PartColorGuide(CurrentStyleData, null, CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor, CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor, CurrentStyleData.PartColorGuideBorderThickness, CurrentStyleData.PartColorGuideBorderRadius, CurrentStyleData.PartColorGuideFontFamily, CurrentStyleData.PartColorGuideFontStyle, CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor, CurrentStyleData.PartColorGuidePaddingInMili, CurrentStyleData.PartColorGuideAssemblyMarginInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), useUndo: true);
			OnChangeUnit();
		};
	}

	/// <summary>
	/// Copies every stored value into its control, converting millimetre lengths into PaddingUnit
	/// for display. It runs from both style-data change lists.
	/// </summary>
	protected override void InitComponents()
	{
		m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartColorGuideUseBgColor;
		m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_PartColorGuideBgColor;
		m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPartColorGuideUseBorder;
		// Skips an input that has focus so its text is not replaced while the user is typing. The
		// same check guards every text input below.
		if (!m_Input_Colors_Border.isSelected)
		{
			// This display adds a "px" suffix. The thickness onChange handler removes it before
			// parsing.
			m_Input_Colors_Border.Set(CurrentStyleData.PartColorGuideBorderThickness + "px");
		}
		m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_PartColorGuideBorderColor;
		if (!m_Input_Colors_Border_Radius.isSelected)
		{
			// The radius is shown without a suffix, matching its onChange handler, which parses
			// the raw text.
			m_Input_Colors_Border_Radius.Set(CurrentStyleData.PartColorGuideBorderRadius.ToString() ?? "");
		}
		m_TabControl_FontVisibility.SetActiveTab(CurrentStyleData.IsVisiblePartColorGuideColorName ? 0 : 1);
		m_PopUpRoot_FontTypeface.valueLabel.text = CurrentStyleData.PartColorGuideFontFamily;
		m_PopUpRoot_FontWeight.valueLabel.text = CurrentStyleData.PartColorGuideFontStyle.ToString();
		if (!m_Input_FontSize.isSelected)
		{
			m_Input_FontSize.Set(CurrentStyleData.PartColorGuideFontSize.ToString() ?? "");
		}
		m_Sprite_FontColor.color = CurrentStyleData.PartColorGuideFontColor;
		// Converts each stored padding side from millimetres into PaddingUnit before display, the
		// reverse of the conversion in the onChange handlers.
		if (!m_Input_PaddingLeft.isSelected)
		{
			m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		if (!m_Input_PaddingRight.isSelected)
		{
			m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		if (!m_Input_PaddingBottom.isSelected)
		{
			m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		if (!m_Input_PaddingTop.isSelected)
		{
			m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		// Both unit labels show the same PaddingUnit value.
		m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
		if (!m_Input_SpacingX.isSelected)
		{
			m_Input_SpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		if (!m_Input_SpacingY.isSelected)
		{
			m_Input_SpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString() ?? "");
		}
		m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
	}

	/// <summary>
	/// Removes only the two style-data subscriptions added in InitEventHandlers. The handlers on
	/// the panel's own controls are not removed here.
	/// </summary>
	protected override void CleanUp()
	{
		EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, InitComponents);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
	}

	/// <summary>
	/// Re-displays padding and spacing in the current PaddingUnit after a unit change. The stored
	/// millimetre values are not changed.
	/// </summary>
	private void OnChangeUnit()
	{
		float x = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		float y = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		float z = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		float w = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		// Unlike InitComponents, this does not check isSelected, so focused inputs are overwritten
		// too.
		m_Input_PaddingLeft.Set(x.ToString());
		m_Input_PaddingRight.Set(y.ToString());
		m_Input_PaddingBottom.Set(z.ToString());
		m_Input_PaddingTop.Set(w.ToString());
		m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
		// Spacing uses the same PaddingUnit and the same conversion as padding.
		float x2 = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		float y2 = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
		m_Input_SpacingX.Set(x2.ToString());
		m_Input_SpacingY.Set(y2.ToString());
		m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
	}
}
