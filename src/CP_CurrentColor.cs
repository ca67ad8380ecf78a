/*
 * Opens and closes the color finder panel from the color indicator. Zenject calls Init, which
 * stores the injected finder and subscribes to it. Clicking the indicator, picking a cheapest
 * color, or picking a color all flip the finder's IsHide. Picking a color first hands the tile to
 * onColorSelected. Each toggle also sets the indicator background to white when hidden or dark
 * gray when shown.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// Current color
/// </summary>
public class CP_CurrentColor : MonoBehaviour
{
    public delegate void ColorTileDelegate(ColorTile colorTile);

    public static CP_CurrentColor Current;
    public ColorTileDelegate onColorSelected;

    private IColorFinder _colorFinder;
    private CP_ColorIndicator colorIndicator;

    public void OnClickCurrentColor()
    {
        ToggleShowHide();
    }

    /// <summary>
    /// Toggle show/hide
    /// </summary>
    private void ToggleShowHide()
    {
        // This needs colorIndicator from Start, so toggles that fire before Start would fail.
        _colorFinder.IsHide = !_colorFinder.IsHide;
        if (_colorFinder.IsHide)
        {
            colorIndicator.BackGroundSpriteName = "background_white";
        }
        else
        {
            colorIndicator.BackGroundSpriteName = "background_darkGray";
        }
    }

    private void OnFinishTween(bool isCollapsed)
    {
        // Calls UpdateAnchors on this object and its children, and does not fail if none handle
        // it.
        this.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Color is selected in color finder
    /// </summary>
    private void OnColorSelected(ColorTile colorTile)
    {
        if (onColorSelected != null)
        {
            onColorSelected.Invoke(colorTile);
        }

        // Toggles the finder after forwarding, so a pick from an open finder closes it.
        OnClickCurrentColor();
    }

    #region MonoBehaviour Methods

    private void initEventHandler()
    {
        // Uses +=, so other onClicked handlers on the indicator are kept.
        transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>().onClicked += OnClickCurrentColor;
    }

    /// <summary>
    /// Get components
    /// </summary>
    private void Start()
    {
        colorIndicator = transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>();

        initEventHandler();

        Current = this;
    }
    #endregion

    [Inject]
    public void Init(IColorFinder colorFinder)
    {
        _colorFinder = colorFinder;
        _colorFinder.onColorSelected += OnColorSelected;
        _colorFinder.onCheapestColorSelected += ToggleShowHide;
    }
}
