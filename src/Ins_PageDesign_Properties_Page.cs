/*
 * Drives the page-style property panel: it copies the current page's fill, border, line separator
 * and slot spacing settings into widgets, and turns widget actions into style changes for every
 * selected page. HandleOnCurrentPageChanged tracks the current page's item data, hooks
 * InitComponents to that data's change events and refreshes the widgets. Most editors follow one
 * cycle: snapshot the value when a field gets focus or a dialog opens, write live previews into
 * the page data while editing, then restore the snapshot and send the final value to
 * _belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle as a name-to-value dictionary. The prev*
 * fields are the snapshot slots that these handlers share.
 */
using System.Collections.Generic;
using UnityEngine;
public class Ins_PageDesign_Properties_Page : Base_PageDesign_Property
{
	public SBButton		m_Button_Revert = null;
	public SBButton		m_Button_UpdateGlobal = null;

	public SBButton		m_Button_Colors_Fill_CheckBox;
	public SBButton		m_Button_Colors_Fill_Tile = null;
	public UISprite		m_Sprite_Colors_Fill_TileColor = null;
	public UITexture	m_Texture_Colors_Fill_TileTexture = null;

	public SBButton		m_Button_Colors_Border_CheckBox;
	public SBButton		m_Button_Colors_Border_Tile = null;
	public UISprite		m_Sprite_Colors_Border_Tile = null;
	public SBPopupListRoot	m_PopUpRoot_Colors_Border = null;
	public UIInput		m_Input_Colors_Border = null;

	public SBPopupListRoot	m_PopUpRoot_Colors_Border_Radius = null;
	public UIInput			m_Input_Border_Radius = null;

	public SBButton		m_Button_LineSeparator_Columns;
	public SBButton		m_Button_LineSeparator_Rows;
	public SBButton		m_Button_LineSeparator_Tile = null;
	public UISprite		m_Sprite_LineSeparator_Tile = null;
	public SBPopupListRoot	m_PopUpRoot_LineSeparator = null;
	public UIInput			m_Input_LineSeparator = null;

	public UIInput			m_Input_SlotSpacingX = null;
	public UIInput			m_Input_SlotSpacingY = null;
	public SBPopupListRoot	m_PopUpRoot_SlotSpacingUnit = null;


	/// <summary>
	/// Item data of the page the view currently shows. Every handler reads it, and InitComponents
	/// copies it into the widgets. Only HandleOnCurrentPageChanged replaces it.
	/// </summary>
	Ins_PageItemData _currentPageItemData = null;

	/// <summary>
	/// Snapshots taken when an input gets focus or a picker opens, and put back when the edit ends.
	/// prevIntValue serves both the border thickness and radius inputs, and prevVector2 serves both
	/// spacing inputs, so each holds only the value taken by the last field selected.
	/// </summary>
	bool		prevIsUseBorder;
	bool		prevIsUseGlobalStyle;
	int			prevBorderThickness;
	int			prevLineSeparatorThickness;
	int			prevIntValue;
	Vector2		prevVector2;


	/// <summary>
	/// Loads the current page data and fills the widgets before the base start runs.
	/// </summary>
	public override void Start()
	{
		HandleOnCurrentPageChanged();

		base.Start(); // Don't remove this!
	}


	/// <summary>
	/// Wires the page-change event, the global background-change event and every widget in the
	/// panel. CleanUp removes only the first two and the data-change hooks.
	/// </summary>
	protected override void InitEventHandlers()
	{
		Ins_PageDesign_PageView.OnCurrentPageChanged += HandleOnCurrentPageChanged;

		EventDelegate.Add(Ins_StyleData.onChangedPageBackground, InitComponents);

		// Copies every page-style value of the current page into one dictionary with
		// IsUseGlobalStyle set to true, and applies it to all selected pages. The key strings
		// match the property names on the page item data.
		EventDelegate.Add(m_Button_Revert.onClick, () =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("IsPageUseBgColor", _currentPageItemData.IsPageUseBgColor);
			properties.Add ("PageBgColor", _currentPageItemData.PageBgColor);
			properties.Add ("PageBgImageData", _currentPageItemData.PageBgImageData);
			properties.Add ("PageBgImageDisplayType", _currentPageItemData.PageBgImageDisplayType);
			properties.Add ("PageBgImageScale", _currentPageItemData.PageBgImageScale);

			properties.Add ("IsPageUseBorder", _currentPageItemData.IsPageUseBorder);
			properties.Add ("PageBorderColor", _currentPageItemData.PageBorderColor);
			properties.Add ("PageBorderThickness", _currentPageItemData.PageBorderThickness);
			properties.Add ("PageBorderRadius", _currentPageItemData.PageBorderRadius);

			properties.Add("IsPageUseLineSeparator_Columns", _currentPageItemData.IsPageUseLineSeparator_Columns);
			properties.Add("IsPageUseLineSeparator_Rows", _currentPageItemData.IsPageUseLineSeparator_Rows);
			properties.Add ("PageLineSeparatorThickness", _currentPageItemData.PageLineSeparatorThickness);
			properties.Add ("PageLineSeparatorColor", _currentPageItemData.PageLineSeparatorColor);

			properties.Add("PageSlotSpacingInMili", _currentPageItemData.PageSlotSpacingInMili);
			properties.Add("PageSlotSpacingUnit", _currentPageItemData.PageSlotSpacingUnit);

			properties.Add ("IsUseGlobalStyle", true);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Hands the current page's values and CurrentStyleData to the wrapper's page colour style
		// call. InitComponents enables this button only while the page does not use the global
		// style.
		EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
		{
			_belleMexWrapper.Ins_PageDesign_Style_Page_Colors(CurrentStyleData,
				_currentPageItemData,
				(_currentPageItemData.IsPageUseBgColor),
				_currentPageItemData.PageBgColor,
				_currentPageItemData.PageBgImageData,
				_currentPageItemData.PageBgImageDisplayType,
				_currentPageItemData.PageBgImageScale,

				(_currentPageItemData.IsPageUseBorder),
				_currentPageItemData.PageBorderColor,
				_currentPageItemData.PageBorderThickness,
				_currentPageItemData.PageBorderRadius,

				(_currentPageItemData.IsPageUseLineSeparator_Columns),
				(_currentPageItemData.IsPageUseLineSeparator_Rows),
				_currentPageItemData.PageLineSeparatorThickness,
				_currentPageItemData.PageLineSeparatorColor,

				_currentPageItemData.PageSlotSpacingInMili,
				_currentPageItemData.PageSlotSpacingUnit);
		});

		// Toggles based on the current page's flag. Each selected page gets the same negated
		// value, not the opposite of its own flag.
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("IsPageUseBgColor", !_currentPageItemData.IsPageUseBgColor);
			properties.Add ("IsUseGlobalStyle", false);

				_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, OnClickPageBgColor);

		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("IsPageUseBorder", !_currentPageItemData.IsPageUseBorder);
			properties.Add ("IsUseGlobalStyle", false);

				_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Turns the border on while the picker is open so the live colour shows. The local
		// snapshot of the border flag is captured by the close callback. The global-style flag
		// goes into the shared field.
		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
		{
			bool prevIsUseBorder = _currentPageItemData.IsPageUseBorder;
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			Color prevBorderColor = _currentPageItemData.PageBorderColor;

			_currentPageItemData.IsPageUseBorder = true;
			Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentPageItemData.PageBorderColor, true);

			dialog.onColorChange = (Color newColor) =>
			{
				_currentPageItemData.PageBorderColor = newColor;
			};

			// Keeps the picked colour, puts back the pre-dialog values, then sends the colour with
			// the border on. The page data therefore changes only through the wrapper call.
			dialog.onClose = () =>
			{
				Color fillColor = _currentPageItemData.PageBorderColor;
				_currentPageItemData.PageBorderColor = prevBorderColor;
				_currentPageItemData.IsPageUseBorder = prevIsUseBorder;
				_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

				Dictionary<string, object> properties = new Dictionary<string, object>();
				properties.Add ("IsPageUseBorder", true);
				properties.Add ("PageBorderColor", fillColor);
				properties.Add ("IsUseGlobalStyle", false);

				_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
			};
		});

		// The menu item text must be a plain integer. Otherwise int.Parse throws a FormatException
		// before anything is sent. Choosing a thickness also turns the border on.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("IsPageUseBorder", true);
			properties.Add ("PageBorderThickness", int.Parse(item.OriginalText));
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		};

		// The "px" suffix set by InitComponents is removed before parsing. Text that does not
		// parse leaves the old thickness in place. The border is still turned on.
		EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
		{
			try
			{
				_currentPageItemData.PageBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
				}
				catch {}

				_currentPageItemData.IsPageUseBorder = true;
		});

		// Takes the snapshot that onDeselected puts back. onChange has been writing into the page
		// data during typing.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
		{
			prevIntValue = _currentPageItemData.PageBorderThickness;
			prevIsUseBorder = _currentPageItemData.IsPageUseBorder;
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
		});

		// newInt is whatever onChange last parsed. For example, typing "4px" stores 4. Later text
		// that does not parse keeps that 4. The old values are put back first, so the new
		// thickness reaches the page only through the properties dictionary.
		EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
		{
			int newInt = _currentPageItemData.PageBorderThickness;

			_currentPageItemData.PageBorderThickness = prevIntValue;
			_currentPageItemData.IsPageUseBorder = prevIsUseBorder;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("IsPageUseBorder", true);
			properties.Add ("PageBorderThickness", newInt);
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Radius choices from the menu leave the border flag alone, unlike the thickness menu.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageBorderRadius", int.Parse(item.OriginalText));
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		};

		// Unlike the thickness inputs, there is no "px" suffix here, and text that does not parse
		// resets the radius to 0. For example, an empty field or "3px" gives 0.
		EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
		{
			try
			{
				_currentPageItemData.PageBorderRadius = int.Parse(m_Input_Border_Radius.value);
			}
			catch
			{
				_currentPageItemData.PageBorderRadius = 0;
			}
		});

		// The border flag is not snapshotted because radius edits never change it.
		EventDelegate.Add(m_Input_Border_Radius.onSelected, () =>
		{
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			prevIntValue = _currentPageItemData.PageBorderRadius;
		});

		EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
		{
			int newInt = _currentPageItemData.PageBorderRadius;

			_currentPageItemData.PageBorderRadius = prevIntValue;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageBorderRadius", newInt);
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Same toggle scheme as the fill checkbox: the negated flag of the current page goes to
		// every selected page.
		EventDelegate.Add(m_Button_LineSeparator_Columns.onClick, () =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("IsPageUseLineSeparator_Columns", !_currentPageItemData.IsPageUseLineSeparator_Columns);
			properties.Add("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		EventDelegate.Add(m_Button_LineSeparator_Rows.onClick, () =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("IsPageUseLineSeparator_Rows", !_currentPageItemData.IsPageUseLineSeparator_Rows);
			properties.Add("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Same preview-then-restore cycle as the border colour picker. The separator flags are not
		// forced on here.
		EventDelegate.Add(m_Button_LineSeparator_Tile.onClick, () =>
		{
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			Color prevColor = _currentPageItemData.PageLineSeparatorColor;

			Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_LineSeparator_Tile.GetComponent<UIWidget>(), _currentPageItemData.PageLineSeparatorColor, true);

			dialog.onColorChange = (Color newColor) =>
			{
				_currentPageItemData.PageLineSeparatorColor = newColor;
			};

			dialog.onClose = () =>
			{
				Color fillColor = _currentPageItemData.PageLineSeparatorColor;
				_currentPageItemData.PageLineSeparatorColor = prevColor;
				_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

				Dictionary<string, object> properties = new Dictionary<string, object>();
				properties.Add ("PageLineSeparatorColor", fillColor);
				properties.Add ("IsUseGlobalStyle", false);

				_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
			};
		});

		// The item text must parse as an integer, as with the border thickness menu.
		m_PopUpRoot_LineSeparator.onSelectMenuItem += (SBMenuItem item) =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageLineSeparatorThickness", int.Parse(item.OriginalText));
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		};

		// The "px" suffix comes from InitComponents. Text that does not parse keeps the last valid
		// thickness.
		EventDelegate.Add(m_Input_LineSeparator.onChange, () =>
		{
			try
			{
				_currentPageItemData.PageLineSeparatorThickness = int.Parse(m_Input_LineSeparator.value.Replace("px", ""));
			}
			catch {}
		});

		EventDelegate.Add(m_Input_LineSeparator.onSelected, () =>
		{
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			prevLineSeparatorThickness = _currentPageItemData.PageLineSeparatorThickness;
		});

		// Restores the focus-time thickness and global flag, then sends the last parsed thickness
		// to the selected pages.
		EventDelegate.Add(m_Input_LineSeparator.onDeselected, () =>
		{
			int newInt = _currentPageItemData.PageLineSeparatorThickness;

			_currentPageItemData.PageLineSeparatorThickness = prevLineSeparatorThickness;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageLineSeparatorThickness", newInt);
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// The field shows spacing in the page's chosen unit, but the data stores millimetres. The
		// typed number is converted before storing, and text that does not parse becomes 0 before
		// conversion. Only x is replaced; y is kept.
		EventDelegate.Add(m_Input_SlotSpacingX.onChange, () =>
		{
			float newFloat = 0;

			try
			{
				newFloat = float.Parse(m_Input_SlotSpacingX.value);
			} catch{}
            newFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(newFloat,
				_currentPageItemData.PageSlotSpacingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters);

			_currentPageItemData.PageSlotSpacingInMili = new Vector2(newFloat, _currentPageItemData.PageSlotSpacingInMili.y);
		});

		EventDelegate.Add(m_Input_SlotSpacingX.onSelected, () =>
		{
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			prevVector2 = _currentPageItemData.PageSlotSpacingInMili;
		});

		// Sends the whole vector, whose y part is the value held when the field got focus.
		EventDelegate.Add(m_Input_SlotSpacingX.onDeselected, () =>
		{
			Vector2 newVector2 = _currentPageItemData.PageSlotSpacingInMili;

			_currentPageItemData.PageSlotSpacingInMili = prevVector2;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageSlotSpacingInMili", newVector2);
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Mirrors the X handler: only y is replaced, and text that does not parse becomes 0.
		EventDelegate.Add(m_Input_SlotSpacingY.onChange, () =>
		{
			float newFloat = 0;

			try
			{
				newFloat = float.Parse(m_Input_SlotSpacingY.value);
            }
			catch {}
            newFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(newFloat,
				_currentPageItemData.PageSlotSpacingUnit,
				Ins_StyleHelper.LengthUnitT.Millimeters);

			_currentPageItemData.PageSlotSpacingInMili = new Vector2(_currentPageItemData.PageSlotSpacingInMili.x, newFloat);
		});

		EventDelegate.Add(m_Input_SlotSpacingY.onSelected, () =>
		{
			prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;
			prevVector2 = _currentPageItemData.PageSlotSpacingInMili;
		});

		EventDelegate.Add(m_Input_SlotSpacingY.onDeselected, () =>
		{
			Vector2 newVector2 = _currentPageItemData.PageSlotSpacingInMili;

			_currentPageItemData.PageSlotSpacingInMili = prevVector2;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add ("PageSlotSpacingInMili", newVector2);
			properties.Add ("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		});

		// Enum.Parse needs the item text to be a LengthUnitT member name and throws otherwise.
		// Only the unit is sent and the global-style flag is left as it is. Stored spacing stays
		// in millimetres, and OnChangeUnit then redraws both fields in the unit now on the page
		// data.
		m_PopUpRoot_SlotSpacingUnit.onSelectMenuItem += (SBMenuItem item) =>
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("PageSlotSpacingUnit", System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText));
                _belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);

			OnChangeUnit();
		};
	}

	/// <summary>
	/// Refreshes every widget from the current page data. It runs on page change, on the data's
	/// background and slot-size events, and on the global background event. With no page data it
	/// does nothing.
	/// </summary>
	protected override void InitComponents()
	{
		if(_currentPageItemData == null)
			return;

		// Revert and Update Global only make sense while the page has its own style, so both are
		// enabled only then.
		if(_currentPageItemData.IsUseGlobalStyle == false)
		{
			m_Button_Revert.isEnabled = true;
			m_Button_UpdateGlobal.isEnabled = true;
		}
		else
		{
			m_Button_Revert.isEnabled = false;
			m_Button_UpdateGlobal.isEnabled = false;
		}

		m_Button_Colors_Fill_CheckBox.IsChecked = _currentPageItemData.IsPageUseBgColor;
		m_Sprite_Colors_Fill_TileColor.color = _currentPageItemData.PageBgColor;

		m_Button_Colors_Border_CheckBox.IsChecked = _currentPageItemData.IsPageUseBorder;
		m_Sprite_Colors_Border_Tile.color = _currentPageItemData.PageBorderColor;

		// Inputs with focus are skipped so a refresh during typing does not overwrite the text the
		// user is editing.
		if(m_Input_Colors_Border.isSelected == false)
		{
			// The onChange parser removes the "px" suffix before parsing.
			m_Input_Colors_Border.Set(_currentPageItemData.PageBorderThickness.ToString() + "px", false);
		}

		if(m_Input_Border_Radius.isSelected == false)
		{
			m_Input_Border_Radius.Set(_currentPageItemData.PageBorderRadius.ToString() ?? "", false);
		}

		m_Button_LineSeparator_Columns.IsChecked = _currentPageItemData.IsPageUseLineSeparator_Columns;
		m_Button_LineSeparator_Rows.IsChecked = _currentPageItemData.IsPageUseLineSeparator_Rows;
		m_Sprite_LineSeparator_Tile.color = _currentPageItemData.PageLineSeparatorColor;

		if(m_Input_LineSeparator.isSelected == false)
		{
			m_Input_LineSeparator.Set(_currentPageItemData.PageLineSeparatorThickness.ToString() + "px", false);
		}

		// Spacing is stored in millimetres and shown in the page's chosen unit.
		if(m_Input_SlotSpacingX.isSelected == false)
		{
			m_Input_SlotSpacingX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentPageItemData.PageSlotSpacingInMili.x,
			Ins_StyleHelper.LengthUnitT.Millimeters, _currentPageItemData.PageSlotSpacingUnit, 3).ToString() ?? "", false);
		}

		if(m_Input_SlotSpacingY.isSelected == false)
		{
			m_Input_SlotSpacingY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentPageItemData.PageSlotSpacingInMili.y,
			Ins_StyleHelper.LengthUnitT.Millimeters, _currentPageItemData.PageSlotSpacingUnit, 3).ToString() ?? "", false);
		}

		m_PopUpRoot_SlotSpacingUnit.valueLabel.text = _currentPageItemData.PageSlotSpacingUnit.ToString();
	}


	/// <summary>
	/// Removes the subscriptions that InitEventHandlers and HandleOnCurrentPageChanged made on
	/// objects outside this panel.
	/// </summary>
	protected override void CleanUp()
	{
		EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, InitComponents);
		Ins_PageDesign_PageView.OnCurrentPageChanged -= HandleOnCurrentPageChanged;

		if (_currentPageItemData != null)
		{
			_currentPageItemData.OnBgChanged -= InitComponents;
			_currentPageItemData.OnSlotSizeChanged -= InitComponents;
		}
	}

	/// <summary>
	/// Rewrites both spacing fields in the unit now on the page. Unlike InitComponents, it does so
	/// even if a field has focus. The stored millimetre values stay unchanged, so only the shown
	/// numbers change.
	/// </summary>
	void OnChangeUnit()
	{
		Ins_StyleHelper.LengthUnitT unit = _currentPageItemData.PageSlotSpacingUnit;
		float packX = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentPageItemData.PageSlotSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
		float packY = Ins_StyleHelper.LengthUnit.ConvertUnits(_currentPageItemData.PageSlotSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

		m_Input_SlotSpacingX.Set(packX.ToString(), false);
		m_Input_SlotSpacingY.Set(packY.ToString(), false);

		m_PopUpRoot_SlotSpacingUnit.valueLabel.text = unit.ToString();
	}

	/// <summary>
	/// Opens the fill picker, which can set a colour or an image along with its display type and
	/// scale. All five values are snapshotted first so the dialog can preview freely and be undone
	/// on close.
	/// </summary>
	void OnClickPageBgColor()
	{
		prevIsUseGlobalStyle = _currentPageItemData.IsUseGlobalStyle;

		bool prevIsUseBackground = _currentPageItemData.IsPageUseBgColor;
		Color prevColor = _currentPageItemData.PageBgColor;
		byte[] prevImage = _currentPageItemData.PageBgImageData;
		Ins_ImageDisplayT prevDisplayType = _currentPageItemData.PageBgImageDisplayType;
		float prevImageScale = _currentPageItemData.PageBgImageScale;

		// Fill is turned on before the dialog opens so the preview is visible from the start.
		_currentPageItemData.IsPageUseBgColor = true;

		Ins_ColorPickerWithImageDialog dialog = Ins_ColorPickerWithImageDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), prevColor, prevImage);
		// The dialog gets the page's display type and scale, so it opens with the page's current
		// image settings.
		dialog.m_imageDisplayType = _currentPageItemData.PageBgImageDisplayType;
		dialog.m_imageScale = _currentPageItemData.PageBgImageScale;

		// Each callback forces fill on again and writes one value for live preview. The other
		// values are left as the dialog last set them.
		dialog.onColorChange = (Color newColor) =>
		{
			_currentPageItemData.IsPageUseBgColor = true;
			_currentPageItemData.PageBgColor = newColor;
		};

		dialog.onImageChange = (byte[] fileName) =>
		{
			_currentPageItemData.IsPageUseBgColor = true;
			_currentPageItemData.PageBgImageData = fileName;
		};

		dialog.onImageDisplayTypeChange = (Ins_ImageDisplayT type) =>
		{
			_currentPageItemData.IsPageUseBgColor = true;
			_currentPageItemData.PageBgImageDisplayType = type;
		};

		dialog.onImageScaleChange = (float scale) =>
		{
			_currentPageItemData.IsPageUseBgColor = true;
			_currentPageItemData.PageBgImageScale = scale;
		};

		// Keeps the picked values, restores the five snapshots and both flags, then sends all five
		// with fill on and the global style off. A single change therefore carries the whole fill
		// state even if only one part was edited.
		dialog.onClosed = () =>
		{
			Color pickedColor = _currentPageItemData.PageBgColor;
			byte[] pickedImage = _currentPageItemData.PageBgImageData;
			Ins_ImageDisplayT pickedDisplayType = _currentPageItemData.PageBgImageDisplayType;
			float pickedImageScale = _currentPageItemData.PageBgImageScale;

			_currentPageItemData.PageBgColor = prevColor;
			_currentPageItemData.PageBgImageData = prevImage;
			_currentPageItemData.PageBgImageDisplayType = prevDisplayType;
			_currentPageItemData.PageBgImageScale = prevImageScale;

			_currentPageItemData.IsPageUseBgColor = prevIsUseBackground;
			_currentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("IsPageUseBgColor", true);
			properties.Add("PageBgColor", pickedColor);
			properties.Add("PageBgImageData", pickedImage);
			properties.Add("PageBgImageDisplayType", pickedDisplayType);
			properties.Add("PageBgImageScale", pickedImageScale);
			properties.Add("IsUseGlobalStyle", false);

			_belleMexWrapper.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, properties);
		};
	}

	/// <summary>
	/// Runs at start and whenever the view reports a new current page. It returns early when there
	/// is no view, no page meta, or the data is unchanged, which avoids hooking the same handlers
	/// twice.
	/// </summary>
	void HandleOnCurrentPageChanged()
	{
		if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.CurrentPageMeta == null)
			return;

		if (_currentPageItemData == Ins_PageDesign_PageView.Current.CurrentPageMeta.PageItemData)
			return; // Nothing to do

		// Moves the InitComponents hooks from the old data to the new. This way, only the page
		// being shown triggers refreshes.
		if (_currentPageItemData != null)
		{
			_currentPageItemData.OnBgChanged -= InitComponents;
			_currentPageItemData.OnSlotSizeChanged -= InitComponents;
		}

		_currentPageItemData = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageItemData;

		if (_currentPageItemData != null)
		{
			_currentPageItemData.OnBgChanged += InitComponents;
			_currentPageItemData.OnSlotSizeChanged += InitComponents;
		}

		// Refreshes the widgets for the new page. If the new data is null, InitComponents returns
		// at once and the widgets keep their old values.
		InitComponents();
	}
}
