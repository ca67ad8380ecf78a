/*
 * Adjusts the layout when running as the macOS player: it hides the Windows menu bar, shifts the
 * early-access banner and the listed widgets by 30 anchor units, and then has the layout info
 * announce the new panel sizes. The banner is hidden on every platform.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Preferences;

public class UILayoutAdjustmentBasedOnPlatform : MonoBehaviour
{
	IEarlyAccessPreferences _earlyAccessPreferences;
	IHomeScreenPreferences _homeScreenPreferences;

	public List<UIWidget> uiWidgetList_Top = new List<UIWidget>();
	public List<UIWidget> uiWidgetList_TopBottom = new List<UIWidget>();
	public UIWidget earlyAccessBanner;
	public UIWidget uiMenubarForWindows;

    [Zenject.Inject]
	public void Init(
		IEarlyAccessPreferences earlyAccessPreferences,
		IHomeScreenPreferences homeScreenPreferences)
	{
		_earlyAccessPreferences = earlyAccessPreferences;
		_homeScreenPreferences = homeScreenPreferences;
	}

	// Use this for initialization
	protected void Start ()
	{
		bool isRearrangementNeeded = false;
		int adjustmentVal = 0;

		earlyAccessBanner.gameObject.SetActive(false);

		if (Application.platform == RuntimePlatform.OSXPlayer)
		{
			adjustmentVal += 30;
			isRearrangementNeeded = true;
			this.uiMenubarForWindows.gameObject.SetActive(false);

			earlyAccessBanner.topAnchor.absolute += 30;
			earlyAccessBanner.bottomAnchor.absolute += 30;
			earlyAccessBanner.UpdateAnchors();
		}

		if (isRearrangementNeeded)
		{
			foreach (var widget in this.uiWidgetList_TopBottom)
			{
				// Widgets in uiWidgetList_TopBottom move both edges and keep their height, whereas
				// those in uiWidgetList_Top move only the top edge.
				widget.topAnchor.absolute += adjustmentVal;
				widget.bottomAnchor.absolute += adjustmentVal;
				
				// Outside the editor, a widget whose Start has not yet run gets its anchor update
				// deferred to its next update.
				if(widget.StartHasBeenCalled || Application.isEditor)
				{
					widget.UpdateAnchors ();
				}
				else
				{
					widget.ForceToUpdateAnchorsInNextUpdate();
				}
			}

			foreach (var widget in this.uiWidgetList_Top)
			{
				widget.topAnchor.absolute += adjustmentVal;

				if(widget.StartHasBeenCalled || Application.isEditor)
				{
					widget.UpdateAnchors ();
				}
				else
				{
					widget.ForceToUpdateAnchorsInNextUpdate();
				}
			}
			Preferences.Instance.LayoutInfo.NotifyChangedBuildingPalettePanelSize();
			Preferences.Instance.LayoutInfo.NotifyChangedRightPanelSize();
		}
	}
}
