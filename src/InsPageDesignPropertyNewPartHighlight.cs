/*
 * Edits the current style's new-part highlight: whether it is visible, its color and its line
 * thickness. The on/off buttons and the thickness popup pass a value straight to the wrapper call.
 * The color dialog and the thickness input instead write previews directly into CurrentStyleData,
 * and only commit when the edit ends. Each of these two edits snapshots the old values first,
 * restores them at the end, then passes the final value to the wrapper. InitComponents redraws the
 * controls whenever the step preview changes, and CleanUp removes that subscription.
 */
using UnityEngine;

public class InsPageDesignPropertyNewPartHighlight : Base_PageDesign_Property {

	public SBButton m_Button_Visible_On;
	public SBButton m_Button_Visible_Off;
	public SBTabControl m_TabControl_Visible;
	public SBButton m_Button_Tile;
	public UISprite m_Sprite_Tile;
	public SBPopupListRoot m_PopUpRoot_Thickness;
	public UIInput m_Input_Thickness;
	
	/// <summary>
	/// Snapshots taken when a color or thickness edit starts; both edits share the visibility
	/// snapshot.
	/// </summary>
	bool prevBoolValue = false;
	int prevIntValue = 0;

	protected override void InitEventHandlers ()
	{
		EventDelegate.Add (Ins_StyleData.onChangedStepPreview, InitComponents);

		// Each button sets its own fixed value.
		EventDelegate.Add (m_Button_Visible_On.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, CurrentStyleData.HighlightNewPartThickness, CurrentStyleData.HighlightNewPartColor, true);
		});

		EventDelegate.Add (m_Button_Visible_Off.onClick, delegate() {
			_belleMexWrapper.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, false, CurrentStyleData.HighlightNewPartThickness, CurrentStyleData.HighlightNewPartColor, true);
		});

		EventDelegate.Add (m_Button_Tile.onClick, delegate() {
			Color prevColor = CurrentStyleData.HighlightNewPartColor;
			prevBoolValue = CurrentStyleData.IsHighlightNewPart;

			Ins_ColorPickerDialog colorDialog = Ins_ColorPickerDialog.Instantiate (m_Button_Tile.GetComponent<UIWidget> (), CurrentStyleData.HighlightNewPartColor, true);

			colorDialog.onColorChange = (newColor) => {
				CurrentStyleData.HighlightNewPartColor = newColor;
				// The preview turns the highlight on so the chosen color can be seen.
				CurrentStyleData.IsHighlightNewPart = true;
			};

			colorDialog.onClose = () => {
				Color returnColor = CurrentStyleData.HighlightNewPartColor;

				// Restoring first means the wrapper call starts from the pre-dialog state and
				// applies only the final color, always with visibility on.
				CurrentStyleData.HighlightNewPartColor = prevColor;
				CurrentStyleData.IsHighlightNewPart = prevBoolValue;

				_belleMexWrapper.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, CurrentStyleData.HighlightNewPartThickness, returnColor, true);
			};
		});

		m_PopUpRoot_Thickness.onSelectMenuItem += (item) => {
			_belleMexWrapper.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, int.Parse(item.OriginalText) ,CurrentStyleData.HighlightNewPartColor, true);
		};

		EventDelegate.Add (m_Input_Thickness.onChange, delegate() {
			try
			{
				// For example, "3px" gives 3, and text that fails to parse gives 0.
				CurrentStyleData.HighlightNewPartThickness = int.Parse(m_Input_Thickness.value.Replace("px", ""));
			}
			catch 
			{
				CurrentStyleData.HighlightNewPartThickness = 0;
			}

			CurrentStyleData.IsHighlightNewPart = true;
		});
		

		// Snapshot used for the restore on deselect below.
		EventDelegate.Add (m_Input_Thickness.onSelected, delegate() {
			prevBoolValue = CurrentStyleData.IsHighlightNewPart;
			prevIntValue = CurrentStyleData.HighlightNewPartThickness;
		});

		EventDelegate.Add (m_Input_Thickness.onDeselected, delegate() {
			int returnIntValue = CurrentStyleData.HighlightNewPartThickness;

			CurrentStyleData.HighlightNewPartThickness = prevIntValue;
			CurrentStyleData.IsHighlightNewPart = prevBoolValue;
			_belleMexWrapper.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, returnIntValue ,CurrentStyleData.HighlightNewPartColor, true);
		});
	}

	protected override void InitComponents ()
	{
		if (CurrentStyleData.IsHighlightNewPart) {
			m_TabControl_Visible.SetActiveTab (0, false);

		} else {
			m_TabControl_Visible.SetActiveTab (1, false);
		}

		// Skipped while the field is focused, so a preview refresh does not overwrite the text
		// being typed.
		if (!m_Input_Thickness.isSelected)
			m_Input_Thickness.Set(CurrentStyleData.HighlightNewPartThickness.ToString() + "px", false);

		// Sprite_Tile
		m_Sprite_Tile.color = CurrentStyleData.HighlightNewPartColor;
	}

	protected override void CleanUp ()
	{
		// Matches the Add in InitEventHandlers; otherwise the step-preview event would keep
		// calling InitComponents on this panel.
		EventDelegate.Remove (Ins_StyleData.onChangedStepPreview, InitComponents);
	}
}
