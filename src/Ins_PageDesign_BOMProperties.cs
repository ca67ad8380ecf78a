/*
 * Binds a property panel to the bill-of-materials item selected on the page design view and edits
 * its layout, colors, border, scale, ID style, font, padding and spacing.
 * HandleOnSelectingComponentChanged picks the item, subscribes InitComponents to its change events
 * and copies its values into the widgets. InitEventHandlers wires the widgets back to the item.
 * Committed edits go through _belleMexWrapper.Ins_PageDesign_ChangeBOMItem with every field passed
 * and only one replaced. Text inputs and color pickers first preview by writing to the item and to
 * its same-ID entries, then put the old value back on deselect or close and commit the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMProperties : Base_PageDesign_Property
{
	/// <summary>
	/// Injected manager that looks up every BOM data entry sharing an ID, for previews, and the
	/// part list behind an item, for the angle dialog.
	/// </summary>
	private BOMManager _bomManager;

	[SerializeField]
	private UIFlow m_Flow;

	[SerializeField]
	private UIScrollView m_ScrollView;

	[SerializeField]
	private SBTabControl m_TabControl_Layout;

	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_LayoutOrder;

	[SerializeField]
	private SBButton m_Button_Colors_Fill_CheckBox;

	[SerializeField]
	private SBButton m_Button_Colors_Fill_Tile;
	[SerializeField]
	private UISprite m_Sprite_Colors_Fill_Tile;

	[SerializeField]
	private SBButton m_Button_Colors_Border_CheckBox;

	[SerializeField]
	private SBButton m_Button_Colors_Border_Tile;
	[SerializeField]
	private UISprite m_Sprite_Colors_Border_Tile;

	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_Colors_Border;
	[SerializeField]
	private UIInput m_Input_Colors_Border;

	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
	[SerializeField]
	private UIInput m_Input_Border_Radius;

	[SerializeField]
	private UISlider m_Slider_Scale;
	[SerializeField]
	private UIInput m_Input_Scale;

	[SerializeField]
	private SBButton m_Toggle_EnableLargePartScale;
	[SerializeField]
	private UIInput m_Input_LargePartScale;

	[SerializeField]
	private SBButton m_Toggle_EnableLargePartSeparatePage;

	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_IdStyle;
	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_Typeface;
	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_Weight;
	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_Size;
	[SerializeField]
	private UIInput m_Input_Size;

	[SerializeField]
	private SBButton m_Button_Color;
	[SerializeField]
	private UISprite m_Sprite_Color;

	[SerializeField]
	private UIInput m_Input_PaddingLeft;
	[SerializeField]
	private UIInput m_Input_PaddingRight;
	[SerializeField]
	private UIInput m_Input_PaddingBottom;
	[SerializeField]
	private UIInput m_Input_PaddingTop;
	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_PaddingUnit;

	[SerializeField]
	private UIInput m_Input_IntervalX;
	[SerializeField]
	private UIInput m_Input_IntervalY;
	[SerializeField]
	private SBPopupListRoot m_PopUpRoot_MarginUnit;

	[SerializeField]
	private SBButton Button_ChangeAngle;

	/// <summary>
	/// Item currently shown in the panel; null until a BOM item has been selected, and every
	/// handler and InitComponents reads and writes it.
	/// </summary>
	Ins_BOMItemData _itemData;

	// local values for handling dialogs
	private bool prevBoolValue;
	/// <summary>
	/// One slot shared by the border thickness, border radius and font size inputs; it holds the
	/// value from when an input gained focus so onDeselected can restore it before committing.
	/// </summary>
	private int prevIntValue;
	/// <summary>
	/// Item scale captured when the scale input gains focus, restored on deselect so the commit
	/// starts from the pre-edit value.
	/// </summary>
	private float _prevItemScaleValue;
	/// <summary>
	/// Large-part scale captured when its input gains focus, used the same way as
	/// _prevItemScaleValue.
	/// </summary>
	private float _prevLargeItemScaleValue;
	/// <summary>
	/// Shared by the four padding inputs and the two interval inputs; Vector2 margins are stored
	/// here through Unity's implicit conversion, which fills z and w with zero.
	/// </summary>
	private Vector4 prevVector;

	/// <summary>
	/// Zenject method injection; runs before Start, so _bomManager is set before any handler can
	/// use it.
	/// </summary>
	[Inject]
	public void Init(BOMManager bomManager)
	{
		_bomManager = bomManager;
	}

	/// <summary>
	/// Binding the current selection first means _itemData is already set when base.Start runs; the
	/// layout is repositioned afterwards so the scroll view matches the filled-in widgets.
	/// </summary>
	public override void Start()
	{
		HandleOnSelectingComponentChanged();
		base.Start();

		Reposition();
	}

	/// <summary>
	/// Lays out the flow container first and then resets the scroll view, so the scroll position is
	/// computed against the new layout.
	/// </summary>
	private void Reposition()
	{
		m_Flow.Reposition();
		m_ScrollView.ResetPosition();
	}


	/// <summary>
	/// Each handler below rebuilds the full argument list from _itemData and replaces one argument,
	/// so the order of the 21 arguments must match in every call.
	/// </summary>
	protected override void InitEventHandlers()
	{
		Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

		// Tab 0 means row layout: index 0 passes true for the row flag and any other tab passes
		// false, matching the SetActiveTab call in InitComponents.
		m_TabControl_Layout.onActived		+= delegate(int index) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, ( index == 0 ), _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};

		m_PopUpRoot_LayoutOrder.onSelectMenuItem += delegate (SBMenuItem item) {
			// A menu text that matches no case keeps this default, so an unknown label commits
			// Color_Size_Ascending instead of failing.
			Ins_BOMItemData.OrderT orderType = Ins_BOMItemData.OrderT.Color_Size_Ascending;

			switch ( item.OriginalText )
			{
				case "Color, Size Ascending"	: orderType = Ins_BOMItemData.OrderT.Color_Size_Ascending; break;
				case "Color, Size Descending"	: orderType = Ins_BOMItemData.OrderT.Color_Size_Descending; break;
				case "Part, Size Ascending"		: orderType = Ins_BOMItemData.OrderT.Part_Size_Ascending; break;
				case "Part, Size Descending"	: orderType = Ins_BOMItemData.OrderT.Part_Size_Descending; break;
			}

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, orderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};

		// Commits the inverse of the current background flag; the checkbox's own state is set
		// later by InitComponents when the item reports a change.
		EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, !_itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// prevBoolValue is a field while the old color is a local captured by both closures; the
		// background is switched on now so the preview shows the fill while the picker is open.
		EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate() {
			prevBoolValue = _itemData.IsUseBackground;
			Color prevColorValue = _itemData.BackgroundColor;
			_itemData.IsUseBackground = true;

			Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), _itemData.BackgroundColor);
			// Live preview: the color is written straight into this item and into every entry with
			// the same ID, without going through the wrapper.
			dlg.onColorChange = delegate(Color newColor) {
				_itemData.BackgroundColor = newColor;
				_itemData.IsUseBackground = true;

				foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
				{
					bomItemData.IsUseBackground = _itemData.IsUseBackground;
					bomItemData.BackgroundColor = _itemData.BackgroundColor;
				}
			};
			// Restores the pre-dialog flag and color, then commits the last previewed color with
			// the background enabled; this runs on every close, even if no color was picked, and
			// then commits the color the dialog opened with.
			dlg.onClose = delegate() {
				Color newColorValue = _itemData.BackgroundColor;

				_itemData.BackgroundColor = prevColorValue;
				_itemData.IsUseBackground = prevBoolValue;
				_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, true, newColorValue, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
			};
		});

		// Same toggle pattern as the fill checkbox, inverting only the border flag.
		EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, !_itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Mirrors the fill tile handler for the border: border forced on for the preview, old flag
		// and color restored on close, then committed with the border enabled.
		EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate() {
			prevBoolValue = _itemData.IsUseBorder;
			Color pevColorValue = _itemData.BorderColor;
			_itemData.IsUseBorder = true;

			Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _itemData.BorderColor);
			dlg.onColorChange = delegate(Color newColor) {
				_itemData.BorderColor = newColor;
				_itemData.IsUseBorder = true;

				foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
				{
					bomItemData.IsUseBorder = _itemData.IsUseBorder;
					bomItemData.BorderColor = _itemData.BorderColor;
				}
			};
			dlg.onClose = delegate() {
				Color newColorValue = _itemData.BorderColor;

				_itemData.BorderColor = pevColorValue;
				_itemData.IsUseBorder = prevBoolValue;
				_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, true, newColorValue, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
			};
		});

		// Choosing a thickness from the list also turns the border on; the menu text must be a
		// plain integer or int.Parse throws.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, true, _itemData.BorderColor, int.Parse(item.OriginalText), _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// Preview only, with nothing committed here. Example: "3px" becomes "3" after stripping
		// and trimming and parses to 3; text that does not parse sets thickness to 0.
		EventDelegate.Add(m_Input_Colors_Border.onChange, delegate() {
			try {
				_itemData.BorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", "").Trim());
			} catch {
				_itemData.BorderThickness = 0;
			}
			_itemData.IsUseBorder = true;

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.BorderThickness = _itemData.BorderThickness;
				bomItemData.IsUseBorder = _itemData.IsUseBorder;
			}
		});

		// Stores the thickness at focus time in the shared prevIntValue.
		EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate() {
			prevIntValue = _itemData.BorderThickness;
		});
		// Takes the previewed thickness, puts back the focus-time value and commits the new one
		// with the border enabled.
		EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate() {
			int newValue = _itemData.BorderThickness;
			_itemData.BorderThickness = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, true, _itemData.BorderColor, newValue, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// Radius menu entries are parsed as integers; unlike the thickness menu this leaves the
		// border flag unchanged.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, int.Parse(item.OriginalText), _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// Preview of the radius; unlike the thickness input there is no "px" stripping, so "4px"
		// fails to parse and gives 0.
		EventDelegate.Add(m_Input_Border_Radius.onChange, delegate() {
			try {
				_itemData.BorderRadius = int.Parse(m_Input_Border_Radius.value);
			} catch {
				_itemData.BorderRadius = 0;
			}

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.BorderRadius = _itemData.BorderRadius;
			}
		});
		EventDelegate.Add(m_Input_Border_Radius.onSelected, delegate() {
			prevIntValue = _itemData.BorderRadius;
		});
		// Same restore-then-commit sequence as the thickness input, passing the new radius.
		EventDelegate.Add(m_Input_Border_Radius.onDeselected, delegate() {
			int newValue = _itemData.BorderRadius;
			_itemData.BorderRadius = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, newValue, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// The slider's 0 to 1 range maps to a scale of 0 to 2: a slider value of 0.5 gives scale
		// 1.0, and InitComponents sets the slider to ItemScale / 2.
		EventDelegate.Add(m_Slider_Scale.onChange, delegate() {
			if ( _itemData == null )
			{
				return;
			}

			// Skips the commit when the slider already matches the item, for example right after
			// InitComponents has set it from the item.
			if ( m_Slider_Scale.value * 2f != _itemData.ItemScale )
			{
				foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
				{
					// Scale is copied only to same-ID entries with a higher Index, so earlier
					// entries keep their own scale, and the slider commits immediately instead of
					// on deselect.
					if ( bomItemData.Index > _itemData.Index )
					{
						bomItemData.ItemScale = m_Slider_Scale.value * 2f;
					}
				}
				_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, m_Slider_Scale.value * 2f, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
			}
		});
		// Ignores changes made while the input is not focused, such as InitComponents writing the
		// formatted text.
		EventDelegate.Add(m_Input_Scale.onChange, delegate() {
			if ( !m_Input_Scale.isSelected )
			{
				return;
			}

			try {
				// The typed number is a percentage: "150" gives 1.5. Text that does not parse
				// leaves ItemScale unchanged, but the loop below still copies it.
				_itemData.ItemScale = float.Parse(m_Input_Scale.value) / 100f;
			} catch {
			}

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				if ( bomItemData.Index > _itemData.Index )
				{
					bomItemData.ItemScale = _itemData.ItemScale;
				}
			}
		});

		EventDelegate.Add(m_Input_Scale.onSelected, delegate() {
			_prevItemScaleValue = _itemData.ItemScale;
		});
		// Restores the scale from focus time and commits the typed value.
		EventDelegate.Add(m_Input_Scale.onDeselected, delegate() {
			float newValue = _itemData.ItemScale;
			_itemData.ItemScale = _prevItemScaleValue;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, newValue, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// Inverts the flag that enables the separate large-part scale.
		EventDelegate.Add(m_Toggle_EnableLargePartScale.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, !_itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Preview of the large-part scale; this input also ignores changes made while it is not
		// focused.
		EventDelegate.Add(m_Input_LargePartScale.onChange, delegate() {
			if ( !m_Input_LargePartScale.isSelected )
			{
				return;
			}

			float newValue = 0f;
			if ( float.TryParse(m_Input_LargePartScale.value, out newValue) )
			{
				// The input shows a reduction percentage: typing 30 stores 1 - 0.3 = 0.7, and
				// InitComponents turns 0.7 back into "30%". Text that does not parse leaves the
				// value unchanged.
				_itemData.LargeBrickScale = 1f - newValue / 100f;
			}

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				if ( bomItemData.Index > _itemData.Index )
				{
					bomItemData.LargeBrickScale = _itemData.LargeBrickScale;
				}
			}
		});

		EventDelegate.Add(m_Input_LargePartScale.onSelected, delegate() {
			_prevLargeItemScaleValue = _itemData.LargeBrickScale;
		});
		EventDelegate.Add(m_Input_LargePartScale.onDeselected, delegate() {
			float newValue = _itemData.LargeBrickScale;
			_itemData.LargeBrickScale = _prevLargeItemScaleValue;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, newValue, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// Inverts the flag that puts large parts on their own page.
		EventDelegate.Add(m_Toggle_EnableLargePartSeparatePage.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, !_itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// Unlike the other menus this parses item.mValue, which must be an IdStyleT member name;
		// InitComponents shows that member's Description text on the label.
		m_PopUpRoot_IdStyle.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, (Ins_BOMItemData.IdStyleT)System.Enum.Parse(typeof(Ins_BOMItemData.IdStyleT), item.mValue), _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// The chosen menu text is stored as the font family name as-is.
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, item.OriginalText, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// The menu text must be a FontStyle member name or Enum.Parse throws; InitComponents shows
		// the member name on the label.
		m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText), _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// Font size from the list must be a plain integer.
		m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, int.Parse(item.OriginalText), _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		};
		// Text that does not parse leaves the font size unchanged; the current size is still
		// copied to all same-ID entries.
		EventDelegate.Add(m_Input_Size.onChange, delegate() {
			int fontSize;
			if ( int.TryParse(m_Input_Size.value, out fontSize) )
			{
				_itemData.FontSize = fontSize;
			}

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.FontSize = _itemData.FontSize;
			}
		});
		EventDelegate.Add(m_Input_Size.onSelected, delegate() {
			prevIntValue = _itemData.FontSize;
		});
		// Same restore-then-commit sequence as the other integer inputs, passing the new font
		// size.
		EventDelegate.Add(m_Input_Size.onDeselected, delegate() {
			int newValue = _itemData.FontSize;
			_itemData.FontSize = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, newValue, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
		});

		// Font color picker; there is no enable flag here, so only the color is captured and
		// restored.
		EventDelegate.Add(m_Button_Color.onClick, delegate() {
			Color prevColor = _itemData.FontColor;
			Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), _itemData.FontColor);
			dlg.onColorChange = delegate(Color newColor) {
				_itemData.FontColor = newColor;

				foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
				{
					bomItemData.FontColor = _itemData.FontColor;
				}
			};
			// Restores the pre-dialog color and commits whatever color was last previewed.
			dlg.onClose = delegate() {
				Color newColorValue = _itemData.FontColor;

				_itemData.FontColor = prevColor;
				_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, newColorValue, _itemData.PaddingInMili, _itemData.PaddingUnit, _itemData.MarginInMili);
			};
		});

		// Values are typed in the current padding unit and stored in millimeters; text that does
		// not parse counts as 0.
		EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_PaddingLeft.value);
			} catch {
			}

			// Converts from the item's unit to millimeters, the inverse of the display conversion
			// in InitComponents and OnChangeUnit.
			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			// Components are left = x, right = y, bottom = z, top = w; only x changes here and the
			// other three are kept.
			_itemData.PaddingInMili = new Vector4(valueMilimeter, _itemData.PaddingInMili.y, _itemData.PaddingInMili.z, _itemData.PaddingInMili.w);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.PaddingInMili = _itemData.PaddingInMili;
			}
		});
		// All four padding inputs share prevVector and capture the whole vector, so deselect
		// restores every side at once.
		EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate() {
			prevVector = _itemData.PaddingInMili;
		});
		// Restores the full padding vector from focus time and commits the vector holding the
		// edited side.
		EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate() {
			Vector4 newValue = _itemData.PaddingInMili;
			_itemData.PaddingInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, newValue, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Same as the left padding input, writing the y component.
		EventDelegate.Add(m_Input_PaddingRight.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_PaddingRight.value);
			} catch {
			}

			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			_itemData.PaddingInMili = new Vector4(_itemData.PaddingInMili.x, valueMilimeter, _itemData.PaddingInMili.z, _itemData.PaddingInMili.w);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.PaddingInMili = _itemData.PaddingInMili;
			}
		});
		EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate() {
			prevVector = _itemData.PaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate() {
			Vector4 newValue = _itemData.PaddingInMili;
			_itemData.PaddingInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, newValue, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Same as the left padding input, writing the z component.
		EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_PaddingBottom.value);
			} catch {
			}

			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			_itemData.PaddingInMili = new Vector4(_itemData.PaddingInMili.x, _itemData.PaddingInMili.y, valueMilimeter, _itemData.PaddingInMili.w);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.PaddingInMili = _itemData.PaddingInMili;
			}
		});
		EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate() {
			prevVector = _itemData.PaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate() {
			Vector4 newValue = _itemData.PaddingInMili;
			_itemData.PaddingInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, newValue, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Same as the left padding input, writing the w component.
		EventDelegate.Add(m_Input_PaddingTop.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_PaddingTop.value);
			} catch {
			}

			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			_itemData.PaddingInMili = new Vector4(_itemData.PaddingInMili.x, _itemData.PaddingInMili.y, _itemData.PaddingInMili.z, valueMilimeter);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.PaddingInMili = _itemData.PaddingInMili;
			}
		});
		EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate() {
			prevVector = _itemData.PaddingInMili;
		});
		EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate() {
			Vector4 newValue = _itemData.PaddingInMili;
			_itemData.PaddingInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, newValue, _itemData.PaddingUnit, _itemData.MarginInMili);
		});
		// Commits the chosen unit, whose menu text must be a LengthUnitT member name; stored
		// millimeter values are unchanged and only their displayed form changes.
		m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate (SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), _itemData.MarginInMili);

			// Rewrites the input texts in the item's PaddingUnit as it stands after the commit
			// call.
			OnChangeUnit();
		};

		// Spacing between items also uses PaddingUnit for input, so a single unit applies to both
		// padding and intervals.
		EventDelegate.Add(m_Input_IntervalX.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_IntervalX.value);
			} catch {
			}

			// Converts the typed interval from the shared unit into millimeters; text that does
			// not parse counts as 0.
			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			_itemData.MarginInMili = new Vector2(valueMilimeter, _itemData.MarginInMili.y);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.MarginInMili = _itemData.MarginInMili;
			}
		});
		// The Vector2 margin is widened into the shared Vector4 field, with z and w set to zero.
		EventDelegate.Add(m_Input_IntervalX.onSelected, delegate() {
			prevVector = _itemData.MarginInMili;
		});
		EventDelegate.Add(m_Input_IntervalX.onDeselected, delegate() {
			Vector2 newValue = _itemData.MarginInMili;
			// The Vector4 is narrowed back to x and y when restored, so the zero z and w are
			// dropped.
			_itemData.MarginInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, newValue);
		});
		// Same as the X interval, writing the y component.
		EventDelegate.Add(m_Input_IntervalY.onChange, delegate() {
			float valueMilimeter = 0f;
			try {
				valueMilimeter = float.Parse(m_Input_IntervalY.value);
			} catch {
			}

			valueMilimeter = Ins_StyleHelper.LengthUnit.ConvertUnits(valueMilimeter, _itemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
			_itemData.MarginInMili = new Vector2(_itemData.MarginInMili.x, valueMilimeter);

			foreach ( Ins_BOMItemData bomItemData in _bomManager.GetBomDataList(_itemData.ID) )
			{
				bomItemData.MarginInMili = _itemData.MarginInMili;
			}

		});
		EventDelegate.Add(m_Input_IntervalY.onSelected, delegate() {
			prevVector = _itemData.MarginInMili;
		});
		EventDelegate.Add(m_Input_IntervalY.onDeselected, delegate() {
			Vector2 newValue = _itemData.MarginInMili;
			_itemData.MarginInMili = prevVector;

			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, _itemData.PaddingUnit, newValue);
		});
		// This margin-unit menu also passes the chosen unit in the PaddingUnit argument, so it
		// changes the same unit as the padding-unit menu.
		m_PopUpRoot_MarginUnit.onSelectMenuItem += delegate (SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeBOMItem(_itemData, _itemData.IsShownAsRow, _itemData.OrderType, _itemData.IsUseBackground, _itemData.BackgroundColor, _itemData.IsUseBorder, _itemData.BorderColor, _itemData.BorderThickness, _itemData.BorderRadius, _itemData.ItemScale, _itemData.EnableLargeBrickScale, _itemData.LargeBrickScale, _itemData.EnableLargeBrickSeparatePage, _itemData.IdStyle, _itemData.FontFamilty, _itemData.FontStyle, _itemData.FontSize, _itemData.FontColor, _itemData.PaddingInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), _itemData.MarginInMili);

			OnChangeUnit();
		};

		// Opens the thumbnail angle editor for the parts listed in this item.
		EventDelegate.Add(Button_ChangeAngle.onClick, HandleChangeAngle);

	}
	/// <summary>
	/// Collects the distinct parts from the item's part and quantity list, loads their
	/// preview-angle records and opens the angle window. Nothing is committed until Save is
	/// clicked.
	/// </summary>
	private void HandleChangeAngle()
	{
		List<BOMManager.PartQuantity> partQuantityList = _bomManager.GetPartsList(_itemData);
		List<LDrawPart> partsList = new List<LDrawPart>();
		foreach (BOMManager.PartQuantity partQuantity in partQuantityList)
		{
			partsList.Add(partQuantity.Part);
		}

		// Each record in partInfoList is handed to the window and later saved back, so edits made
		// in the window are carried by these same records.
		List<global::PartInfo> partInfoList = PartInfoService.Instance.GetCustomPreviewAngleListFromLDrawPartsList(partsList);
		PartsThumbnailAngleSettingWindow dialog = PartsThumbnailAngleSettingWindow.Instantiate(partInfoList, ModelLibrary.Instance);
		dialog.onClickSave += () => {
			// Saves the angles first, then drops each part's cached render texture so the
			// thumbnails are drawn again at the new angle, and only then tells the item its parts
			// changed.
			PartInfoService.Instance.SetCustomPreviewAngle(partInfoList);
			
			foreach (LDrawPart part in partsList)
			{
				RenderTextureGenerator.ClearTextureCache(part);
			}
			_itemData.NotifyPartsListChanged();			
		};
	}

	/// <summary>
	/// Copies _itemData into the widgets. It runs on selection and whenever the item raises
	/// onDataChanged or onStyleChanged, so every commit refreshes the panel. Text inputs the user
	/// is typing in are skipped so a refresh does not overwrite their text.
	/// </summary>
	protected override void InitComponents()
	{
		if ( _itemData == null )
		{
			return;
		}

		// Row layout selects tab 0 and column layout selects tab 1, the inverse of the tab
		// handler.
		m_TabControl_Layout.SetActiveTab(_itemData.IsShownAsRow ? 0 : 1, false);
		m_Button_Colors_Fill_CheckBox.IsChecked = _itemData.IsUseBackground;
		m_Sprite_Colors_Fill_Tile.color = _itemData.BackgroundColor;
		
		m_Button_Colors_Border_CheckBox.IsChecked = _itemData.IsUseBorder;
		if ( !m_Input_Colors_Border.isSelected )
		{
			// Example: a thickness of 3 is shown as "3px", which the input handler strips again.
			m_Input_Colors_Border.Set(_itemData.BorderThickness.ToString() + "px", false);
		}
		m_Sprite_Colors_Border_Tile.color = _itemData.BorderColor;
		
		if ( !m_Input_Border_Radius.isSelected )
		{
			m_Input_Border_Radius.Set(_itemData.BorderRadius.ToString() ?? "", false);
		}

		// The slider shows half the scale: a scale of 1.5 puts the slider at 0.75.
		m_Slider_Scale.Set(_itemData.ItemScale / 2f, false);
		if ( !m_Input_Scale.isSelected )
		{
			// Example: a scale of 1.25 is shown as "125%".
			m_Input_Scale.Set(Mathf.RoundToInt(_itemData.ItemScale * 100f).ToString() + '%', false);
		}

		m_Toggle_EnableLargePartScale.IsChecked = _itemData.EnableLargeBrickScale;
		if ( !m_Input_LargePartScale.isSelected )
		{
			// Example: a large-part scale of 0.7 is shown as "30%".
			m_Input_LargePartScale.Set(Mathf.RoundToInt((1f - _itemData.LargeBrickScale) * 100f).ToString() + '%', false);
		}

		m_Toggle_EnableLargePartSeparatePage.IsChecked = _itemData.EnableLargeBrickSeparatePage;

		// Reads the Description attribute of the current IdStyleT member for the label; if there
		// is no attribute the label is empty.
		object[] attributes = typeof(Ins_BOMItemData.IdStyleT).GetMember(_itemData.IdStyle.ToString())[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
		string description = "";
		if ( attributes.Length > 0 )
		{
			description = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
		}
		m_PopUpRoot_IdStyle.valueLabel.text = description;

		m_PopUpRoot_Typeface.valueLabel.text = _itemData.FontFamilty;
		m_PopUpRoot_Weight.valueLabel.text = _itemData.FontStyle.ToString();
		if ( !m_Input_Size.isSelected )
		{
			m_Input_Size.Set(_itemData.FontSize.ToString() ?? "", false);
		}

		m_Sprite_Color.color = _itemData.FontColor;

		if ( !m_Input_PaddingLeft.isSelected )
		{
			// Stored millimeters are converted into the item's PaddingUnit for display, with the
			// same 3 argument OnChangeUnit uses.
			m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		if ( !m_Input_PaddingRight.isSelected )
		{
			m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		if ( !m_Input_PaddingBottom.isSelected )
		{
			m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		if ( !m_Input_PaddingTop.isSelected )
		{
			m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		m_PopUpRoot_PaddingUnit.valueLabel.text = _itemData.PaddingUnit.ToString();

		// Interval inputs are also shown in PaddingUnit, and both unit labels show that one unit.
		if ( !m_Input_IntervalX.isSelected )
		{
			m_Input_IntervalX.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		if ( !m_Input_IntervalY.isSelected )
		{
			m_Input_IntervalY.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3).ToString() ?? "", false);
		}
		m_PopUpRoot_MarginUnit.valueLabel.text = _itemData.PaddingUnit.ToString();
	}

	/// <summary>
	/// Removes the static selection handler so the page view no longer calls into this panel, and
	/// unsubscribes from the item this panel last listened to.
	/// </summary>
	protected override void CleanUp()
	{
		Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;

		if ( _itemData != null )
		{
			_itemData.onDataChanged -= InitComponents;
			_itemData.onStyleChanged -= InitComponents;
		}
	}

	/// <summary>
	/// Switches the panel to the BOM item now selected on the page view. Selections of other
	/// component types are ignored, and a repeat selection of the same item does nothing.
	/// </summary>
	private void HandleOnSelectingComponentChanged()
	{
		if ( Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.BOM )
		{
			return;
		}

		// Already bound to this item: keeps the existing subscriptions so InitComponents is not
		// subscribed twice.
		if ( Ins_PageDesign_PageView.Current.SelectingBOMItemMeta != null && _itemData == Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData )
		{
			return;
		}

		// Unsubscribes from the old item before switching, so its events stop refreshing this
		// panel.
		if ( _itemData != null )
		{
			_itemData.onDataChanged -= InitComponents;
			_itemData.onStyleChanged -= InitComponents;
		}

		// With no BOM item selected, _itemData keeps pointing at the old item but no longer
		// receives its events.
		if ( Ins_PageDesign_PageView.Current.SelectingBOMItemMeta == null )
		{
			return;
		}

		// Subscribes to both change events so commits from any source refresh the widgets.
		_itemData = Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData;
		if ( _itemData != null )
		{
			_itemData.onDataChanged += InitComponents;
			_itemData.onStyleChanged += InitComponents;
		}

		// Fills the widgets from the new item and then lays the panel out again.
		InitComponents();

		Reposition();
	}

	/// <summary>
	/// Reconverts the stored millimeter values into the item's current PaddingUnit and writes them
	/// into all six inputs and both unit labels. Unlike InitComponents it also overwrites an input
	/// that has focus.
	/// </summary>
	private void OnChangeUnit()
	{
		float valueX = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);
		float valueR = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);
		float valueY = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);
		float valueB = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);

		// Components map as in the input handlers: x is left, y is right, z is bottom and w is
		// top.
		m_Input_PaddingLeft.Set(valueX.ToString(), false);
		m_Input_PaddingRight.Set(valueR.ToString(), false);
		m_Input_PaddingBottom.Set(valueY.ToString(), false);
		m_Input_PaddingTop.Set(valueB.ToString(), false);
		m_PopUpRoot_PaddingUnit.valueLabel.text = _itemData.PaddingUnit.ToString();

		// Intervals use PaddingUnit too, matching the conversion in their input handlers.
		float valueI = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);
		float valueD = Ins_StyleHelper.LengthUnit.ConvertUnits(_itemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _itemData.PaddingUnit, 3);

		m_Input_IntervalX.Set(valueI.ToString(), false);
		m_Input_IntervalY.Set(valueD.ToString(), false);
		m_PopUpRoot_MarginUnit.valueLabel.text = _itemData.PaddingUnit.ToString();
	}
}
