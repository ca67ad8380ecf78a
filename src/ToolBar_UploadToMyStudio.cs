using UnityEngine;

using Studio.Application.Services;
using Studio.Application.Services.Backend;


/// <summary>
/// Toolbar button that passes the upload request to the menu handler by its menu label.
/// </summary>
public class ToolBar_UploadToMyStudio : MonoBehaviour {
	public static ToolBar_UploadToMyStudio Current {
		get; internal set;
	}

	/// <summary>
	/// This function is raised when the object is Clicked on the UI
	/// And will pass the upload selection to the MenuHandler
	/// </summary>
	private void OnClick()
	{
		if (MenuHandler.Current != null)
		{
			// The text must match the label the menu handler expects; a mismatch does nothing
			// visible here.
			MenuHandler.Current.handleMenuSelection("Upload to My Baseplate", null);
		}
	}
	
	/// <summary>
	/// Called when the Start() method was called
	/// </summary>
	private void Start() {
		Current = this;
	}

	private void OnTooltip(bool isShow) {
		if (isShow) {
			Services.TooltipService.Instance.ShowTooltip("Upload to MyStudio", Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.None, ExternalLinkKeyEnum.None);
		}
	}
}
