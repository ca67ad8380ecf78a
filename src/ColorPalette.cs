/*
 * Color palette panel that forwards tile picks from the current-color, favorites and content
 * sections to ISelectedColorService. When a section's height changes, it repositions the flow
 * layout, updates the collapsable widget's stored height and raises HeightChanged. Start caches
 * the collapsable widget, wires the handlers and sets current.
 */
using System;

using UnityEngine;
using Zenject;

using Script.Services;
using Studio.Application.Services;
using Studio.Application.Services.Backend;

using Studio.DataModel.Preferences;
using Studio.DataModel.Preferences.DataTypes;

public class ColorPalette : MonoBehaviour
{
    public static ColorPalette current;
    
    [SerializeField]
    private CP_ColorIndicator colorIndicator;

    [SerializeField]
    private UIFlow flowLayout;

    [SerializeField]
    private ColorPalette_MyFavoriteColors myFavoriteColors;
    
    [SerializeField] 
    private ColorPalette_ContentColors contentColors;

    [SerializeField]
    private CP_CurrentColor currentColor;

    private CollapsableWidget _collapsableWidget;

    public event Action HeightChanged;

    private ISelectedColorService _selectedColorService;

    #region DI

    [Inject]
    public void Init(ISelectedColorService selectedColorService)
    {
        _selectedColorService = selectedColorService;
    }
    #endregion

    void OnHeightChanged()
    {
        flowLayout.Reposition();
        _collapsableWidget.updateOriginalHeight();
        HeightChanged?.Invoke();
    }

    #region Initialize

    void InitEventHandler()
    {
        currentColor.onColorSelected += OnColorSelected;
        myFavoriteColors.onColorSelected += OnColorSelected;
        myFavoriteColors.onHeightChanged += OnHeightChanged;
        contentColors.OnColorSelected += OnColorSelected;
        contentColors.OnHeightChanged += OnHeightChanged;
    }

    #endregion /Initialize

    private void OnColorSelected(ColorTile colorTile)
    {
        // Picks only go to the service; the indicator is updated separately through
        // setIndicatorColor.
        _selectedColorService.SelectColor(colorTile.LDrawColorCode);
    }

    public void setIndicatorColor(int colorCode)
    {
        colorIndicator.setColor(colorCode);
    }

    #region unity messages
    void Start()
    {
        // Cached before the handlers are wired, because OnHeightChanged uses it.
        _collapsableWidget = GetComponent<CollapsableWidget>();
        InitEventHandler();
        current = this;
    }
    #endregion
}
