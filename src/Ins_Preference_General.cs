using UnityEngine;

/// <summary>
/// Refactoring from <see cref="Preferences_General"/>
/// </summary>
public class Ins_Preference_General : MonoBehaviour {
	/// <summary>
	/// Reference to the checkbox for autoFlipSymbol option.
	/// </summary>
	public SBButton	autoFlipSymbol_CheckBox;
	
	/// <summary>
	/// Indicator whether the option value is changed to note for rolling back in case cancel button is clicked.
	/// </summary>
	private bool	m_originalAutoFlipSymbol;

	#region Delegate Handler

	/// <summary>
	/// The preference is changed live on every click, so a cancel must write back the value
	/// captured when the page started.
	/// </summary>
	private void HandleCancel( )
	{
		// Rollback to the original value.
		Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation = m_originalAutoFlipSymbol;
	}

	#endregion

	#region View controller

	// Use this for initialization
	void Start () {
	
		initComponenets();

		initEventListener();
	}

	void updateAutoFlipSymbolOption()
	{
		autoFlipSymbol_CheckBox.IsChecked = Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
	}

	#endregion

	// Initialize all components.
	void initComponenets()
	{
		// Note the original value for rolling back.
		m_originalAutoFlipSymbol = Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;

		// Add flip symbol
		updateAutoFlipSymbolOption();
	}

	// Initialize event listener to receive clicked event is critical to synchronize between view and data model.
	void initEventListener()
	{
		// The value is toggled on the model and the checkbox is refreshed from it, so the view
		// always mirrors the stored preference.
		EventDelegate.Add( autoFlipSymbol_CheckBox.onClick, ()=>{
			// Toggle the value.
			Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation = ! Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
			// Update the UI with the preference's value.
			updateAutoFlipSymbolOption();
			// Mark it as changed so closing the window asks, and a cancel rolls it back.
			if( Ins_PreferencesWindow.Current != null )
				Ins_PreferencesWindow.Current.IsChanged = true;
		});


		// Cancel
		Ins_PreferencesWindow.onCancel += HandleCancel;
	}

	/// <summary>
	/// Unsubscribe from the static cancel event so a destroyed page cannot roll the preference back
	/// later.
	/// </summary>
	void OnDestroy( )
	{

		// Remove subscription.
		Ins_PreferencesWindow.onCancel -= HandleCancel;
	}
}
