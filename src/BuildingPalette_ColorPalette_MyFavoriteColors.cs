/*
 * Shows the user's favorite colors as mini tiles followed by an add tile. The whole grid is
 * rebuilt once at Start and again whenever the favorites-changed event from preferences fires.
 * Clicking a tile raises ColorSelected, the add tile stores the building palette's current color,
 * and a tile's delete action removes its code; both edits then call Notify on the preference.
 * OnDestroy drops the subscription made in initEventHandler.
 */
using UnityEngine;

public class BuildingPalette_ColorPalette_MyFavoriteColors : MonoBehaviour {
	UISprite uiSprite_Collapse;
	public UIGrid gridLayout;

	public int Height {
		get {
			// The add tile shares the grid, so count/6 gives the rows beyond the first. 5
			// favorites plus the add tile fit one row (5/6=0 → 32), while 6 favorites push the add
			// tile onto a second row (6/6=1 → 54).
			return 32 + 22 * (Preferences.Instance.ColorPalette.MyFavoriteColors.Count / gridLayout.maxPerLine);
		}
	}

	public event System.Action HeightChanged;
	public event System.Action<int> ColorSelected;


	static GameObject ColorTileMiniPrefab;
	void OnClickColor (GameObject obj)
	{
		if (UICamera.currentTouchID == -1) {
			if(ColorSelected!= null) {
				int ldrawColor = obj.transform.parent.GetComponent<ColorTile>().LDrawColorCode;
				ColorSelected(ldrawColor);
			}
		}
	}

	void OnClickAddColor (GameObject obj)
	{
        var colorPalettePref = Preferences.Instance.ColorPalette;
        var newColorCode = BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode;
        // Duplicates are skipped, so each code appears once and Notify only runs on a real change.
        if ( !colorPalettePref.MyFavoriteColors.Contains( newColorCode ) ) {
            colorPalettePref.MyFavoriteColors.Add( newColorCode );
            colorPalettePref.Notify();
        }
	}

	void OnClickDelete (ColorTile colorTile)
	{
        var colorPalettePref = Preferences.Instance.ColorPalette;

        colorPalettePref.MyFavoriteColors.Remove( colorTile.LDrawColorCode );
        colorPalettePref.Notify();
    }

	void generateColorTiles() {
		System.Collections.Generic.List<Transform> children = gridLayout.GetChildList ();
		for (int i = 0; i < children.Count; i++) {
			// Old tiles are destroyed immediately so they are gone before Reposition lays out the
			// new set.
			DestroyImmediate (children[i].gameObject);
		}
        ColorPalettePref colorPalette = Preferences.Instance.ColorPalette;

        // The prefab is loaded once and kept in a static field shared by all instances.
        if (ColorTileMiniPrefab == null)
            ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;

		foreach (int currentColorCode in colorPalette.MyFavoriteColors) {
			var newTileColor = GameObject.Instantiate(ColorTileMiniPrefab);			
			newTileColor.transform.SetParent(gridLayout.transform);
			newTileColor.transform.localScale = Vector3.one;
			newTileColor.transform.localPosition = Vector3.zero;
            newTileColor.name = currentColorCode + "";

			var sprite = newTileColor.transform.Find("Tile").GetComponent<UISprite> ();
			sprite.tag = "PopUpDialog";
			sprite.depth = 6;

            newTileColor.GetComponent<ColorTile>().LDrawColorCode = currentColorCode;
            newTileColor.GetComponent<ColorTile>().onClickDelete += OnClickDelete;


            // Right-click opens the tile's popup list, while a left click, filtered in
            // OnClickColor, selects the color.
            sprite.GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;
			sprite.GetComponent<UIEventListener>().onClick = OnClickColor;
		}

		GameObject newColor = GameObject.Instantiate(Resources.Load ("ColorTileAddColor")) as GameObject;
		newColor.transform.SetParent (gridLayout.transform);
		newColor.transform.localScale = Vector3.one;
		newColor.transform.localPosition = Vector3.zero;

		newColor.tag = "PopUpDialog";
		newColor.GetComponent<UIEventListener>().onClick = OnClickAddColor;
		updateGridLayout ();
	}

	void updateGridLayout()
	{
		gridLayout.maxPerLine = 6;
		gridLayout.Reposition ();

		UIWidget uiWidget = GetComponent<UIWidget> ();
		uiWidget.height = Height;

		if (HeightChanged != null)
			HeightChanged ();
	}

	void getChildComponents ()
	{}

	void initEventHandler ()
	{
		Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += generateColorTiles;
	}

	void Start ()
	{
		getChildComponents ();
		initEventHandler ();
		generateColorTiles ();
	}

	void OnDestroy()
	{
		Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= generateColorTiles;
	}
}
