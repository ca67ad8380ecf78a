/*
 * Shows a collapsible grid with one tile per color of the loaded model.
 * LoadedModelColorsChangedSignal supplies the color codes and marks the section dirty; Update then
 * rebuilds the tiles once no model is opening or loading, and recomputes columns and height from
 * the right panel width. Start needs the injected Init to have run, since it subscribes through
 * the preferences and signal bus; OnDestroy removes those subscriptions.
 */
using System;
using System.Collections.Generic;

using Script.Services;
using Script.StudioZenject;
using Script.StudioZenject.Signals;
using Script.StudioZenject.Signals.Model;

using UnityEngine;

using Zenject;

[RequireComponent(typeof(UIWidget))]
[RequireComponent(typeof(CollapsableWidget))]
public class ColorPalette_ContentColors : MonoBehaviour
{
    /// <summary>
    /// Tile pitch in pixels and the part of the right panel width not available to tiles.
    /// </summary>
    private const int ColorTileSize = 22;
    private const int MarginForRightPanel = 56;

    private SignalBus _signalBus;

    [SerializeField]
    private ColorTile colorTilePrefab;
    [SerializeField]
    private UIGrid gridLayout;
    [SerializeField]
    private UISprite uiSprite_Collapse;

    private UIWidget _uiWidget;
    private CollapsableWidget _collapsableWidget;

    public Action<ColorTile> OnColorSelected;
    public Action OnHeightChanged;

    private List<int> _contentColors = new List<int>();
    private Preferences _preferences;
    private GameWorld _gameWorld;

    /// <summary>
    /// Starts true so the first Update builds the tiles even before any signal.
    /// </summary>
    private bool _isDirty = true;

    /// <summary>
    /// Listeners sit on each tile's "Tile" sprite, so the tile is its parent; only NGUI touch ID
    /// -1, the left mouse button, selects.
    /// </summary>
    private void OnClickColor(GameObject obj)
    {
        if (UICamera.currentTouchID == -1)
        {
            OnColorSelected?.Invoke(obj.transform.parent.GetComponent<ColorTile>());
        }
    }

    private void OnClickCollapseButton(GameObject obj)
    {
        _collapsableWidget.OnClickCollapseButton(obj);
        uiSprite_Collapse.spriteName = _collapsableWidget.isCollapsed ? "expand-collapsed" : "expand-down";
        OnHeightChanged?.Invoke();
    }

    private void GenerateColorTiles(List<int> colorCodes)
    {
        // Destroy existing ColorTiles
        foreach (Transform tr in gridLayout.GetChildList())
        {
            // Destroyed at once rather than at frame end so old tiles are no longer children when
            // the grid repositions in the same frame.
            DestroyImmediate(tr.gameObject);
        }

        // Generate ColorTiles
        foreach (int colorCode in colorCodes)
        {
            var newColorTile = Instantiate(colorTilePrefab, gridLayout.transform, true);
            newColorTile.transform.localScale = Vector3.one;
            newColorTile.transform.localPosition = Vector3.zero;
            newColorTile.name = colorCode.ToString();
            newColorTile.LDrawColorCode = colorCode;

            var sprite = newColorTile.transform.Find("Tile").GetComponent<UISprite>();
            sprite.depth = 6;
            sprite.GetComponent<UIEventListener>().onClick = OnClickColor;
        }
    }

    private void InitEventHandler()
    {
        uiSprite_Collapse.GetComponent<UIEventListener>().onClick += OnClickCollapseButton;
        _preferences.LayoutInfo.onChangedRightPanelSize += UpdateUILayout;

        _signalBus.Subscribe<LoadedModelColorsChangedSignal>(HandleNeedRegenerateColorTiles);
    }

    private void OnDestroy()
    {
        uiSprite_Collapse.GetComponent<UIEventListener>().onClick -= OnClickCollapseButton;
        _preferences.LayoutInfo.onChangedRightPanelSize -= UpdateUILayout;
        _signalBus.TryUnsubscribe<LoadedModelColorsChangedSignal>(HandleNeedRegenerateColorTiles);
    }

    private void HandleNeedRegenerateColorTiles(LoadedModelColorsChangedSignal signal)
    {
        // Keeps the signal's list itself and leaves the rebuild to Update.
        _contentColors = signal.Colors;
        _isDirty = true;
    }

    private void UpdateGridLayout()
    {
        if (_preferences.LayoutInfo.IsRightPanelMinimized) return;

        // Example: width 320 gives (320 - 56) / 22 = 12 columns; 30 colors give 1 + 29 / 12 = 3
        // rows and height 3 * 22 + 24 = 90, and no colors still give one row, 46. Widths under 78
        // give 0 columns, which returns before the division.
        gridLayout.maxPerLine = (_preferences.LayoutInfo.RightWidth - MarginForRightPanel) / ColorTileSize;
        if (gridLayout.maxPerLine == 0)
        {
            return;
        }

        gridLayout.Reposition();
        _collapsableWidget.ChangeOriginalHeight((1 + (_contentColors.Count - 1) / gridLayout.maxPerLine) * 22 + 24);
    }

    private void Start()
    {
        _uiWidget = GetComponent<UIWidget>();
        _collapsableWidget = GetComponent<CollapsableWidget>();

        InitEventHandler();

        GenerateColorTiles(_contentColors);
    }

    private void Update()
    {
        // Rebuilds wait while a model is opening or loading.
        if (_isDirty && !_gameWorld.IsOnOpenOrLoadingModel)
        {
            GenerateColorTiles(_contentColors);
            UpdateUILayout();
            _isDirty = false;
        }
    }

    private void UpdateUILayout()
    {
        UpdateGridLayout();
        // While collapsed the widget height is left unchanged; UpdateGridLayout has only recorded
        // the new original height.
        if (_collapsableWidget.isCollapsed)
        {
            return;
        }

        _uiWidget.height = _collapsableWidget.originalHeight;
        OnHeightChanged?.Invoke();
    }

    [Inject]
    public void Init(SignalBus signalBus, ILoadedFileService loadedFileService, Preferences preferences, GameWorld gameWorld)
    {
        _preferences = preferences;
        _signalBus = signalBus;
        _gameWorld = gameWorld;
    }
}
