/*
 * Keeps a properties panel in sync with the text item selected in the page design view, and sends
 * the user's edits back through _belleMexWrapper. When the selection changes to a text item, the
 * panel subscribes to that item's OnDataChanged and refills its controls from the item data. Each
 * typed field works in three steps. Selecting it saves the current value into a prev field. Each
 * change writes the parsed value straight into the item data as a live preview. Deselecting
 * restores the saved value and then passes the new value to Ins_PageDesign_ChangeTextItem. Popup,
 * tab, checkbox and color dialog edits go through the same call, and the other arguments are read
 * from the current item data.
 */
using UnityEngine;

public class Ins_PageDesign_Properties_Text : Base_PageDesign_Property {

	public UIInput  m_Input_Width;
	public UIInput  m_Input_Height;
	public UIInput  m_Input_Rotation;

	public SBButton  m_Button_Colors_Border_CheckBox;
	public SBButton  m_Button_Colors_Border_Tile;
	public UISprite  m_Sprite_Colors_Border_Tile;
	public SBPopupListRoot  m_PopUpRoot_Colors_Border;
	public UIInput  m_Input_Colors_Border;
	public SBPopupListRoot  m_PopUpRoot_Colors_Border_Radius;
	public UIInput  m_Input_Border_Radius;

	public SBPopupListRoot m_PopUpRoot_Typeface;
	public SBPopupListRoot m_PopUpRoot_Weight;
	public SBPopupListRoot m_PopUpRoot_Size;
	public UIInput  m_Input_Size;
	public SBButton  m_Button_Color;
	public UISprite  m_Sprite_Color;
	public UIInput  m_Input_LetterSpacing;
	public UIInput  m_Input_LineHeight;
    public SBTabControl  m_TabControl_HorizontalAlignment;
	public SBTabControl  m_TabControl_VerticalAlignment;

	/// <summary>
	/// The text item being edited, or null until a text item has been selected. Every handler below
	/// reads and writes it without a null check, so the handlers assume a selection exists before
	/// any control is used.
	/// </summary>
	private Ins_TextItemData _currentItemData;
	/// <summary>
	/// Rotation value saved when the rotation input is selected; it is put back on deselect.
	/// </summary>
	private float prevFloteValue;
	/// <summary>
	/// Shared by the size, letter spacing, line height, border thickness and border radius inputs.
	/// It holds the value saved by whichever of them was selected last, so each deselect relies on
	/// its own select having run just before.
	/// </summary>
	private int prevIntValue;
	/// <summary>
	/// Rect saved by the width or height input on select, so a deselect can put the whole rect back
	/// before sending the edited size.
	/// </summary>
	private Rect prevRectValue;
	/// <summary>
	/// Border visibility saved when the thickness input is selected, because that input's change
	/// handler forces ShowBorder to true for the preview.
	/// </summary>
	private bool prevIsUseBorder;

	/// <summary>
	/// Loading the current selection here means a text item that is already selected when the panel
	/// starts is shown without waiting for the next selection event.
	/// </summary>
	override public void Start () {
		HandleOnSelectingComponentChanged();

		base.Start();
	}

	/// <summary>
	/// Wires every control to the selected item data. On every Ins_PageDesign_ChangeTextItem call,
	/// the item data is passed first, then the full set of text and border properties in a fixed
	/// order, then true.
	/// </summary>
	override protected void InitEventHandlers () {
		Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

		// The typed number is in pixels and is converted to the rect's own unit; InitComponents
		// converts it back for display. If the text does not parse as an integer, for example
		// "12.5", the exception is caught and the rect keeps its last width.
		EventDelegate.Add(this.m_Input_Width.onChange, delegate() {
			try{
				this._currentItemData.ContentRect = new Rect(
					_currentItemData.ContentRect.x,
					_currentItemData.ContentRect.y,
					Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(this.m_Input_Width.value),-1),
					_currentItemData.ContentRect.height
				);
			}catch{
			}
		});

		// Saves the whole rect, not only the width, because the deselect handler puts the rect
		// back as one value.
		EventDelegate.Add(this.m_Input_Width.onSelected,  delegate() {
			prevRectValue = this._currentItemData.ContentRect;
		});

		// Takes the previewed rect, puts the saved rect back into the data, and sends the
		// previewed rect as the new ContentRect, so that the change reaches the item data only
		// through this call.
		EventDelegate.Add(this.m_Input_Width.onDeselected,  delegate() {

			Rect newRect = this._currentItemData.ContentRect;
			this._currentItemData.ContentRect = prevRectValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				newRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Same as the width input but for the height. Text that is not an integer leaves the
		// height unchanged.
		EventDelegate.Add(this.m_Input_Height.onChange, delegate() {
			try{
				this._currentItemData.ContentRect = new Rect(
					_currentItemData.ContentRect.x,
					_currentItemData.ContentRect.y,
					_currentItemData.ContentRect.width,
					Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(this.m_Input_Height.value), -1)
				);
			}catch{
			}
		});

		// Saves the full rect for the height deselect handler.
		EventDelegate.Add(this.m_Input_Height.onSelected,  delegate() {
			prevRectValue = this._currentItemData.ContentRect;
		});

		// Puts the saved rect back and sends the previewed rect, the same as the width deselect
		// handler.
		EventDelegate.Add(this.m_Input_Height.onDeselected,  delegate() {

			Rect newRect = this._currentItemData.ContentRect;
			this._currentItemData.ContentRect = prevRectValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				newRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// float.Parse accepts fractions such as "45.5". Text that cannot be parsed leaves the last
		// rotation in place.
		EventDelegate.Add(this.m_Input_Rotation.onChange, delegate() {
			try{
				this._currentItemData.Rotation = float.Parse(this.m_Input_Rotation.value);
			}catch{
			}
		});

		EventDelegate.Add(this.m_Input_Rotation.onSelected,  delegate() {
			prevFloteValue = this._currentItemData.Rotation;
		});

		// Puts the saved rotation back into the data and sends the previewed angle as the rotation
		// argument.
		EventDelegate.Add(this.m_Input_Rotation.onDeselected,  delegate() {

			float newValue = this._currentItemData.Rotation;
			this._currentItemData.Rotation = prevFloteValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				newValue,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Popup choices have no preview step, so the menu item's OriginalText is passed directly
		// as the font family.
		m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				item.OriginalText,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		// The menu text must be the exact name of a FontStyle member. This parse is not inside a
		// try, so any other text throws out of the handler.
		m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				(FontStyle) System.Enum.Parse(typeof(FontStyle), item.OriginalText),
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		// The menu text is parsed as an integer font size with no try, so text that is not an
		// integer throws.
		m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				int.Parse(item.OriginalText),
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		EventDelegate.Add(this.m_Input_Size.onChange, delegate() {
			// Text that is not an integer is ignored, and the last valid preview stays.
			try{
				this._currentItemData.FontSize = int.Parse(this.m_Input_Size.value);
			}catch{
			}
		});

		// Saves the font size for the deselect handler below; it shares prevIntValue with the
		// other integer inputs.
		EventDelegate.Add(this.m_Input_Size.onSelected,  delegate() {
			prevIntValue = this._currentItemData.FontSize;
		});

		// Puts the saved size back and sends the previewed size as the FontSize argument.
		EventDelegate.Add(this.m_Input_Size.onDeselected,  delegate() {

			int value = this._currentItemData.FontSize;
			this._currentItemData.FontSize = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				value,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Each click opens a new color dialog anchored at the button's widget and captures its own
		// prevColor, so dialogs opened on separate clicks do not share state.
		EventDelegate.Add(m_Button_Color.onClick, delegate ()
		{
			Color prevColor = _currentItemData.FontColor;

			Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Color.GetComponent<UIWidget>(), _currentItemData.FontColor, true);

		 	// Each color picked in the dialog is written into the data at once as a live preview.
		 	dialog.onColorChange = delegate (Color newColor) {
				 this._currentItemData.FontColor = newColor;
			};

			// When the dialog closes, the last previewed color is sent and the data first gets
			// back the color it had when the dialog opened.
			dialog.onClose = delegate () {

				Color value = this._currentItemData.FontColor;
            	this._currentItemData.FontColor = prevColor;

				_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
					this._currentItemData,
					this._currentItemData.TextValue,
					this._currentItemData.ContentRect,
					this._currentItemData.Rotation,
					this._currentItemData.FontFamily,
					this._currentItemData.FontStyle,
					this._currentItemData.FontSize,
					value,
					this._currentItemData.LetterSpacing,
					this._currentItemData.LineHeight,
					this._currentItemData.HorizontalAlignment,
					this._currentItemData.VerticalAlignment,
					this._currentItemData.ShowBorder,
					this._currentItemData.BorderThickness,
					this._currentItemData.BorderRadius,
					this._currentItemData.BorderColor,
					true
				);
			};
		});

		// Text that is not an integer is ignored, and the letter spacing keeps its last valid
		// preview.
		EventDelegate.Add(this.m_Input_LetterSpacing.onChange, delegate() {
			try{
				this._currentItemData.LetterSpacing = int.Parse(this.m_Input_LetterSpacing.value);
			}catch{
			}
		});

		EventDelegate.Add(this.m_Input_LetterSpacing.onSelected,  delegate() {
			prevIntValue = this._currentItemData.LetterSpacing;
		});

		// Puts the saved spacing back and sends the previewed spacing.
		EventDelegate.Add(this.m_Input_LetterSpacing.onDeselected,  delegate() {

			int value = this._currentItemData.LetterSpacing;
			this._currentItemData.LetterSpacing = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				value,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Text that is not an integer is ignored, and the line height keeps its last valid
		// preview.
		EventDelegate.Add(this.m_Input_LineHeight.onChange, delegate() {
			try{
				this._currentItemData.LineHeight = int.Parse(this.m_Input_LineHeight.value);
			}catch{
			}
		});

		EventDelegate.Add(this.m_Input_LineHeight.onSelected,  delegate() {
			prevIntValue = this._currentItemData.LineHeight;
		});

		// Puts the saved line height back and sends the previewed value.
		EventDelegate.Add(this.m_Input_LineHeight.onDeselected,  delegate() {

			int value = this._currentItemData.LineHeight;
			this._currentItemData.LineHeight = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				value,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});		 

		// Tab indices 0 to 3 map to Left, Center, Right and Justify. Any other index falls through
		// the switch and sends Left.
		m_TabControl_HorizontalAlignment.onActived += delegate(int idx) {
			Ins_TextItemData.HorizontalAlignmentT newAlign = Ins_TextItemData.HorizontalAlignmentT.Left;

			switch (idx)
			{
				case 0:
					newAlign = Ins_TextItemData.HorizontalAlignmentT.Left;
					break;
				case 1:
					newAlign = Ins_TextItemData.HorizontalAlignmentT.Center;
					break;
				case 2:
					newAlign = Ins_TextItemData.HorizontalAlignmentT.Right;
					break;
				case 3:
					newAlign = Ins_TextItemData.HorizontalAlignmentT.Justify;
					break;
			}

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				newAlign,
				this._currentItemData.VerticalAlignment,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		// Tab indices 0 to 2 map to Top, Center and Bottom. Any other index sends Top.
		m_TabControl_VerticalAlignment.onActived += delegate(int idx) {
			Ins_TextItemData.VerticalAlignmentT newAlign = Ins_TextItemData.VerticalAlignmentT.Top;

			switch (idx)
			{
				case 0:
					newAlign = Ins_TextItemData.VerticalAlignmentT.Top;
					break;
				case 1:
					newAlign = Ins_TextItemData.VerticalAlignmentT.Center;
					break;
				case 2:
					newAlign = Ins_TextItemData.VerticalAlignmentT.Bottom;
					break;
			}
			
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				newAlign,
				this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		// Sends the opposite of the current ShowBorder. The checkbox state itself is set only by
		// InitComponents from the item data.
		EventDelegate.Add(this.m_Button_Colors_Border_CheckBox.onClick, delegate () {

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				!this._currentItemData.ShowBorder,
				this._currentItemData.BorderThickness,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Picking a border color also shows the border while the dialog is open, so the color can
		// be seen. On close, both the color and the visibility are put back before the call.
		EventDelegate.Add(this.m_Button_Colors_Border_Tile.onClick, delegate () {

			// These locals are captured by the dialog's close handler, so each dialog restores the
			// state from its own opening.
			bool prevIsUseBorder = this._currentItemData.ShowBorder;
			Color prevBorderColor = this._currentItemData.BorderColor;

			// Forces the border on for the preview only; the value sent on close is the saved
			// visibility.
			this._currentItemData.ShowBorder = true;

			Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), _currentItemData.BorderColor, true);

		 	dialog.onColorChange = delegate (Color newColor) {
				 this._currentItemData.BorderColor = newColor;
			};

			dialog.onClose = delegate () {

				Color value = this._currentItemData.BorderColor;
            	this._currentItemData.BorderColor = prevBorderColor;
				// Because the saved visibility is restored here, the call sends ShowBorder as it
				// was before the dialog opened, together with the new color. A hidden border
				// therefore stays hidden after a color is chosen.
				this._currentItemData.ShowBorder = prevIsUseBorder;

				_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
					this._currentItemData,
					this._currentItemData.TextValue,
					this._currentItemData.ContentRect,
					this._currentItemData.Rotation,
					this._currentItemData.FontFamily,
					this._currentItemData.FontStyle,
					this._currentItemData.FontSize,
					this._currentItemData.FontColor,
					this._currentItemData.LetterSpacing,
					this._currentItemData.LineHeight,
					this._currentItemData.HorizontalAlignment,
					this._currentItemData.VerticalAlignment,
					this._currentItemData.ShowBorder,
					this._currentItemData.BorderThickness,
					this._currentItemData.BorderRadius,
					value,
					true
				);
			};

			
		});

		// Choosing a thickness always sends ShowBorder as true, so this turns the border on. The
		// menu text is parsed with no try, so text that is not an integer throws.
		m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				true,
				int.Parse(item.OriginalText),
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		};

		// The field is shown with a "px" suffix, which is removed before parsing. Text that does
		// not parse is caught and the last thickness stays, and the border is shown either way.
		EventDelegate.Add(this.m_Input_Colors_Border.onChange, delegate() {

			try{
				this._currentItemData.BorderThickness = int.Parse(this.m_Input_Colors_Border.value.Replace("px", "").Trim());
			}catch{
			}
			this._currentItemData.ShowBorder = true;
			
		});

		// Saves both the thickness and the visibility, because the change handler above overwrites
		// both.
		EventDelegate.Add(this.m_Input_Colors_Border.onSelected,  delegate() {
			prevIntValue = this._currentItemData.BorderThickness;
			prevIsUseBorder = this._currentItemData.ShowBorder;
		});

		// Puts back the saved thickness and visibility, then sends the new thickness with
		// ShowBorder true. Leaving this field therefore shows the border even if the thickness did
		// not change.
		EventDelegate.Add(this.m_Input_Colors_Border.onDeselected,  delegate() {

			int value = this._currentItemData.BorderThickness;

			this._currentItemData.BorderThickness = prevIntValue;
			this._currentItemData.ShowBorder = prevIsUseBorder;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				true,
				value,
				this._currentItemData.BorderRadius,
				this._currentItemData.BorderColor,
				true
			);
		});

		// Choosing a radius also sends ShowBorder as true. Text that is not an integer throws
		// because the parse is not inside a try.
		m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item) {
			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				_currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				true,
				this._currentItemData.BorderThickness,
				int.Parse(item.OriginalText),
				this._currentItemData.BorderColor,
				true
			);
		};

		// Unlike the other inputs, text that does not parse sets the preview radius to 0 instead
		// of keeping the last value. For example, clearing the field gives 0.
		EventDelegate.Add(this.m_Input_Border_Radius.onChange, delegate() {

			try{
				this._currentItemData.BorderRadius = int.Parse(this.m_Input_Border_Radius.value);
			}catch{
				this._currentItemData.BorderRadius = 0;
			}
		});

		// Saves the radius for the deselect handler below.
		EventDelegate.Add(this.m_Input_Border_Radius.onSelected,  delegate() {
			prevIntValue = this._currentItemData.BorderRadius;
		});

		// Puts the saved radius back and sends the previewed radius. ShowBorder is sent as true,
		// the same as for thickness.
		EventDelegate.Add(this.m_Input_Border_Radius.onDeselected,  delegate() {

			int value = this._currentItemData.BorderRadius;
			this._currentItemData.BorderRadius = prevIntValue;

			_belleMexWrapper.Ins_PageDesign_ChangeTextItem(
				this._currentItemData,
				this._currentItemData.TextValue,
				this._currentItemData.ContentRect,
				this._currentItemData.Rotation,
				this._currentItemData.FontFamily,
				this._currentItemData.FontStyle,
				this._currentItemData.FontSize,
				this._currentItemData.FontColor,
				this._currentItemData.LetterSpacing,
				this._currentItemData.LineHeight,
				this._currentItemData.HorizontalAlignment,
				this._currentItemData.VerticalAlignment,
				true,
				this._currentItemData.BorderThickness,
				value,
				this._currentItemData.BorderColor,
				true
			);
		});
	}

	/// <summary>
	/// Refills the panel from _currentItemData. It runs on every selection change and on each
	/// OnDataChanged of the selected item.
	/// </summary>
	override protected void InitComponents() {
		if (_currentItemData == null)
		{
			return;
		}

		// A selected input is skipped so that refreshes caused by data changes do not overwrite
		// text the user is typing. Width and height are converted back to pixels for display.
		if(!m_Input_Width.isSelected){
			m_Input_Width.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(this._currentItemData.ContentRect.width, -1).ToString(), false);
		}

		if(!m_Input_Height.isSelected){
			m_Input_Height.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(this._currentItemData.ContentRect.height, -1).ToString(), false);
		}

		if(!m_Input_Rotation.isSelected){
			m_Input_Rotation.Set(this._currentItemData.Rotation.ToString(), false);
		}

		// The checkbox and the color swatches have no typing state, so they are always refreshed.
		m_Button_Colors_Border_CheckBox.IsChecked = this._currentItemData.ShowBorder;
		m_Sprite_Colors_Border_Tile.color = _currentItemData.BorderColor;

		if(!m_Input_Colors_Border.isSelected){
			// The thickness is shown with a "px" suffix; the input's change handler removes it
			// again before parsing.
			m_Input_Colors_Border.Set(
				this._currentItemData.BorderThickness.ToString()+"px", false);
		}

		if(!m_Input_Border_Radius.isSelected){
			m_Input_Border_Radius.Set(
				this._currentItemData.BorderRadius.ToString(), 
				false
			);
		}

		// The size popup's label is not updated here; the size is shown only through m_Input_Size.
		m_PopUpRoot_Typeface.valueLabel.text = _currentItemData.FontFamily;
		m_PopUpRoot_Weight.valueLabel.text = _currentItemData.FontStyle.ToString();

		if(!m_Input_Size.isSelected){
			m_Input_Size.Set(this._currentItemData.FontSize.ToString(), false);
		}
		
		m_Sprite_Color.color = _currentItemData.FontColor;

		if(!m_Input_LetterSpacing.isSelected){
			m_Input_LetterSpacing.Set(this._currentItemData.LetterSpacing.ToString(), false);
		}

		if(!m_Input_LineHeight.isSelected){
			m_Input_LineHeight.Set(this._currentItemData.LineHeight.ToString(), false);
		}

		// The tab is chosen from the enum's integer value. That value must match the index mapping
		// in the onActived handlers, or a round trip would select a different tab.
		m_TabControl_HorizontalAlignment.SetActiveTab((int) _currentItemData.HorizontalAlignment, false);
		m_TabControl_VerticalAlignment.SetActiveTab((int) _currentItemData.VerticalAlignment, false);
	}

	/// <summary>
	/// Removes both subscriptions, the selection event and the current item's OnDataChanged, so
	/// that neither keeps calling into this panel.
	/// </summary>
	override protected void CleanUp () {
		Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;

		if (_currentItemData != null)
		{
			_currentItemData.OnDataChanged -= InitComponents;
		}
	}

	/// <summary>
	/// Moves the panel to a newly selected text item. Selections of other component types leave the
	/// panel on its current item.
	/// </summary>
	void HandleOnSelectingComponentChanged () {

		if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Text) {
			return;
		}

		// If the item is already the current one, the method returns here, so the OnDataChanged
		// handler is not added a second time.
		if (Ins_PageDesign_PageView.Current.SelectingTextItemMeta != null && _currentItemData == Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData) {
			return;
		}

		// Unsubscribes from the previous item before switching, so its later changes do not
		// refresh the panel.
		if (_currentItemData != null) {
			_currentItemData.OnDataChanged -= InitComponents;
		}
		
		// With no text item meta, the method stops after unsubscribing. _currentItemData still
		// points to the previous item, but no longer refreshes the panel.
		if (Ins_PageDesign_PageView.Current.SelectingTextItemMeta == null) {
			return;
		}

		_currentItemData = Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData;

		if (_currentItemData != null) {
			_currentItemData.OnDataChanged += InitComponents;
		}

		// Fills the controls at once, without waiting for the new item's first OnDataChanged.
		InitComponents();
	}
}
