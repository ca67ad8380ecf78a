/*
 * Fills the recent-files submenu on Start from preferences, walking the stored list from last to
 * first. Each item shows only the file name and keeps the full path as its value. When entries
 * exist, a divider and a Clear Recent List item follow; with none, only a Clear item built with an
 * extra true argument is added. Clicking an item either clears the stored list or opens the model
 * at its path.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OpenRecentMenuItem : MonoBehaviour
{
    void Start()
    {
        SBMenuItem_Style6 menu = GetComponent<SBMenuItem_Style6>();
        List<string> recentlyOpenedModelPathList = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList; 
        for (int i = recentlyOpenedModelPathList.Count - 1; i >= 0 ; --i)
        {
            string filePath = recentlyOpenedModelPathList[i];
            string fileName;
            // Only the platform separator is used, e.g. on Windows models\car.io shows car.io; a
            // path without that separator is shown whole.
            if( filePath.Contains(Path.DirectorySeparatorChar.ToString()) )
            {
                fileName = filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }
            else
            {
                fileName = filePath;
            }

            SBMenuItemInfo menuItemInfo = new SBMenuItemInfo(fileName, false, false);
            menuItemInfo.Value = filePath;
            menu.subItems.Add(menuItemInfo);
        }
        if(recentlyOpenedModelPathList.Count != 0)
        {
            SBMenuItemInfo menuItemInfoDivider = new SBMenuItemInfo("", true, false);
            menu.subItems.Add(menuItemInfoDivider);

            SBMenuItemInfo menuItemInfoClearList = new SBMenuItemInfo("Clear Recent List", false, false);
            menu.subItems.Add(menuItemInfoClearList);
        }
        else
        {
            SBMenuItemInfo menuItemInfoClearList = new SBMenuItemInfo("Clear Recent List", false, false, true);
            menu.subItems.Add(menuItemInfoClearList);
        }  
        menu.init();

        menu.onClickItem += OnClickSubItem;
    }

    void OnClickSubItem(SBMenuItem item)
    {
        // Items with children only open a submenu and trigger no action.
        if (item.HasChild)
        {
            return;
        }

        Preference.RecentlyOpenedModels recentlyOpenedModel = Preferences.Instance.RecentlyOpenedModels;
        // The clear entry is recognised by its text; any other leaf item passes its mValue as the
        // path to open.
        if (item.OriginalText == "Clear Recent List")
        {
            recentlyOpenedModel.Clear();
            return;
        }
        BelleMexWrapper.Instance.openModelByPath(item.mValue, false);
    }
}
