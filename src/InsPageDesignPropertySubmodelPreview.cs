/*
 * Edits the submodel-preview style: visibility, fill and border colours, border thickness and
 * radius, the multiplier flag, font, colour, four paddings and the padding unit. Only the two
 * visibility buttons commit through _belleMexWrapper.Ins_PageDesign_Style_SubModelPreview, passing
 * every current field with the flag replaced. Every other control writes its value straight into
 * CurrentStyleData as it changes, keeping no snapshot and making no commit call. InitComponents
 * copies the data back into the controls and reruns when Ins_StyleData raises
 * onChangedSubModelStyle or onChangedPaddingUnit; CleanUp removes those two subscriptions.
 */
using System;
using UnityEngine;
using Studio;


public class InsPageDesignPropertySubmodelPreview : Base_PageDesign_Property
{
	#region Editor Key
	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;
	/// <summary>
	/// Tab 0 is shown while the preview is visible and tab 1 while it is hidden.
	/// </summary>
	public SBTabControl m_TabControl_Visible;

	public SBButton m_Button_Colors_Fill_CheckBox;
	public SBButton m_Button_Colors_Fill_Tile;
	/// <summary>
	/// This sprite is tinted with the fill colour by InitComponents.
	/// </summary>
	public UISprite m_Sprite_Colors_Fill_Tile;

	public SBButton m_Button_Colors_Border_CheckBox;
	public SBButton m_Button_Colors_Border_Tile;
	public UISprite m_Sprite_Colors_Border_Tile;
	public SBPopupListRoot m_PopUpRoot_Colors_Border;
	/// <summary>
	/// The thickness input shows its value with a px suffix.
	/// </summary>
	public UIInput m_Input_Colors_Border;

	public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
	public UIInput m_Input_Colors_Border_Radius;

	public SBTabControl m_TabControl_Visiblity;
	public SBButton m_Button_Visiblity_On;
	public SBButton m_Button_Visiblity_Off;

	public SBPopupListRoot m_PopUpRoot_Typeface;
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	public UIInput m_Input_Size;
	public SBButton m_Button_Color;
	public UISprite m_Sprite_Color;

	/// <summary>
	/// These inputs show padding in PaddingUnit while SubmodelPreviewPaddingInMili keeps
	/// millimetres; left, right, bottom and top map to x, y, z and w.
	/// </summary>
	public UIInput m_Input_PaddingLeft;
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	public SBPopupListRoot m_PopUpRoot_Unit;


	#endregion

	#region Protected Method
	/// <summary>
	/// Wires every control and subscribes InitComponents to the two style-data events.
	/// </summary>
	protected override void InitEventHandlers()
	{
		// A unit change reruns InitComponents, so the padding fields are re-expressed from
		// millimetres in the new unit.
		EventDelegate.Add( Ins_StyleData.onChangedSubModelStyle, InitComponents);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

		EventDelegate.Add(m_Button_Visible_On.onClick, () =>
		{
			// Each button sets its own fixed value, in the same way as the step-number panel.
			_belleMexWrapper.Ins_PageDesign_Style_SubModelPreview(
				CurrentStyleData,
				null,
				true,
				CurrentStyleData.IsSubmodelPreviewUseBgColor,
				CurrentStyleData.SubmodelPreviewBgColor,
				CurrentStyleData.IsSubmodelPreviewUseBorderColor,
				CurrentStyleData.SubmodelPreviewBorderColor,
				CurrentStyleData.SubmodelPreviewBorderThickness,
				CurrentStyleData.SubmodelPreviewBorderRadius,
				CurrentStyleData.IsVisibleSubmodelPreviewMultiplier,
				CurrentStyleData.SubModelPreviewFontFamily,
				CurrentStyleData.SubModelPreviewFontStyle,
				CurrentStyleData.SubModelPreviewFontSize,
				CurrentStyleData.SubModelPreviewFontColor,
				CurrentStyleData.SubmodelPreviewPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// Makes the same call as the On button, with the visibility flag false.
		EventDelegate.Add(m_Button_Visible_Off.onClick, () =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_SubModelPreview(
				CurrentStyleData,
				null,
				false,
				CurrentStyleData.IsSubmodelPreviewUseBgColor,
				CurrentStyleData.SubmodelPreviewBgColor,
				CurrentStyleData.IsSubmodelPreviewUseBorderColor,
				CurrentStyleData.SubmodelPreviewBorderColor,
				CurrentStyleData.SubmodelPreviewBorderThickness,
				CurrentStyleData.SubmodelPreviewBorderRadius,
				CurrentStyleData.IsVisibleSubmodelPreviewMultiplier,
				CurrentStyleData.SubModelPreviewFontFamily,
				CurrentStyleData.SubModelPreviewFontStyle,
				CurrentStyleData.SubModelPreviewFontSize,
				CurrentStyleData.SubModelPreviewFontColor,
				CurrentStyleData.SubmodelPreviewPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true

			);
		});

		// Toggles the flag in place; InitComponents sets the checkbox state from this flag.
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
		{
			CurrentStyleData.IsSubmodelPreviewUseBgColor = !CurrentStyleData.IsSubmodelPreviewUseBgColor;
		});

		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () =>
		{
			// Only onColorChange is set on the picker, so each picked colour is kept at once and
			// closing the picker does not undo it. Picking any colour also turns the fill on.
			Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.SubmodelPreviewBgColor, true).onColorChange = (Color newColor) =>
			{
				CurrentStyleData.SubmodelPreviewBgColor = newColor;
				CurrentStyleData.IsSubmodelPreviewUseBgColor = true;
			};
		});

		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
		{
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = !CurrentStyleData.IsSubmodelPreviewUseBorderColor;
		});

		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
		{
			// Works like the fill tile, for the border colour and its flag.
			Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.SubmodelPreviewBorderColor, true).onColorChange = (Color newColor) =>
			{
				CurrentStyleData.SubmodelPreviewBorderColor = newColor;
				CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
			};
		});

		// int.Parse is not guarded here, so a non-numeric item text throws before the border flag
		// is set. A valid pick switches the border on.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.SubmodelPreviewBorderThickness = int.Parse(item.OriginalText);
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
		};

		EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
		{

			try
			{
				// The "px" suffix that InitComponents adds is removed before parsing. Text that
				// fails to parse leaves the thickness unchanged, but the border is still switched on.
				CurrentStyleData.SubmodelPreviewBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
			}
			catch { }
			CurrentStyleData.IsSubmodelPreviewUseBorderColor = true;
		});
		// The radius is read from the item text as a whole number, and the border flag is left
		// untouched.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.SubmodelPreviewBorderRadius = int.Parse(item.OriginalText);
		};

		// Unlike the thickness input, no px suffix is removed here, and text that fails to parse
		// leaves the radius as it was.
		EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, () =>
		{
			try
			{
				CurrentStyleData.SubmodelPreviewBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
			}
			catch
			{
			}
		});


		// The multiplier flag follows the button names: "On" stores true and "Off" stores false.
		// InitComponents maps true to tab 0.
		EventDelegate.Add(m_Button_Visiblity_On.onClick, () =>
		{
			CurrentStyleData.IsVisibleSubmodelPreviewMultiplier = true;
		});

		EventDelegate.Add(m_Button_Visiblity_Off.onClick, () =>
		{
			CurrentStyleData.IsVisibleSubmodelPreviewMultiplier = false;
		});

		// Stores the item text as the font family as it stands.
		m_PopUpRoot_Typeface.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.SubModelPreviewFontFamily = item.OriginalText;
		};


		// Enum.Parse is case-sensitive, so the item text must be an exact FontStyle name; any
		// other text throws.
		m_PopUpRoot_Weight.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.SubModelPreviewFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText);
		};

		m_PopUpRoot_Size.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.SubModelPreviewFontSize = int.Parse(item.OriginalText);
		};

		EventDelegate.Add(m_Input_Size.onChange, () =>
		{
			// Empty or non-numeric text does not parse, and the font size keeps its previous value.
			try
			{
				CurrentStyleData.SubModelPreviewFontSize = int.Parse(m_Input_Size.value);
			}
			catch
			{
			}
		});

		// Each picked font colour is written at once, with no restore when the picker closes.
		EventDelegate.Add(m_Button_Color.onClick, () =>
		{
			Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentStyleData.SubModelPreviewFontColor, true).onColorChange = (Color newColor) =>
			{
				CurrentStyleData.SubModelPreviewFontColor = newColor;
			};
		});

		// Applies each keystroke as it comes. Empty or non-numeric text gives 0, which is
		// converted from PaddingUnit to millimetres and stored as x, leaving y, z and w unchanged.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingLeft.value); } catch { }

			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.SubmodelPreviewPaddingInMili = new UnityEngine.Vector4(ret, CurrentStyleData.SubmodelPreviewPaddingInMili.y, CurrentStyleData.SubmodelPreviewPaddingInMili.z, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		// Works the same as left, but for y.
		EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingRight.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.SubmodelPreviewPaddingInMili = new UnityEngine.Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, ret, CurrentStyleData.SubmodelPreviewPaddingInMili.z, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		// Works the same as left, but for z, the bottom padding.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingBottom.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.SubmodelPreviewPaddingInMili = new UnityEngine.Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, CurrentStyleData.SubmodelPreviewPaddingInMili.y, ret, CurrentStyleData.SubmodelPreviewPaddingInMili.w);
		});
		// Works the same as left, but for w, the top padding.
		EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingTop.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.SubmodelPreviewPaddingInMili = new UnityEngine.Vector4(CurrentStyleData.SubmodelPreviewPaddingInMili.x, CurrentStyleData.SubmodelPreviewPaddingInMili.y, CurrentStyleData.SubmodelPreviewPaddingInMili.z, ret);
		});

		// Changes only the unit. The stored millimetre padding stays the same, and the fields show
		// it in the new unit when InitComponents next runs.
		m_PopUpRoot_Unit.onSelectMenuItem += (item) =>
		{
			CurrentStyleData.PaddingUnit = (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText);
		};
	}


	/// <summary>
	/// Reads every field from CurrentStyleData. An input that has focus is skipped so that typing
	/// is not overwritten.
	/// </summary>
	protected override void InitComponents()
	{
		if (CurrentStyleData.IsVisibleSubmodelPreview)
		{
			m_TabControl_Visible.SetActiveTab(0, true);
		}
		else
		{
			m_TabControl_Visible.SetActiveTab(1, true);
		}


		//----------------------------------7. Submodel Style----------------------------------------------------
		//Color Fill
		m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsSubmodelPreviewUseBgColor;
		m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.SubmodelPreviewBgColor;

		//Border
		m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsSubmodelPreviewUseBorderColor;

		// For example, a thickness of 2 is shown as 2px, and 5px typed back is stored as 5.
		if (!m_Input_Colors_Border.isSelected)
			m_Input_Colors_Border.Set(CurrentStyleData.SubmodelPreviewBorderThickness + "px", false);

		m_Sprite_Colors_Border_Tile.color = CurrentStyleData.SubmodelPreviewBorderColor;

		//radius
		if (!m_Input_Colors_Border_Radius.isSelected)
			m_Input_Colors_Border_Radius.Set(CurrentStyleData.SubmodelPreviewBorderRadius.ToString(), false);

		//Visibility
		m_TabControl_Visiblity.SetActiveTab(CurrentStyleData.IsVisibleSubmodelPreviewMultiplier ? 0 : 1, false);

		//Typeface
		m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.SubModelPreviewFontFamily;


		//Weight
		m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.SubModelPreviewFontStyle.ToString();

		//size pt
		if (!m_Input_Size.isSelected)
			m_Input_Size.Set(CurrentStyleData.SubModelPreviewFontSize.ToString(), false);

		//color
		m_Sprite_Color.color = CurrentStyleData.SubModelPreviewFontColor;

		//padding
		if (!m_Input_PaddingLeft.isSelected)
			m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		// Right, bottom and top read y, z and w, each converted from millimetres to PaddingUnit.
		if (!m_Input_PaddingRight.isSelected)
			m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		if (!m_Input_PaddingBottom.isSelected)
			m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		if (!m_Input_PaddingTop.isSelected)
			m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.SubmodelPreviewPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		// Shows the unit's enum name, the same text form the unit popup parses.
		m_PopUpRoot_Unit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
	}

	/// <summary>
	/// Removes the two InitComponents subscriptions; the same delegate as in the Add calls is
	/// needed for them to match.
	/// </summary>
	protected override void CleanUp()
	{
		EventDelegate.Remove( Ins_StyleData.onChangedSubModelStyle, InitComponents);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
	}
	#endregion

}
