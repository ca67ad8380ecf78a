using UnityEngine;
using Script.UI_Script.ActionPalette;
using Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Debug = UnityEngine.Debug;

/// <summary>
/// Creates a tooltip when the NGUI widget on this object is hovered over for enoug time.
/// </summary>
public class ToolTipText : MonoBehaviour
{
	/// <summary>
	/// The text can be changed at run time; the next hover shows the new value.
	/// </summary>
	public string Message
	{
		get { return _message; }
		set { _message = value; }
	}

	/// <summary>
	/// Display the tooltip.
	/// </summary>
	public void ShowTooltip()
	{
		// A disabled component shows nothing, even on click.
		if (!enabled)
			return;
		
		Services.TooltipService.Instance.ShowTooltip(Message, _shortcut, _helpLinkKey);
	}

	private void OnTooltip(bool isShow)
	{
		if (isShow)
		{
			ShowTooltip();
		}
	}
	
	/// <summary>
	/// On mouse click, if AllowClickToShow if enabled, show a tooltip.
	/// </summary>
	private void OnClick()
	{
		if (_allowClickToShow)
		{
			ShowTooltip();
		}
	}

	/// <summary>
	/// On mouse hover, if AllowClickToShow if enabled and hover is false, hide tooltip.
	/// </summary>
	private void OnHover(bool isOver)
	{
		// Hiding on mouse leave only applies to click-to-show, so hover tooltips are left to the
		// tooltip service.
		if (_allowClickToShow && !isOver)
		{
			Services.TooltipService.Instance.HideTooltip();
		}
	}

	[Tooltip("If the tooltip should be shown on click in addition to extended hover.")]
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("AllowClickToShow")]
	private bool _allowClickToShow = false;

	[Tooltip("Message displayed in the tooltip.")]
	[Multiline]	
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("Msg")]
	private string _message = "";

	[Tooltip("Optional link key to help article. Opened via ctrl + click.")]
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_helpLink")]
	private ExternalLinkKeyEnum _helpLinkKey;

	[Tooltip("If set, will show the key for this shortcut next to the tooltip.")]
	[SerializeField]
	private KeyboardShortcut _shortcut = KeyboardShortcut.None;

	private string _shortcutKey;
}
