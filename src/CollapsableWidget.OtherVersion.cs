/*
 * Collapses a UIWidget to zero height and restores the height last recorded by
 * updateOriginalHeight, which runs in Awake and keeps a collapsed widget at zero.
 */
using UnityEngine;

public class CollapsableWidget : MonoBehaviour
{
	#region Unity Functions
	void Awake()
	{
		updateOriginalHeight();
	}
	#endregion

	#region Public Functions
	public void updateOriginalHeight()
	{
		height = widget.height;

		if (isCollapsed) {
			widget.height = 0;
		}
	}

	public void collapse()
	{
		isCollapsed = true;
		widget.height = 0;
	}

	public void expand()
	{
		isCollapsed = false;
		widget.height = height;
	}
	#endregion
	
	#region Private properties
	[SerializeField]
	UIWidget widget = null;
	[SerializeField]
	public bool isCollapsed = false;
	int height = 0;
	#endregion
}
