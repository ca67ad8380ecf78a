/*
 * Refreshes the View menu every frame. Labels switch between Show/Hide, Expand/Collapse and
 * Enter/Exit to match ground visibility, the recent widget, the building palette, the panel layout
 * preferences and the screen mode. The zoom items are enabled only while a viewport is current.
 * Zenject supplies the base plate preferences and the viewport manager through Init. getComponents
 * finds most items by name, while the full-screen item comes from a serialized field.
 */
using Studio.Application.Preferences;
using Script.UI_Script.RecentWidget;
using UnityEngine;
using Zenject;

public class MenuBar_View : MonoBehaviour 
{
    IBasePlatePreferences _basePlatePreferences;

    ViewportsManager _viewportsManager;

    /// <summary>
    /// Assigned in the Inspector rather than looked up by name in getComponents.
    /// </summary>
    [SerializeField] SBMenuItem_Style6 _fullscreenMenuItem;

    SBMenuItem_Style6 expandBuildingPaletteMenu;
    SBMenuItem_Style6 hideGroundMenu;
    SBMenuItem_Style6 hideOrShowAllPanelsMenu;
    SBMenuItem_Style6 hideOrShowSidePanelMenu;
    SBMenuItem_Style6 showRecentWidgetMenu;
    SBMenuItem_Style6 zoomInMenu;
    SBMenuItem_Style6 zoomOutMenu;
    SBMenuItem_Style6 zoomToFitMenu;

    void getComponents()
    {
        Transform flowItems = this.transform.Find("FlowLayout");
        zoomInMenu = flowItems.Find("Zoom In").GetComponent<SBMenuItem_Style6>();
        zoomOutMenu = flowItems.Find("Zoom Out").GetComponent<SBMenuItem_Style6>();
        zoomToFitMenu = flowItems.Find("Zoom to Fit").GetComponent<SBMenuItem_Style6>();
        showRecentWidgetMenu = flowItems.Find("Recent Widget").GetComponent<SBMenuItem_Style6>();
        expandBuildingPaletteMenu = flowItems.Find("Expand Building Palette").GetComponent<SBMenuItem_Style6>();
        // These two are found by GameObject names that carry their Hide labels, while Update
        // switches only their OriginalText between Hide and Show.
        hideOrShowAllPanelsMenu = flowItems.Find("Hide All Panels").GetComponent<SBMenuItem_Style6>();
        hideOrShowSidePanelMenu = flowItems.Find("Hide Side Panel").GetComponent<SBMenuItem_Style6>();
        hideGroundMenu = flowItems.Find("Hide Ground").GetComponent<SBMenuItem_Style6>();
    }

    void Start()
    {
        getComponents();
        // Calls Update once so labels and zoom states are set before the first frame. This needs
        // Init to have run, since Update reads both injected services.
        Update();
    }

    void Update()
    {
        if (_basePlatePreferences.IsHidden.Value)
        {
            hideGroundMenu.OriginalText = "Show Ground";
        }
        else
        {
            hideGroundMenu.OriginalText = "Hide Ground";
        }

        if (RecentWidget.Current == null)
        {
            showRecentWidgetMenu.OriginalText = "Show Recently Used Parts";
        }
        else
        {
            showRecentWidgetMenu.OriginalText = "Hide Recently Used Parts";
        }

        // Without a building palette the expand label keeps its previous text.
        if (BuildingPalettePanel.Current != null)
        {
            if (BuildingPalettePanel.Current.IsExpanding)
            {
                expandBuildingPaletteMenu.OriginalText = "Collapse Building Palette";
            }
            else
            {
                expandBuildingPaletteMenu.OriginalText = "Expand Building Palette";
            }
        }

        // Show All Panels appears only when both panels are minimized; with just one minimized,
        // the label stays Hide All Panels.
        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized &&
            Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            hideOrShowAllPanelsMenu.OriginalText = "Show All Panels";
        }
        else
        {
            hideOrShowAllPanelsMenu.OriginalText = "Hide All Panels";
        }

        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized)
        {
            hideOrShowSidePanelMenu.OriginalText = "Show Side Panel";
        }
        else
        {
            hideOrShowSidePanelMenu.OriginalText = "Hide Side Panel";
        }

        // Any mode other than Windowed, such as FullScreenWindow or ExclusiveFullScreen, gives the
        // Exit label.
        if (Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            _fullscreenMenuItem.OriginalText = "Enter Full Screen";
        }
        else
        {
            _fullscreenMenuItem.OriginalText = "Exit Full Screen";
        }

        // Unlike the Edit menus, these enable and disable calls are made every frame without
        // checking IsDisable first.
        if (_viewportsManager.CurrentViewport == null)
        {
            zoomInMenu.disable();
            zoomOutMenu.disable();
            zoomToFitMenu.disable();
        }
        else
        {
            zoomInMenu.enable();
            zoomOutMenu.enable();
            zoomToFitMenu.enable();
        }
    }

    [Inject]
    public void Init(
        IBasePlatePreferences basePlatePreferences,
        ViewportsManager viewportsManager)
    {
        _basePlatePreferences = basePlatePreferences;
        _viewportsManager = viewportsManager;
    }
}
