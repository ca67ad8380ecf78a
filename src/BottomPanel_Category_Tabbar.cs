/*
 * Keeps the palette tabs and the stored building palette mode in step. Picking a tab writes the
 * matching mode into preferences, and mode or insert-palette change events select the tab again.
 * The third tab is hidden when the current brick palette has no colored bricks. The popups on the
 * first two tabs restore that mode's default custom order on a reset choice. Start subscribes
 * before the first sync, and OnDestroy drops the preference subscriptions.
 */
using System;
using System.Collections.Generic;
using Script.Services.Palette;
using UnityEngine;

public class BottomPanel_Category_Tabbar : MonoBehaviour
{
	public MonoBehaviour BuildingPalettePanel;

	public SBTabControl tabControl;

	/// <summary>
	/// Resolved through the interface on every access, so it follows whichever palette the panel
	/// holds at that moment.
	/// </summary>
	BrickPalette BrickPaletteInstance => BuildingPalettePanel.GetComponent<IBuildingPalettePanel>().BrickPaletteInstance;

	void UpdateTabbar()
	{
		if (!BrickPaletteInstance.IsHavingColoredBricks)
		{
			tabControl.m_tabButtonList[2].gameObject.SetActive(false);
		}
		else
		{
			tabControl.m_tabButtonList[2].gameObject.SetActive(true);
		}

		// Tab indices 0, 1 and 2 stand for the Shape, BL and Color modes; any other mode leaves
		// the active tab as it is.
		switch (Preferences.Instance.BelleMexConfig.BuildingPaletteMode)
		{
			case Studio.DataModel.Preferences.BuildingPaletteMode.Shape:
				tabControl.SetActiveTab(0, false);
				break;
			case Studio.DataModel.Preferences.BuildingPaletteMode.BL:
				tabControl.SetActiveTab(1, false);
				break;
			case Studio.DataModel.Preferences.BuildingPaletteMode.Color:
				tabControl.SetActiveTab(2, false);
				break;
		}
	}

	void initEventHandler()
	{
		this.tabControl.onActived += delegate(int index)
		{
			switch (index)
			{
				case 0:
					// The mode is written only when it actually differs, so re-activating the
					// current tab assigns nothing.
					if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode != Studio.DataModel.Preferences.BuildingPaletteMode.Shape)
						Preferences.Instance.BelleMexConfig.BuildingPaletteMode = Studio.DataModel.Preferences.BuildingPaletteMode.Shape;
					break;
				case 1:
					if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode != Studio.DataModel.Preferences.BuildingPaletteMode.BL)
						Preferences.Instance.BelleMexConfig.BuildingPaletteMode = Studio.DataModel.Preferences.BuildingPaletteMode.BL;
					break;
				case 2:
					if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode != Studio.DataModel.Preferences.BuildingPaletteMode.Color)
						Preferences.Instance.BelleMexConfig.BuildingPaletteMode = Studio.DataModel.Preferences.BuildingPaletteMode.Color;
					break;
			}
		};
		
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode += UpdateTabbar;
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += UpdateTabbar;

		// Reloads the bricks palette when resetting the list to default, just the current palette is necessary, needed
		// for bricks with the same ID but different colors.
		tabControl.m_tabButtonList[0].GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory +=
			delegate(List<SBMenuItem> itemHistory)
			{
				// An empty history has no chosen item, and reading its last entry would throw.
				if (itemHistory.Count == 0)
				{
					return;
				}

				// Only the last entry, the item just picked, is compared with the reset label, by
				// exact text.
				if (itemHistory[itemHistory.Count - 1].OriginalText.Equals("Reset to default"))
				{
					Preferences.Instance.BucketLibrary_CustomOrderConfig.ResetToDefaultCustomOrder(
						Studio.DataModel.Preferences.BuildingPaletteMode.Shape);
					BrickPaletteInstance.ReloadCategoryForDefaultSortingIndex();
				}
			};
		
		tabControl.m_tabButtonList[1].GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory +=
			delegate(List<SBMenuItem> itemHistory)
			{
				if (itemHistory.Count == 0)
				{
					return;
				}

				if (itemHistory[itemHistory.Count - 1].OriginalText.Equals("Reset to default"))
				{
					Preferences.Instance.BucketLibrary_CustomOrderConfig.ResetToDefaultCustomOrder(
						Studio.DataModel.Preferences.BuildingPaletteMode.BL);
					BrickPaletteInstance.ReloadCategoryForDefaultSortingIndex();
				}
			};
	}

	private void OnDestroy()
	{
		// The preference events hold references to UpdateTabbar, so they are removed here; the tab
		// control delegates are left attached.
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= UpdateTabbar;
		Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= UpdateTabbar;
	}

	void Start()
	{
		initEventHandler();
		UpdateTabbar();
	}
}
