/*
 * Shows a strip under the building palette when the active palette is the My Collection palette,
 * displaying the last sync time and letting the user start a resync. Zenject supplies the
 * dependencies through Init. Start then subscribes to the active-palette change, the label and
 * icon clicks and the service's synced event, and applies the current palette once. The insert and
 * replace containers' bottom anchors are shifted to make room for the strip, and the panel size
 * change is announced so the layout follows.
 */
using IMyCollectionPartsPaletteService = Script.Services.IMyCollectionPartsPaletteService;
using System;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using UnityEngine;
using Zenject;

public class BuildingPalette_MyCollectionSyncLabel : MonoBehaviour
{
    /// <summary>
    /// Minimum number of seconds between manual syncs.
    /// </summary>
    private const int k_SyncDelayInSeconds = 3;
    /// <summary>
    /// Bottom anchor offset given to the palette containers so they end above the strip.
    /// </summary>
    private const int k_Height = 32;

    [SerializeField] private UIEventListener _eventListener_Label;
    [SerializeField] private UIEventListener _eventListener_RefreshIcon;
    [SerializeField] private UILabel _label;
    [SerializeField] private UIWidget _container_Insert;
    [SerializeField] private UIWidget _container_Replace;
    [SerializeField] private GameObject _container;

    private PaletteDataBase _paletteDataBase;
    private IMyCollectionPartsPaletteService _myCollectionPartsPaletteService;
    private Preferences _preferences;
    
    [Inject]
    public void Init(PaletteDataBase paletteDataBase, IMyCollectionPartsPaletteService myCollectionPartsPaletteService, Preferences preferences)
    {
        _paletteDataBase = paletteDataBase;
        _myCollectionPartsPaletteService = myCollectionPartsPaletteService;
        _preferences = preferences;
    }

    /// <summary>
    /// Starts at construction time, so clicks in the first 3 seconds are ignored as well; each
    /// synced event updates it.
    /// </summary>
    private DateTime _lastSyncedDateTime = DateTime.Now;

    private void HandleActiveBuildingPaletteChanged()
    {
        // Either container may be unassigned and is then skipped; the strip's visibility and the
        // panel-size notification are applied in both cases.
        if (_paletteDataBase.ActiveBuildingPalette.IsMyCollectionPalette)
        {
            if (_container_Insert != null)
            {
                _container_Insert.bottomAnchor.absolute = k_Height;
            }
            if (_container_Replace != null)
            {
                _container_Replace.bottomAnchor.absolute = k_Height;
            }
            _container.SetActive(true);
        }
        else
        {
            if (_container_Insert != null)
            {
                _container_Insert.bottomAnchor.absolute = 0;
            }
            if (_container_Replace != null)
            {
                _container_Replace.bottomAnchor.absolute = 0;
            }
            _container.SetActive(false);
        }

        _preferences.LayoutInfo.NotifyChangedBuildingPalettePanelSize();
    }
    
    private void HandleRefreshMyCollectionPalette(GameObject obj)
    {
        // A click 2 seconds after the last sync does nothing, while a click at 4 seconds starts an
        // update that is not awaited. The timer resets only when the synced event arrives, not
        // when the click happens.
        if ((DateTime.Now - _lastSyncedDateTime).TotalSeconds > k_SyncDelayInSeconds)
        {
            _myCollectionPartsPaletteService.UpdatePaletteAsync().Forget();
        }
    }
    
    private void HandleMyCollectionPartsPaletteSynced()
    {
        _lastSyncedDateTime = DateTime.Now;
        // Shows the abbreviated month, the day and a 12-hour time with seconds and an AM/PM
        // marker, formatted under the current culture.
        _label.text = "Last synced: " + _lastSyncedDateTime.ToString("MMM dd, hh:mm:ss tt");
    }

    void Start()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleActiveBuildingPaletteChanged;
        _eventListener_Label.onClick += HandleRefreshMyCollectionPalette;
        _eventListener_RefreshIcon.onClick += HandleRefreshMyCollectionPalette;
        _myCollectionPartsPaletteService.MyCollectionPartsPaletteSynced += HandleMyCollectionPartsPaletteSynced;
        
        HandleActiveBuildingPaletteChanged();
    }

    void OnDestroy()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleActiveBuildingPaletteChanged;
        _myCollectionPartsPaletteService.MyCollectionPartsPaletteSynced -= HandleMyCollectionPartsPaletteSynced;
    }
}
