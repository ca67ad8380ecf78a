/*
 * Visibility, typeface, weight and unit changes are committed as soon as they are picked. The size
 * input, the four padding inputs and the colour picker follow a three-step order instead. First,
 * onSelected (or opening the picker) records the old value. Then onChange or onColorChange writes
 * each new value straight into CurrentStyleData. Finally, onDeselected or onClose puts the old
 * value back and commits the new one. Padding is stored in millimetres and converted to and from
 * PaddingUnit only at the text fields.
 */
using System;
using UnityEngine;
using Studio;


/// <summary>
/// Panel that edits the step-number style. Committed edits go through
/// _belleMexWrapper.Ins_PageDesign_Style_StepNumber with every current field plus the one changed
/// value, and the style-data change events then redraw the panel.
/// </summary>
public class InsPageDesignPropertyStepNumber : Base_PageDesign_Property
{
	#region Editor Key
	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;
	/// <summary>
	/// Tab 0 is shown while the step number is visible and tab 1 while it is hidden; InitComponents
	/// makes that choice.
	/// </summary>
	public SBTabControl m_TabControl_Visible;

	public SBPopupListRoot m_PopUpRoot_Typeface;
	public UILabel m_Label_Typeface;

	public SBPopupListRoot m_PopUpRoot_Weight;
	public UILabel m_Label_Weight;

	public SBPopupListRoot m_PopUpRoot_Size;
	/// <summary>
	/// Holds the font size as a whole number, which is read back with int.Parse.
	/// </summary>
	public UIInput m_Input_Size;

	public SBButton m_Button_Color;
	public UISprite m_Sprite_Color;

	/// <summary>
	/// These inputs show values in CurrentStyleData.PaddingUnit while the data keeps millimetres;
	/// left, right, bottom and top map to x, y, z and w of StepNumberPaddingInMili.
	/// </summary>
	public UIInput m_Input_PaddingLeft;
	public UIInput m_Input_PaddingRight;
	public UIInput m_Input_PaddingBottom;
	public UIInput m_Input_PaddingTop;
	/// <summary>
	/// The item texts of this popup are parsed as Ins_StyleHelper.LengthUnitT names.
	/// </summary>
	public SBPopupListRoot m_PopUpRoot_Unit;

	#endregion

	#region Protected Method
	/// <summary>
	/// Subscribes InitComponents to the two style-data events and wires every control. CleanUp
	/// removes the two style-data subscriptions.
	/// </summary>
	protected override void InitEventHandlers()
	{
		// Both events lead to a full redraw, so a unit change re-expresses the stored millimetre
		// padding in the new unit.
		EventDelegate.Add( Ins_StyleData.onChangedStepNumber, InitComponents);
		EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

		// Each button sets its own fixed value.
		EventDelegate.Add(m_Button_Visible_On.onClick, () =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				true,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		EventDelegate.Add(m_Button_Visible_Off.onClick, () =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				false,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// The item's OriginalText becomes the font family as it stands.
		m_PopUpRoot_Typeface.onSelectMenuItem += (item) =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				item.OriginalText,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		};

		// Enum.Parse is case-sensitive here, so the item text must match a FontStyle name exactly;
		// any other text throws.
		m_PopUpRoot_Weight.onSelectMenuItem += (item) =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				(FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		};

		// int.Parse is not guarded here, so the item texts need to be whole numbers such as 12.
		m_PopUpRoot_Size.onSelectMenuItem += (item) =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				int.Parse(item.OriginalText),
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		};

		EventDelegate.Add(m_Input_Size.onChange, () =>
		{
			// Empty or non-numeric text does not parse, so clearing the field or typing a partial
			// value leaves the size unchanged. This differs from the padding fields, which fall
			// back to zero.
			try { CurrentStyleData.StepNumberFontSize = int.Parse(m_Input_Size.value); } catch { }
		});

		// Records the size before editing so that onDeselected can restore it.
		EventDelegate.Add(m_Input_Size.onSelected, () => { prevIntValue = CurrentStyleData.StepNumberFontSize; });
		// Takes the size typed so far, puts the recorded size back into CurrentStyleData and
		// commits the typed one, so the wrapper gets the pre-edit state plus the new value as an
		// argument. Example: the size is 10 on select and 14 is typed; deselect restores 10 and
		// passes 14.
		EventDelegate.Add(m_Input_Size.onDeselected, () =>
		{
			int newValue = CurrentStyleData.StepNumberFontSize;
			CurrentStyleData.StepNumberFontSize = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				newValue,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// prevColor is captured on each click and shared by both picker callbacks through the
		// closure.
		EventDelegate.Add(m_Button_Color.onClick, () =>
		{
			Color prevColor = CurrentStyleData.StepNumberFontColor;
			var colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), prevColor, true);
			// Each colour the picker reports is written straight into the style data while the
			// picker is open.
			colorPicker.onColorChange = (Color newColor) =>
			{
				CurrentStyleData.StepNumberFontColor = newColor;
			};

			// Restores the colour from when the picker opened and commits the last picked one. If
			// nothing was picked, the two are equal and the unchanged colour is committed.
			colorPicker.onClose = () =>
			{
				Color newColor = CurrentStyleData.StepNumberFontColor;
				CurrentStyleData.StepNumberFontColor = prevColor;

				_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
					CurrentStyleData,
					null,
					CurrentStyleData.IsVisibleStepNumber,
					CurrentStyleData.StepNumberFontFamily,
					CurrentStyleData.StepNumberFontStyle,
					CurrentStyleData.StepNumberFontSize,
					newColor,
					CurrentStyleData.StepNumberPaddingInMili,
					CurrentStyleData.PaddingUnit,
					true
				);
			};
		});

		// Empty or non-numeric text leaves ret at 0, so clearing the field sets this padding to
		// zero. The typed value is read in PaddingUnit and converted to millimetres, and then only
		// the x component is replaced.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingLeft.value); } catch {
			}

			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(ret, CurrentStyleData.StepNumberPaddingInMili.y, CurrentStyleData.StepNumberPaddingInMili.z, CurrentStyleData.StepNumberPaddingInMili.w);
		});

		// All four padding inputs share prevVector4Value, and each onSelected overwrites it with
		// the whole vector.
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});

		// Restores the whole vector from selection time and commits the edited vector. Example:
		// the vector is (1,2,3,4) on select and left is typed as 5 mm, giving (5,2,3,4) live;
		// deselect restores (1,2,3,4) and passes (5,2,3,4).
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
		{
			var curVector4Value = CurrentStyleData.StepNumberPaddingInMili;
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;

			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				curVector4Value,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// Works the same as the left input but replaces y.
		EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingRight.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(CurrentStyleData.StepNumberPaddingInMili.x, ret, CurrentStyleData.StepNumberPaddingInMili.z, CurrentStyleData.StepNumberPaddingInMili.w);
		});

		EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});

		EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
		{
			var curVector4Value = CurrentStyleData.StepNumberPaddingInMili;
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;

			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				curVector4Value,
				CurrentStyleData.PaddingUnit,
				true

			);
		});

		// Replaces z; the component order is left, right, bottom, top.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingBottom.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(CurrentStyleData.StepNumberPaddingInMili.x, CurrentStyleData.StepNumberPaddingInMili.y, ret, CurrentStyleData.StepNumberPaddingInMili.w);
		});

		EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});

		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
		{
			var curVector4Value = CurrentStyleData.StepNumberPaddingInMili;
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;

			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				curVector4Value,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// Replaces w, the top padding.
		EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
		{
			float ret = 0.0f;
			try { ret = float.Parse(m_Input_PaddingTop.value); } catch
			{
			}
			ret = Ins_StyleHelper.LengthUnit.ConvertUnits(ret, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
			CurrentStyleData.StepNumberPaddingInMili = new Vector4(CurrentStyleData.StepNumberPaddingInMili.x, CurrentStyleData.StepNumberPaddingInMili.y, CurrentStyleData.StepNumberPaddingInMili.z, ret);
		});

		EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
		{
			prevVector4Value = CurrentStyleData.StepNumberPaddingInMili;
		});

		EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
		{
			var curVector4Value = CurrentStyleData.StepNumberPaddingInMili;
			CurrentStyleData.StepNumberPaddingInMili = prevVector4Value;

			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				curVector4Value,
				CurrentStyleData.PaddingUnit,
				true
			);
		});

		// Only the unit changes here. The millimetre padding is passed on unchanged, so the
		// padding keeps its size and is just shown in the new unit.
		m_PopUpRoot_Unit.onSelectMenuItem += (item) =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_StepNumber(
				CurrentStyleData,
				null,
				CurrentStyleData.IsVisibleStepNumber,
				CurrentStyleData.StepNumberFontFamily,
				CurrentStyleData.StepNumberFontStyle,
				CurrentStyleData.StepNumberFontSize,
				CurrentStyleData.StepNumberFontColor,
				CurrentStyleData.StepNumberPaddingInMili,
				(Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
				true
			);
		};
	}


	/// <summary>
	/// Copies every field of CurrentStyleData into the controls. An input the user is typing in is
	/// skipped, so a redraw during editing does not overwrite partial text.
	/// </summary>
	protected override void InitComponents()
	{
		if (CurrentStyleData.IsVisibleStepNumber)
		{
			m_TabControl_Visible.SetActiveTab(0, true);
		}
		else
		{
			m_TabControl_Visible.SetActiveTab(1, true);
		}

		//----------------------------------4. Step Number & Other Stud---------------------------------------
		//Typeface
		m_Label_Typeface.text = CurrentStyleData.StepNumberFontFamily;

		//Weight
		m_Label_Weight.text = CurrentStyleData.StepNumberFontStyle.ToString();

		//size pt
		if (!m_Input_Size.isSelected)
			m_Input_Size.value = CurrentStyleData.StepNumberFontSize.ToString();

		//color
		m_Sprite_Color.color = CurrentStyleData.StepNumberFontColor;

		//padding
		if (!m_Input_PaddingLeft.isSelected)
			m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.StepNumberPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		// Right, bottom and top follow the left field, reading y, z and w; each value is converted
		// from millimetres to PaddingUnit, the reverse of the onChange handlers.
		if (!m_Input_PaddingRight.isSelected)
			m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.StepNumberPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		if (!m_Input_PaddingBottom.isSelected)
			m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.StepNumberPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		if (!m_Input_PaddingTop.isSelected)
			m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.StepNumberPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3).ToString(), false);
		// Shows the unit's enum name, the same text form the unit popup parses.
		m_PopUpRoot_Unit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
	}

	/// <summary>
	/// Removes the two InitComponents subscriptions made in InitEventHandlers, using the same
	/// delegate so that they match.
	/// </summary>
	protected override void CleanUp()
	{
		EventDelegate.Remove( Ins_StyleData.onChangedStepNumber, InitComponents);
		EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
	}
	#endregion

	#region Private
	private bool prevBoolValue;
	/// <summary>
	/// Font size captured when m_Input_Size gains focus.
	/// </summary>
	private int prevIntValue;
	/// <summary>
	/// Padding vector captured when any of the four padding inputs gains focus.
	/// </summary>
	private Vector4 prevVector4Value;
	#endregion
}
