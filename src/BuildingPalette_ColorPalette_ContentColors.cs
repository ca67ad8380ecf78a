/*
 * Shows the colors used by the loaded model as a grid of clickable mini tiles. Start waits until
 * the game world finishes opening or loading a model, then takes the service's current colors,
 * builds one tile per code, resizes the widget and raises HeightChanged. Clicking a tile raises
 * ColorSelected with the tile's code, and OnDestroy cancels a wait that is still pending.
 */
using Cysharp.Threading.Tasks;
using Studio.Application;
using Studio.Application.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Zenject;

public class BuildingPalette_ColorPalette_ContentColors : MonoBehaviour
{
	[SerializeField]
	private ColorTile ColorTileMiniPrefab;
	private UIWidget _uiWidget;
	public UIGrid gridLayout;
	private ILoadedModelColorService _loadedModelColorService;
	private GameWorld _gameWorld;
	private CancellationTokenSource _cts;

	List<int> _contentColors = new List<int>();

	public event Action HeightChanged;
	public event Action<int> ColorSelected;

	/// <summary>
	/// Height is one 32-unit row plus 22 for each extra row of maxPerLine colors. With 6 per line,
	/// 6 colors give 5/6=0 → 32 and 7 colors give 6/6=1 → 54. Integer division also maps an empty
	/// list to 32.
	/// </summary>
	public int Height => 32 + 22 * ((this._loadedModelColorService.CurrentColors.Count - 1) / this.gridLayout.maxPerLine);

	[Inject]
	public void Init(ILoadedModelColorService loadedModelColorService, GameWorld gameWorld)
	{
		_loadedModelColorService = loadedModelColorService;
		_gameWorld = gameWorld;
	}
	
	void Awake() {
		this._uiWidget = this.GetComponent<UIWidget>();
		this.ClearGrid();
	}

	void Start() {
		this._cts = new CancellationTokenSource();
		this.UpdateColorsAsync(this._cts.Token).Forget();
	}

	void OnClickColor (GameObject obj)
	{
		// Only NGUI's left mouse button id triggers selection. The listener sits on the Tile
		// child, so the code is read from its parent.
		if (UICamera.currentTouchID == -1) {
			int ldrawColor = obj.transform.parent.GetComponent<ColorTile>().LDrawColorCode;
			this.ColorSelected?.Invoke(ldrawColor);
		}
	}
	
	void GenerateColorTiles() {
		foreach (var colorCode in this._contentColors)
		{
			var newTileColor =  Instantiate(this.ColorTileMiniPrefab, this.gridLayout.transform, true);
			newTileColor.transform.localScale = Vector3.one;
			newTileColor.transform.localPosition = Vector3.zero;
			newTileColor.name = colorCode + "";
			
			newTileColor.GetComponent<ColorTile>().LDrawColorCode = colorCode;

			var sprite = newTileColor.transform.Find("Tile").GetComponent<UISprite> ();
			sprite.tag = "PopUpDialog";
			sprite.depth = 6;
			sprite.GetComponent<UIEventListener>().onClick = OnClickColor;
		}
		this.UpdateGridLayout();
	}
	
	void ClearGrid() {
		foreach (Transform child in this.gridLayout.GetChildList())
		{
			// Immediate destruction removes the children before any later Reposition would count
			// them.
			DestroyImmediate(child.gameObject);
		}
	}
	
	void UpdateGridLayout() {
		// maxPerLine is set before Height is read, since Height divides by it.
		this.gridLayout.maxPerLine = 6;
		this.gridLayout.Reposition();
		this._uiWidget.height = this.Height;
		this.HeightChanged?.Invoke();
	}
	
	private async UniTask UpdateColorsAsync(CancellationToken cancellationToken)
	{
		await UniTask.WaitWhile(() => this._gameWorld.IsOnOpenOrLoadingModel, PlayerLoopTiming.Update, cancellationToken);

		this._contentColors = this._loadedModelColorService.CurrentColors;

		this.GenerateColorTiles();
	}
	
	void OnDestroy()
	{
		this._cts.Cancel();
	}
}
