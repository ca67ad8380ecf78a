/*
 * Shows the favorite colors from Preferences as mini tiles in a grid, followed by one "add color"
 * tile. The Preferences list is the single source of truth. Adding or deleting edits that list and
 * calls Notify, and onMyFavoriteColorsChanged then rebuilds every tile. Grid columns follow the
 * right panel width. The CollapsableWidget height is recomputed and onHeightChanged is raised so
 * the parent can re-layout. Start must look up children before adding handlers and building tiles.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// My favorite colors layout
/// </summary>
public class ColorPalette_MyFavoriteColors : MonoBehaviour
{
    public delegate void VoidDelegate();

    public delegate void ColorTileDelegate(ColorTile colorTile);

    public static ColorPalette_MyFavoriteColors Current;
    public VoidDelegate onHeightChanged;
    public ColorTileDelegate onColorSelected;

    // widgets
    private UISprite uiSprite_Collapse;
    private UIGrid gridLayout;
    private CollapsableWidget collapsableWidget;

    private static GameObject ColorTileMiniPrefab;

    private void OnSelectMenuItem(SBMenuItem menuItem)
    {
    }

    /// <summary>
    /// Click color
    /// </summary>
    private void OnClickColor(GameObject obj)
    {
        // NGUI uses touch ID -1 for the left mouse button. Only left clicks select a color; right
        // clicks open the tile's popup menu, set to RightClick below.
        if (UICamera.currentTouchID == -1)
        {
            if (onColorSelected != null)
            {
                // The listener sits on the Tile child, so the ColorTile is on its parent.
                onColorSelected.Invoke(obj.transform.parent.GetComponent<ColorTile>());
            }
        }
    }

    /// <summary>
    /// Click "AddColor"
    /// </summary>
    private void OnClickAddColor(GameObject obj)
    {
        ColorPalettePref prefs = Preferences.Instance.ColorPalette;
        int colorCode = CP_ColorIndicator.Current.CurrentColorCode;
        // A code that is already a favorite is ignored, with no Notify and no rebuild.
        if (!prefs.MyFavoriteColors.Contains(colorCode))
        {
            prefs.MyFavoriteColors.Add(colorCode);
            prefs.Notify();
        }
    }

    /// <summary>
    /// Click color delete
    /// </summary>
    private void OnClickDelete(ColorTile colorTile)
    {
        ColorPalettePref prefs = Preferences.Instance.ColorPalette;
        prefs.MyFavoriteColors.Remove(colorTile.LDrawColorCode);
        prefs.Notify();
    }

    /// <summary>
    /// Click collapse button
    /// </summary>
    private void OnClickCollapseButton(GameObject obj)
    {
        collapsableWidget.OnClickCollapseButton(obj);
        if (collapsableWidget.isCollapsed)
        {
            uiSprite_Collapse.spriteName = "expand-collapsed";
        }
        else
        {
            uiSprite_Collapse.spriteName = "expand-down";
        }
        if (onHeightChanged != null)
        {
            onHeightChanged.Invoke();
        }
    }

    /// <summary>
    /// Generate color tiles
    /// </summary>
    private void generateColorTiles()
    {
        // remove children
        List<Transform> children = gridLayout.GetChildList();
        // DestroyImmediate removes the old tiles now, not at frame end. Otherwise they would still
        // be grid children when Reposition runs.
        for (int i = 0; i < children.Count; i++)
        {
            DestroyImmediate(children[i].gameObject);
        }

        ColorPalettePref prefs = Preferences.Instance.ColorPalette;

        if (ColorTileMiniPrefab == null)
        {
            // Cached in a static field, so the prefab is loaded once for all instances.
            ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;
        }

        foreach (int code in prefs.MyFavoriteColors)
        {
            GameObject go = GameObject.Instantiate(ColorTileMiniPrefab);
            go.transform.SetParent(gridLayout.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.name = code.ToString();

            UISprite uiSpriteTile = go.transform.Find("Tile").GetComponent<UISprite>();
            uiSpriteTile.depth = 6;

            // The setter runs updateTile at once, before the tile's own Start.
            go.GetComponent<ColorTile>().LDrawColorCode = code;
            go.GetComponent<ColorTile>().onClickDelete += OnClickDelete;

            uiSpriteTile.GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;
            uiSpriteTile.GetComponent<UIEventListener>().onClick = OnClickColor;
        }

        // add AddColor
        GameObject goAddColor = GameObject.Instantiate(Resources.Load("ColorTileAddColor")) as GameObject;
        goAddColor.transform.SetParent(gridLayout.transform);
        goAddColor.transform.localScale = Vector3.one;
        goAddColor.transform.localPosition = Vector3.zero;
        goAddColor.GetComponent<UIEventListener>().onClick = OnClickAddColor;

        updateGridLayout();
    }

    /// <summary>
    /// Update size of grid layout
    /// </summary>
    private void updateGridLayout()
    {
        // While the panel is minimized, the layout is left as is until the next size change.
        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized)
        {
            return;
        }
        // Each cell is 22 px after a 56 px margin, with integer division. A width of 276 gives
        // (276-56)/22 = 10 per line. Widths under 78 give 0.
        gridLayout.maxPerLine = (Preferences.Instance.LayoutInfo.RightWidth - 56) / 22;
        // Returning here also avoids dividing by zero in the height formula below.
        if (gridLayout.maxPerLine == 0) // prevent exception
        {
            return;
        }
        gridLayout.Reposition();
        // The rows are 1 + count/maxPerLine, which makes room for the add tile. With 10 per line,
        // 9 favorites give 1 row (46 px) and 10 favorites give 2 rows (68 px).
        GetComponent<CollapsableWidget>().ChangeOriginalHeight((1 + Preferences.Instance.ColorPalette.MyFavoriteColors.Count / gridLayout.maxPerLine) * 22 + 24); // title height + add color button height
        if (onHeightChanged != null)
        {
            onHeightChanged.Invoke();
        }
    }
    #region MonoBehaviour Methods
    /// <summary>
    /// Get child components
    /// </summary>
    private void getChildComponents()
    {
        collapsableWidget = GetComponent<CollapsableWidget>();
        uiSprite_Collapse = transform.Find("Title").Find("Icon_Collapse").GetComponent<UISprite>();
        gridLayout = transform.Find("Container").Find("Grid").GetComponent<UIGrid>();
    }

    /// <summary>
    /// Initialize event handler
    /// </summary>
    private void initEventHandler()
    {
        uiSprite_Collapse.GetComponent<UIEventListener>().onClick += OnClickCollapseButton;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateGridLayout;
        // Every Notify of the favorites list rebuilds the whole grid.
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += generateColorTiles;
    }

    private void Start()
    {
        // Children must be found before handlers attach and tiles are generated.
        getChildComponents();
        initEventHandler();
        generateColorTiles();

        Current = this;
    }

    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateGridLayout;
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= generateColorTiles;
    }

    #endregion
}
