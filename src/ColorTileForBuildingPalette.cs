/*
 * Shows a colour tile for the building palette and lets the user pick the palette's brick colour.
 * Start reads the panel interface from the assigned behaviour, shows the stored colour, hides the
 * tile when the current palette already has coloured bricks, and registers itself as Current. A
 * picked colour is written to the tile, then converted to a StudioColor and stored on BelleMex.
 */
using UnityEngine;

public class ColorTileForBuildingPalette : MonoBehaviour {

    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it refers to the last started instance or is null.
    /// </summary>
    public static ColorTileForBuildingPalette Current;

    public MonoBehaviour BuildingPalettePanel_Mono;
    public ColorTile m_ColorTile;

    private IBuildingPalettePanel _buildingPalettePanel;

    void Start()
    {
        _buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();

        m_ColorTile.LDrawColorCode = BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode;

        _buildingPalettePanel.onCurrentBrickPaletteChanged += HandleCurrentPaletteChanged;
        HandleCurrentPaletteChanged();

        Current = this;
    }
    void OnDestroy()
    {
        if (_buildingPalettePanel != null)
        {
            _buildingPalettePanel.onCurrentBrickPaletteChanged -= HandleCurrentPaletteChanged;
        }

        Current = null;
    }

    void HandleCurrentPaletteChanged()
    {
        if (_buildingPalettePanel == null)
        {
            return;
        }
        m_ColorTile.gameObject.SetActive(!_buildingPalettePanel.BrickPaletteInstance.IsHavingColoredBricks);
    }

    public void OnClick()
    {
        // Clicks are ignored while the component is disabled or its object is inactive.
        if (!isActiveAndEnabled)
        {
            return;
        }
        // The finder is opened against this widget, and each click subscribes to the newly created
        // finder.
        ColorFinderForBuildingPalette.Instantitate(GetComponent<UIWidget>()).ColorSelected += HandleColorSelected;
    }
    public void HandleColorSelected(int colorCode)
    {
        m_ColorTile.LDrawColorCode = colorCode;
        Studio.DataModel.Info.StudioColor color = Studio.Application.Services.IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        BelleMex.Instance.BuildingPaletteColor.Value = color;
    }
}
