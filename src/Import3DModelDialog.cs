/*
 * Turns an OBJ or STL model into a brick sculpture. A picked file is voxelized by
 * Import3DModel.Voxelize into a WorldInfo grid indexed [x, y, z], and its surface cells are
 * previewed as 1x1 bricks that an orbit camera renders into a texture. On import, a coroutine
 * walks the grid one layer at a time. It either gives every surface cell a 1x1 brick, or it
 * searches for a layout using the enabled brick sizes and merges neighbouring bricks, adding each
 * brick to the loaded model through the BelleMex wrapper. Settings come from the sculpture
 * preferences when the dialog starts and are written back when it is destroyed; onSubmit fires on
 * cancel or at the end of a finished import.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Script;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.UI_Script.Viewport;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Presentation.World;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Zenject;

public class Import3DModelDialog : MonoBehaviour
{
	/// <summary>
	/// Receives true with the generated parts when an import finishes, or false with a null list
	/// when the dialog is cancelled.
	/// </summary>
	public delegate void ReturnDelegate(bool value, List<LDrawPart> partList);

	public SBButton m_Button_1x2;
	public SBButton m_Button_1x3;
	public SBButton m_Button_1x4;
	public SBButton m_Button_1x6;
	public SBButton m_Button_1x8;
	public SBButton m_Button_2x2;
	public SBButton m_Button_2x3;
	public SBButton m_Button_2x4;
	public SBButton m_Button_2x6;
	public SBButton m_Button_2x8;
	public SBButton m_Button_Cancel;
	public SBButton m_Button_Import;
	public SBButton m_Button_Close;
	public SBButton m_Button_Open;
	public SBButton m_Button_GenerateStep;
	public SBButton m_Button_GenerateSubModel;
	public UnityEngine.Camera m_Camera;
	/// <summary>
	/// Flipped by the step toggle button. When set, the importer starts a new model step before the
	/// first brick of each layer that follows a layer which produced parts.
	/// </summary>
	private bool m_GenerateSteps;

	private bool m_GenerateSubModel;

	public UIInput m_Input_BaseThickness;
	public UIInput m_Input_ResultSize;
	public UIInput m_Input_SkinThickness;
	public UILabel m_Label_Info;
	public UILabel m_Label_Dimension;
	public SBTabControl m_Table_Coloring;
	public SBTabControl m_Table_MergeBricks;
	public SBTabControl m_Table_UpDirection;
	/// <summary>
	/// CPU-side copy of renderTexture. Update fills it with ReadPixels, and m_UITexture displays
	/// it.
	/// </summary>
	private Texture2D m_texture2D;
	public UITexture m_UITexture;
	/// <summary>
	/// Invoked at most once before the dialog destroys itself: from OnClickCancel, or at the end of
	/// a completed import coroutine. An aborted import does not invoke it.
	/// </summary>
	public ReturnDelegate onSubmit;

	/// <summary>
	/// Preview brick instances, parented under this dialog. UpdatePreview rebuilds the list,
	/// UpdatePreviewColor recolours it from the instances' local positions, and the import
	/// coroutine destroys the instances once it is done.
	/// </summary>
	private readonly List<GameObject> gameObjectListForPreview = new List<GameObject>();

	/// <summary>
	/// Set by the progress box's Aborted handler. The import loop checks it only after a whole
	/// layer has been placed.
	/// </summary>
	private bool isAbort;

	/// <summary>
	/// Dirty flag for the preview. Camera moves, colour changes and preview rebuilds set it, and
	/// Update clears it after re-rendering once.
	/// </summary>
	private bool isNeedUpdatePreviewTexture;
	/// <summary>
	/// These defaults are replaced by initComponents from the sculpture preferences before any
	/// handler can read them.
	/// </summary>
	private int m_BaseThickness = 3;
	private bool m_FillColorsForLayers = true;
	private bool m_MergeBricks = true;
	private int m_resultSize = 32;
	private int m_SkinThickness = 2;
	/// <summary>
	/// Index of the active up-direction tab, passed straight to Voxelize.
	/// </summary>
	private int m_UpDirection = 1;
	/// <summary>
	/// Remembered after a successful open so that changing the up direction can re-voxelize the
	/// same file.
	/// </summary>
	private string lastOpenedFilePath;
	private GameObject partPrefab;
	private RenderTexture renderTexture;
	/// <summary>
	/// Voxel grid of the current model, or null until a file has been voxelized. While it is null,
	/// UpdatePreview does nothing and OnClickImport asks for a file first.
	/// </summary>
	private WorldInfo[,,] world;
	/// <summary>
	/// Layer colour codes used when colouring by layer: layer y takes entry y % 8, in the preview
	/// and in the import alike.
	/// </summary>
	private List<int> colorList;
	private BelleMexWrapper _belleMexWrapper;
	private IStudioAnalyticsService _studioAnalyticsService;
	private IColorLibrary _colorLibrary;
	private ISculptureImportPreferences _sculptureImportPreferences;

	public GameObject WarningMsgGO;
	private ILoadedFileService _loadedFileService;
	private ViewportsManager _viewportsManager;
	private Services.LDraw.IAsyncLDrawModelFlatteningService _flatteningService;

	/// <summary>
	/// Each read asks the flattening service for the 1x1 brick part and reports whether it is
	/// available yet; Start and Prepare1x1Brick poll it.
	/// </summary>
	private bool IsReady => _flatteningService.RequestAndCheckModelFlattening("3005.dat");
	
	/// <summary>
	/// Stores the injected services. Every later method, including OnDestroy and IsReady, reads
	/// them through these fields.
	/// </summary>
	[Inject]
	public void Init(
		BelleMexWrapper belleMexWrapper,
		IStudioAnalyticsService studioAnalyticsService,
		IColorLibrary colorLibrary,
		ISculptureImportPreferences sculptureImportPreferences,
		ILoadedFileService loadedFileService,
		ViewportsManager viewportsManager,
		Services.LDraw.IAsyncLDrawModelFlatteningService flatteningService
	)
	{
		_belleMexWrapper = belleMexWrapper;
		_studioAnalyticsService = studioAnalyticsService;
		_colorLibrary = colorLibrary;
		_sculptureImportPreferences = sculptureImportPreferences;
		_loadedFileService = loadedFileService;
		_viewportsManager = viewportsManager;
		_flatteningService = flatteningService;
	}

	/// <summary>
	/// Persists the current sliders, tabs, brick-size toggles and step/submodel flags, so that the
	/// next dialog restores them through initComponents.
	/// </summary>
	private void OnDestroy()
	{
		_sculptureImportPreferences.MergeBricks.Value = m_MergeBricks;
		_sculptureImportPreferences.FillColorsForLayers.Value = m_FillColorsForLayers;
		_sculptureImportPreferences.ResultSize.Value = m_resultSize;
		_sculptureImportPreferences.SkinThickness.Value = m_SkinThickness;
		_sculptureImportPreferences.BaseThickness.Value = m_BaseThickness;
		_sculptureImportPreferences.UpDirection.Value = m_UpDirection;

		_sculptureImportPreferences.Use1x2.Value = m_Button_1x2.IsChecked;
		_sculptureImportPreferences.Use1x3.Value = m_Button_1x3.IsChecked;
		_sculptureImportPreferences.Use1x4.Value = m_Button_1x4.IsChecked;
		_sculptureImportPreferences.Use1x6.Value = m_Button_1x6.IsChecked;
		_sculptureImportPreferences.Use1x8.Value = m_Button_1x8.IsChecked;
		_sculptureImportPreferences.Use2x2.Value = m_Button_2x2.IsChecked;
		_sculptureImportPreferences.Use2x3.Value = m_Button_2x3.IsChecked;
		_sculptureImportPreferences.Use2x4.Value = m_Button_2x4.IsChecked;
		_sculptureImportPreferences.Use2x6.Value = m_Button_2x6.IsChecked;
		_sculptureImportPreferences.Use2x8.Value = m_Button_2x8.IsChecked;

		_sculptureImportPreferences.GenerateSteps.Value = m_GenerateSteps;
		_sculptureImportPreferences.GenerateSubModel.Value = m_GenerateSubModel;

		// Clears the whole tag filter set, which includes the PopUpDialog tag that _Start added.
		UICamera.filterEventNotifyByTag.Clear();

		PanelForOverlay.HideShadow();

		// renderTexture exists only once initComponents has run, hence the null check.
		if (renderTexture != null) renderTexture.Release();
	}

	/// <summary>
	/// Until the 1x1 brick part is ready, setup is deferred to a coroutine that polls every frame
	/// and then calls _Start.
	/// </summary>
	private void Start()
	{
		if(!IsReady)
		{
			StartCoroutine(Prepare1x1Brick());
			return;
		}

		_Start();
	}

	/// <summary>
	/// Components are set up before listeners are attached, so the initial tab and input values
	/// cannot fire the handlers. The file browser then opens straight away.
	/// </summary>
	private void _Start()
	{

		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		PanelForOverlay.ShowShadow();
		initComponents();
		initEventListener();

		OnClickOpen();
	}

	/// <summary>
	/// Wires every control of the dialog. It must run after initComponents, because it reads the
	/// camera's OrbitControl that initComponents configures.
	/// </summary>
	private void initEventListener()
	{
		EventDelegate.Add(m_Button_Open.onClick, OnClickOpen);
		EventDelegate.Add(m_Button_Close.onClick, OnClickCancel);
		EventDelegate.Add(m_Button_Cancel.onClick, OnClickCancel);
		EventDelegate.Add(m_Button_Import.onClick, OnClickImport);

		// Values typed into the three inputs take effect only when the field loses focus; each
		// handler parses the text and re-voxelizes if the number changed.
		EventDelegate.Add(m_Input_ResultSize.onDeselected, OnDeselectedResultSize);
		EventDelegate.Add(m_Input_SkinThickness.onDeselected, OnDeselectedSkinThickness);
		EventDelegate.Add(m_Input_BaseThickness.onDeselected, OnDeselectedBaseThickness);

		// Submit only drops focus. Reading the value is left to the onDeselected handlers
		// registered above.
		EventDelegate.Add(m_Input_ResultSize.onSubmit, m_Input_ResultSize.RemoveFocus);
		EventDelegate.Add(m_Input_SkinThickness.onSubmit, m_Input_SkinThickness.RemoveFocus);
		EventDelegate.Add(m_Input_BaseThickness.onSubmit, m_Input_BaseThickness.RemoveFocus);

		EventDelegate.Add(m_Button_1x2.onClick, OnClickBricksButton_1x2);
		EventDelegate.Add(m_Button_1x3.onClick, OnClickBricksButton_1x3);
		EventDelegate.Add(m_Button_1x4.onClick, OnClickBricksButton_1x4);
		EventDelegate.Add(m_Button_1x6.onClick, OnClickBricksButton_1x6);
		EventDelegate.Add(m_Button_1x8.onClick, OnClickBricksButton_1x8);
		EventDelegate.Add(m_Button_2x2.onClick, OnClickBricksButton_2x2);
		EventDelegate.Add(m_Button_2x3.onClick, OnClickBricksButton_2x3);
		EventDelegate.Add(m_Button_2x4.onClick, OnClickBricksButton_2x4);
		EventDelegate.Add(m_Button_2x6.onClick, OnClickBricksButton_2x6);
		EventDelegate.Add(m_Button_2x8.onClick, OnClickBricksButton_2x8);

		m_Table_MergeBricks.onActived += OnClickMergeBricks;
		// Assignment replaces any handler already on the colouring tab, whereas the other two tabs
		// add to theirs with +=.
		m_Table_Coloring.onActived = OnClickFillColorsForLayers;
		m_Table_UpDirection.onActived += OnClickUpDirection;

		// The flag and the button's check state are kept in step by hand; the flag is what the
		// import and OnDestroy read.
		EventDelegate.Add(m_Button_GenerateStep.onClick, () =>
		{
			m_GenerateSteps = !m_GenerateSteps;
			m_Button_GenerateStep.IsChecked = m_GenerateSteps;
		});

		EventDelegate.Add(m_Button_GenerateSubModel.onClick, () =>
		{
			m_GenerateSubModel = !m_GenerateSubModel;
			m_Button_GenerateSubModel.IsChecked = m_GenerateSubModel;
		});

		// Any orbit change only marks the preview dirty, so several changes within one frame cost
		// a single render in Update.
		m_Camera.GetComponent<OrbitControl>().onChangeRotation = OnCameraRendered;
		m_Camera.GetComponent<OrbitControl>().onChangeZoom = OnCameraRendered;
		m_Camera.GetComponent<OrbitControl>().onSetTransform = OnCameraRendered;
		m_Camera.GetComponent<OrbitControl>().onChangePan = OnCameraRendered;
	}

	/// <summary>
	/// Copies preferences into fields and controls, then builds the render path from camera to
	/// renderTexture to m_texture2D to m_UITexture.
	/// </summary>
	private void initComponents()
	{
		m_MergeBricks = _sculptureImportPreferences.MergeBricks.Value;
		m_FillColorsForLayers = _sculptureImportPreferences.FillColorsForLayers.Value;
		m_resultSize = _sculptureImportPreferences.ResultSize.Value;
		m_SkinThickness = _sculptureImportPreferences.SkinThickness.Value;
		m_BaseThickness = _sculptureImportPreferences.BaseThickness.Value;
		m_UpDirection = _sculptureImportPreferences.UpDirection.Value;

		m_GenerateSteps = _sculptureImportPreferences.GenerateSteps.Value;
		m_GenerateSubModel = _sculptureImportPreferences.GenerateSubModel.Value;

		// Eight codes, cycled by layer index.
		colorList = new List<int>
		{
			1,
			15,
			3,
			2,
			19,
			20,
			27,
			13
		};

		m_Button_1x2.IsChecked = _sculptureImportPreferences.Use1x2.Value;
		m_Button_1x3.IsChecked = _sculptureImportPreferences.Use1x3.Value;
		m_Button_1x4.IsChecked = _sculptureImportPreferences.Use1x4.Value;
		m_Button_1x6.IsChecked = _sculptureImportPreferences.Use1x6.Value;
		m_Button_1x8.IsChecked = _sculptureImportPreferences.Use1x8.Value;
		m_Button_2x2.IsChecked = _sculptureImportPreferences.Use2x2.Value;
		m_Button_2x3.IsChecked = _sculptureImportPreferences.Use2x3.Value;
		m_Button_2x4.IsChecked = _sculptureImportPreferences.Use2x4.Value;
		m_Button_2x6.IsChecked = _sculptureImportPreferences.Use2x6.Value;
		m_Button_2x8.IsChecked = _sculptureImportPreferences.Use2x8.Value;

		// Tab 0 means enabled for both the merge and colouring tabs, matching OnClickMergeBricks
		// and OnClickFillColorsForLayers.
		m_Table_MergeBricks.SetActiveTab(m_MergeBricks ? 0 : 1, false);
		m_Table_Coloring.SetActiveTab(m_FillColorsForLayers ? 0 : 1, false);
		// The up direction is stored as the tab index itself, so tab order must match what
		// Voxelize expects.
		m_Table_UpDirection.SetActiveTab(m_UpDirection, false);

		m_Input_ResultSize.Set(m_resultSize.ToString() ?? "", false);
		m_Input_SkinThickness.Set(m_SkinThickness.ToString() ?? "", false);
		m_Input_BaseThickness.Set(m_BaseThickness.ToString() ?? "", false);

		m_Button_GenerateStep.IsChecked = m_GenerateSteps;
		m_Button_GenerateSubModel.IsChecked = m_GenerateSubModel;

		// Sized to the UI texture so that ReadPixels in Update can copy the full frame into the
		// equally sized m_texture2D.
		renderTexture = RenderTextureGenerator.generateRenderTexture(m_UITexture.width, m_UITexture.height,
			8, 24,
			FilterMode.Trilinear);
		m_texture2D = new Texture2D(m_UITexture.width, m_UITexture.height);
		m_UITexture.mainTexture = m_texture2D;
		m_Camera.targetTexture = renderTexture;
		m_Camera.gameObject.SetActive(true);
		// Panning and target moves are turned off, so the preview only orbits and zooms around the
		// centred model.
		m_Camera.GetComponent<OrbitControl>().isAllowPanning = false;
		m_Camera.GetComponent<OrbitControl>().isAllowMoveTargetPos = false;
	}

	/// <summary>
	/// Renders on demand. The camera draws into renderTexture, which must be made active because
	/// ReadPixels reads from the active render target, and Apply uploads the pixels to the GPU.
	/// </summary>
	private void Update()
	{
		if (isNeedUpdatePreviewTexture)
		{
			// UpdatePreview sets ZoomScale from the grid size; it is copied into the orthographic
			// size here on every render.
			m_Camera.orthographicSize = m_Camera.GetComponent<OrbitControl>().ZoomScale;
			m_Camera.Render();
			RenderTexture.active = renderTexture;
			m_texture2D.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0, false);
			m_texture2D.Apply();
			isNeedUpdatePreviewTexture = false;
		}
	}

	/// <summary>
	/// Shared callback for all four orbit events.
	/// </summary>
	private void OnCameraRendered()
	{
		isNeedUpdatePreviewTexture = true;
	}

	/// <summary>
	/// Tab 0 colours by layer; any other tab picks the library colour nearest to each voxel's
	/// colour.
	/// </summary>
	private void OnClickFillColorsForLayers(int index)
	{
		if (index == 0) m_FillColorsForLayers = true;
		else
			m_FillColorsForLayers = false;
		UpdatePreviewColor();
	}

	/// <summary>
	/// Orientation changes the grid itself, so the stored file is voxelized again. If no file
	/// exists yet, only the index is kept for the next voxelization.
	/// </summary>
	private void OnClickUpDirection(int index)
	{
		m_UpDirection = index;
		if (lastOpenedFilePath != null && System.IO.File.Exists(lastOpenedFilePath))
		{
			world = Import3DModel.Voxelize(lastOpenedFilePath, m_resultSize, m_SkinThickness, m_BaseThickness, true,
				m_UpDirection);
			UpdatePreview(world);
		}
	}

	/// <summary>
	/// Recolours the existing preview bricks without rebuilding them, by recovering each brick's
	/// grid cell from its local position. This inverts the placement in UpdatePreview and relies on
	/// world still having the same dimensions.
	/// </summary>
	private void UpdatePreviewColor()
	{
		var fillColorsForLayers = m_FillColorsForLayers;
		foreach (var ele in gameObjectListForPreview)
		{
			if (fillColorsForLayers)
			{
				// Inverse of y = (yIndex - height/2) * -24 - 24. With height 10 and yIndex 3 the
				// brick sits at 24, and (24 + 24) / -24 + 5 = 3.
				var heightIndex =
					Mathf.RoundToInt((ele.transform.localPosition.y + 24f) /
					                 -24f + world.GetLength(1) / 2f);
				ele.GetComponent<Ins_DrawableElement>().LDrawPart.ColorCode =
					colorList[heightIndex % colorList.Count];
			}
			else
			{
				// x and z invert (index - length/2) * 20. With width 5, index 0 sits at -50, and
				// -50 / 20 + 2.5 = 0; RoundToInt absorbs float error.
				var worldIndex = new Vector3Int(
					Mathf.RoundToInt(ele.transform.localPosition.x / 20f + world.GetLength(0) / 2f),
					Mathf.RoundToInt((ele.transform.localPosition.y + 24f) /
					                 -24f + world.GetLength(1) / 2f),
					Mathf.RoundToInt(ele.transform.localPosition.z / 20f + world.GetLength(2) / 2f)
				);
				// Nearest library colour to the voxel's colour, using the CIE comparison of the
				// colour library.
				ele.GetComponent<Ins_DrawableElement>().LDrawPart.ColorCode =
					_colorLibrary.GetSimilarColorCodeForColor_CIE(world[worldIndex.x, worldIndex.y, worldIndex.z].color);
			}

			ele.GetComponent<Ins_DrawableElement>().State = DrawableElementState.Selected;
			ele.GetComponent<Ins_DrawableElement>().UpdateEnableState(DrawableElementState.EditableForBG);
		}

		// Marks the preview dirty so the new colours show on the next frame.
		isNeedUpdatePreviewTexture = true;
	}

	/// <summary>
	/// Tab 0 enables merging.
	/// </summary>
	private void OnClickMergeBricks(int index) => m_MergeBricks = index == 0;

	/// <summary>
	/// Size toggles only flip their check state. OnClickImport reads them to build the candidate
	/// list, and OnDestroy saves them.
	/// </summary>
	private void OnClickBricksButton_1x2() => m_Button_1x2.IsChecked = !m_Button_1x2.IsChecked;
	private void OnClickBricksButton_1x3() => m_Button_1x3.IsChecked = !m_Button_1x3.IsChecked;
	private void OnClickBricksButton_1x4() => m_Button_1x4.IsChecked = !m_Button_1x4.IsChecked;
	private void OnClickBricksButton_1x6() => m_Button_1x6.IsChecked = !m_Button_1x6.IsChecked;
	private void OnClickBricksButton_1x8() => m_Button_1x8.IsChecked = !m_Button_1x8.IsChecked;
	private void OnClickBricksButton_2x2() => m_Button_2x2.IsChecked = !m_Button_2x2.IsChecked;
	private void OnClickBricksButton_2x3() => m_Button_2x3.IsChecked = !m_Button_2x3.IsChecked;
	private void OnClickBricksButton_2x4() => m_Button_2x4.IsChecked = !m_Button_2x4.IsChecked;
	private void OnClickBricksButton_2x6() => m_Button_2x6.IsChecked = !m_Button_2x6.IsChecked;
	private void OnClickBricksButton_2x8() => m_Button_2x8.IsChecked = !m_Button_2x8.IsChecked;

	/// <summary>
	/// Rebuilds every preview brick from a grid. When no grid is passed, Voxelize is called with a
	/// null path and the current settings, and its result replaces world.
	/// </summary>
	private void UpdatePreview(WorldInfo[,,] p_world = null)
	{
		// Until a file has been voxelized, size and thickness edits are only stored; nothing is
		// rebuilt.
		if (world == null)
		{
			return;
		}

		if (p_world == null) world = Import3DModel.Voxelize(null, m_resultSize, m_SkinThickness, m_BaseThickness, true, m_UpDirection);
		else
			world = p_world;

		// Half extents that centre the preview on the dialog's origin.
		Vector3 lengthPos = new Vector3(world.GetLength(0) / 2f, world.GetLength(1) / 2f, world.GetLength(2) / 2f);
		foreach (var go in gameObjectListForPreview) DestroyImmediate(go);

		gameObjectListForPreview.Clear();

		// Bounding box of surface cells, used for the dimension label. The maxima can start at 0
		// because grid indices are never negative.
		int minX, minY, minZ;
		minX = minY = minZ = int.MaxValue;
		int maxX, maxY, maxZ;
		maxX = maxY = maxZ = 0;
		// Only Surface and ESurface cells become preview bricks. Interior and empty cells are
		// skipped, which keeps the preview hollow.
		for (var y = 0; y < world.GetLength(1); y++)
		for (var x = 0; x < world.GetLength(0); x++)
		for (var z = 0; z < world.GetLength(2); z++)
		{
			var tempInfo = world[x, y, z];
			if (tempInfo != null)
				if (tempInfo.state == WorldStateT.Surface || tempInfo.state == WorldStateT.ESurface)
				{
					var part = new LDrawPart("3005.dat");
					// Same layer colouring as the import, so the preview matches the result.
					if (m_FillColorsForLayers) part.ColorCode = colorList[y % colorList.Count];
					else
						part.ColorCode = _colorLibrary.GetSimilarColorCodeForColor_CIE(world[x, y, z].color);

					// One stud is 20 units across and one layer is 24 units high. A higher y index
					// lands at a more negative y, which is upward in LDraw's downward y axis. With
					// a 32-wide grid, x = 0 sits at (0 - 16) * 20 = -320.
					part.TransformMatrix = Matrix4x4.TRS(
						new Vector3((x - lengthPos.x) * 20f, (y - lengthPos.y) * -24f - 24f, (z - lengthPos.z) * 20f), Quaternion.identity, Vector3.one);
					AddBrickForPreview(part);

					if (minX > x) minX = x;
					if (maxX < x) maxX = x;
					if (minY > y) minY = y;
					if (maxY < y) maxY = y;
					if (minZ > z) minZ = z;
					if (maxZ < z) maxZ = z;
				}
		}

		// Inclusive extents: surface cells from x = 3 to x = 12 give 10 studs.
		m_Label_Dimension.text =
			string.Format("{0} x {1} x {2} in Stud", maxX - minX + 1, maxY - minY + 1, maxZ - minZ + 1);
		m_Camera.GetComponent<OrbitControl>().reset(false);
		// Zoom follows the largest grid side: a 44-cell side gives 44 / 22 = 2. Update copies this
		// value into the orthographic size.
		m_Camera.GetComponent<OrbitControl>().ZoomScale =
			Mathf.Max(world.GetLength(0), world.GetLength(1), world.GetLength(2)) / 22f;
		isNeedUpdatePreviewTexture = true;
	}

	/// <summary>
	/// Instantiates one preview brick, draws the part into it and applies the part's matrix to the
	/// transform, then records it for later recolouring and cleanup.
	/// </summary>
	private void AddBrickForPreview(LDrawPart part)
	{
		// The prefab is loaded from Resources once and cached for every later brick.
		if (partPrefab == null) partPrefab = Resources.Load("PartForImport") as GameObject;

		var tempGameObject = Instantiate(partPrefab);
		// Parenting under the dialog makes localPosition equal the part's placement, which
		// UpdatePreviewColor relies on.
		tempGameObject.transform.SetParent(transform);
		var insDrawableElement = (Ins_DrawableElement)tempGameObject.GetComponent(typeof(Ins_DrawableElement));
		insDrawableElement.Draw(part);
		insDrawableElement.UpdateFromPartTransform();
		gameObjectListForPreview.Add(tempGameObject);
	}

	/// <summary>
	/// Parses the field and re-voxelizes only when the value changed.
	/// </summary>
	private void OnDeselectedBaseThickness()
	{
		// Non-integer text makes int.Parse throw before any field changes.
		var result = int.Parse(m_Input_BaseThickness.value);
		if (result != m_BaseThickness)
		{
			m_BaseThickness = result;
			UpdatePreview();
		}
	}

	private void OnDeselectedSkinThickness()
	{
		var result = int.Parse(m_Input_SkinThickness.value);
		if (result != m_SkinThickness)
		{
			m_SkinThickness = result;
			UpdatePreview();
		}
	}

	/// <summary>
	/// Besides updating the size, this toggles a warning whenever the requested size exceeds 128,
	/// even when the value did not change.
	/// </summary>
	private void OnDeselectedResultSize()
	{
		var result = int.Parse(m_Input_ResultSize.value);
		
		// 128 itself does not show the warning; 129 does.
		if(result > 128)
		{
			WarningMsgGO?.SetActive(true);
		}
		else
		{
			WarningMsgGO?.SetActive(false);
		}
		
		// Only a changed size triggers the costly re-voxelize and preview rebuild.
		if (result != m_resultSize)
		{
			m_resultSize = result;
			UpdatePreview();
		}
	}

	/// <summary>
	/// Starts the brick conversion. With no grid yet, it first asks for a file, voxelizes it, and
	/// calls itself again from the browser callback.
	/// </summary>
	private void OnClickImport()
	{
		// Reached only if the initial open in _Start produced no grid.
		if (world == null)
		{
			FileBrowserHelper.Current.OpenFile(filePath =>
			{
				world = Import3DModel.Voxelize(filePath, m_resultSize, m_SkinThickness, m_BaseThickness, true,
					m_UpDirection);
				OnClickImport();
			}, new[] { new SFB.ExtensionFilter("3d Model Files", "obj", "stl") });

			return;
		}

		// Reports the chosen settings to analytics before building the candidate list.
		_studioAnalyticsService.ReportSculpture(
			$"Size: {m_resultSize}, Wall: {m_SkinThickness}, Bottom: {m_BaseThickness}, Merge: {m_MergeBricks}");
		var candidateBrickInfoList = new List<BrickInfo>();
		// The 1x1 brick is always a candidate, so every surface cell can be covered. After the
		// descending sort in the coroutine it is always last, since every other candidate has
		// SizeX of at least 2. BrickInfo takes the part name, the length (SizeX) and the width
		// (SizeY).
		candidateBrickInfoList.Add(new BrickInfo("3005.dat", 1, 1));
		if (m_Button_1x2.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3004.dat", 2, 1));
		if (m_Button_1x3.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3622.dat", 3, 1));
		if (m_Button_1x4.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3010.dat", 4, 1));
		if (m_Button_1x6.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3009.dat", 6, 1));
		if (m_Button_1x8.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3008.dat", 8, 1));
		if (m_Button_2x2.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3003.dat", 2, 2));
		if (m_Button_2x3.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3002.dat", 3, 2));
		if (m_Button_2x4.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3001.dat", 4, 2));
		if (m_Button_2x6.IsChecked) candidateBrickInfoList.Add(new BrickInfo("2456.dat", 6, 2));
		if (m_Button_2x8.IsChecked) candidateBrickInfoList.Add(new BrickInfo("3007.dat", 8, 2));

		// The search uses the thickness settings only through the grid already made by Voxelize;
		// m_BaseThickness is also passed as the floor thickness.
		StartCoroutine(HandleImportObjToGameWorld_StudUp(
			world, candidateBrickInfoList, m_BaseThickness));
	}

	/// <summary>
	/// Opens the file browser. On a pick, it shows the file name, voxelizes with the current
	/// settings, rebuilds the preview and remembers the path for up-direction changes.
	/// </summary>
	private void OnClickOpen()
	{
		FileBrowserHelper.Current.OpenFile(filePath =>
		{
			m_Label_Info.text = System.IO.Path.GetFileName(filePath);
			world = Import3DModel.Voxelize(filePath, m_resultSize, m_SkinThickness, m_BaseThickness, true,
				m_UpDirection);
			UpdatePreview(world);
			lastOpenedFilePath = filePath;
		}, new[] { new SFB.ExtensionFilter("3d Model Files", "obj", "stl") });
	}

	/// <summary>
	/// Tells the caller nothing was imported, then destroys the dialog; OnDestroy still saves the
	/// settings.
	/// </summary>
	private void OnClickCancel()
	{
		if (onSubmit != null)
			onSubmit(false, null);
		Destroy(gameObject);
	}

	/// <summary>
	/// Returns a new, larger brick covering the footprints of two neighbouring bricks, or null if
	/// that size is not an enabled candidate or the pair matches no rule. Position and cell list
	/// are filled in by mergeBricks. For example, a 4x2 next to a 2x2 yields a 6x2 when that size
	/// was enabled.
	/// </summary>
	private BrickInfo getBrickInfoForMerge(BrickInfo tempInfo, BrickInfo tempInfo2,
		HashSet<int> candidateBrickInfoSet, bool isMerging1xTo2x = false)
	{
		BrickInfo retVal = null;
		// Both bricks are two studs wide. Rotation becomes 0 when they share posZ, meaning they
		// lie along x, and 90 otherwise.
		if (tempInfo.SizeY == 2 && tempInfo2.SizeY == 2)
		{
			switch (tempInfo.SizeX)
			{
				case 6:
					if (tempInfo2.SizeX == 2)
					{
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
							retVal = new BrickInfo("3007.dat", 8, 2);
					}

					break;
				case 4:
					switch (tempInfo2.SizeX)
					{
						case 2:
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 2)))
								retVal = new BrickInfo("2456.dat", 6, 2);
							break;
						case 4:
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
								retVal = new BrickInfo("3007.dat", 8, 2);
							break;
					}

					break;
				case 2:
					switch (tempInfo2.SizeX)
					{
						case 6:
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
								retVal = new BrickInfo("3007.dat", 8, 2);
							break;
						case 4:
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
								retVal = new BrickInfo("3007.dat", 8, 2);
							break;
						case 2:
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
								retVal = new BrickInfo("3001.dat", 4, 2);
							break;
					}

					break;
			}

			// Rotation is taken from how the two centres line up, not from either original brick.
			if (retVal != null) retVal.Rotation = tempInfo.posZ == tempInfo2.posZ ? 0 : 90;
		}
		else if (tempInfo.SizeY == 2 && tempInfo2.SizeX == 2 && tempInfo2.SizeY == 1)
		{
			// A 2-wide brick meets a 1x2. When both have the same IsRotated value, the pair is
			// rejected unless the first brick is 2x2. A 2x2 then grows to 3x2, and a 3x2 grows to
			// 4x2.
			if (tempInfo.IsRotated == tempInfo2.IsRotated && tempInfo.SizeX != 2) return null;
			switch (tempInfo.SizeX)
			{
				case 2:
					if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
						retVal = new BrickInfo("3002.dat", 3, 2);
					break;
				case 3:
					if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
						retVal = new BrickInfo("3001.dat", 4, 2);
					break;
			}

			// Same posX means the two were joined along z, which gives Rotation 90.
			if (retVal != null) retVal.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
		}
		else if (tempInfo2.SizeY == 2 && tempInfo.SizeX == 2 && tempInfo.SizeY == 1)
		{
			// Mirror of the previous branch, with the 1x2 as the first brick.
			if (tempInfo.IsRotated == tempInfo2.IsRotated && tempInfo2.SizeX != 2) return null;
			switch (tempInfo2.SizeX)
			{
				case 2:
					if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
						retVal = new BrickInfo("3002.dat", 3, 2);
					break;
				case 3:
					if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
						retVal = new BrickInfo("3001.dat", 4, 2);
					break;
			}

			if (retVal != null) retVal.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
		}
		else if (tempInfo.SizeY == 1 && tempInfo2.SizeY == 1)
		{
			// Two single-width bricks side by side. They merge only when their lengths are equal,
			// giving a brick of the same length and width 2, for example two 1x4 into a 4x2.
			if (isMerging1xTo2x)
			{
				if (tempInfo.SizeX != tempInfo2.SizeX) return null;
				switch (tempInfo.SizeX)
				{
					case 8:
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
							retVal = new BrickInfo("3007.dat", 8, 2);
						break;
					case 6:
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 2)))
							retVal = new BrickInfo("2456.dat", 6, 2);
						break;
					case 4:
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
							retVal = new BrickInfo("3001.dat", 4, 2);
						break;
					case 3:
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
							retVal = new BrickInfo("3002.dat", 3, 2);
						break;
					case 2:
						if (candidateBrickInfoSet.Contains(getKeyForBrickSize(2, 2)))
							retVal = new BrickInfo("3003.dat", 2, 2);
						break;
				}

				// For side-by-side pairs, the orientation rule is reversed from end-to-end pairs:
				// same posX gives 0.
				if (retVal != null) retVal.Rotation = tempInfo.posX == tempInfo2.posX ? 0 : 90;
			}
			else
			{
				// End-to-end join of single-width bricks. The new length is the sum of the two,
				// for example 2 and 4 into a 1x6, or 1 and 1 into a 1x2.
				switch (tempInfo.SizeX)
				{
					case 6:
						if (tempInfo2.SizeX == 2)
						{
							if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
								retVal = new BrickInfo("3008.dat", 8, 1);
						}

						break;
					case 4:
						switch (tempInfo2.SizeX)
						{
							case 2:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 1)))
									retVal = new BrickInfo("3009.dat", 6, 1);
								break;
							case 4:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
									retVal = new BrickInfo("3008.dat", 8, 1);
								break;
						}

						break;
					case 2:
						switch (tempInfo2.SizeX)
						{
							case 6:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
									retVal = new BrickInfo("3008.dat", 8, 1);
								break;
							case 4:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 1)))
									retVal = new BrickInfo("3009.dat", 6, 1);
								break;
							case 2:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 1)))
									retVal = new BrickInfo("3010.dat", 4, 1);
								break;
							case 1:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 1)))
									retVal = new BrickInfo("3622.dat", 3, 1);
								break;
						}

						break;
					case 1:
						switch (tempInfo2.SizeX)
						{
							case 2:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 1)))
									retVal = new BrickInfo("3622.dat", 3, 1);
								break;
							case 1:
								if (candidateBrickInfoSet.Contains(getKeyForBrickSize(2, 1)))
									retVal = new BrickInfo("3004.dat", 2, 1);
								break;
						}

						break;
				}

				// End-to-end pairs sharing posX lie along z, so the result is rotated 90.
				if (retVal != null) retVal.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
			}
		}

		return retVal;
	}

	/// <summary>
	/// Makes one merge pass over a layer's bricks and returns how many merges happened;
	/// getBrickWorldFor repeats it until that count is 0. Merged bricks are written back into
	/// tempBrickWorld for each cell they cover, so later lookups in the same pass see the new
	/// brick.
	/// </summary>
	private int mergeBricks(List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet,
		Dictionary<int, BrickInfo> tempBrickWorld, int startY)
	{
		var mergedCount = 0;
		var isSlitherBrick = false;
		// Layers alternate scan direction in pairs. Layers 0, 1, 4, 5 scan forward, and layers 2,
		// 3, 6, 7 scan backward: y = 6 gives 6 % 4 = 2, so backward, while y = 5 gives (5 - 1) % 4
		// = 0, so forward.
		if (startY % 2 == 0)
			isSlitherBrick = startY % 4 != 0;
		else
			isSlitherBrick = (startY - 1) % 4 != 0;
		// Copies the distinct brick objects keyed by cell. A multi-cell brick shows up once for
		// each cell it covers.
		var brickInfoList = new List<BrickInfo>(tempBrickWorld.Values);
		brickInfoList.Sort((a, b) =>
		{
			if (a.posX < b.posX) return -1;
			if (a.posX > b.posX) return 1;
			if (a.posZ < b.posZ) return -1;
			if (a.posZ > b.posZ) return 1;
			return 0;
		});
		// Reversing the sort makes backward layers merge from the high end, matching the direction
		// their search filled them in.
		if (isSlitherBrick) brickInfoList.Reverse();

		for (var i = 0; i < brickInfoList.Count; i++)
		{
			var tempInfo = brickInfoList[i];
			var tempPosX = (int)tempInfo.posX;
			var tempPosZ = (int)tempInfo.posZ;

			BrickInfo tempInfo2;
			BrickInfo retVal = null;
			// Continues only when the map still holds this brick at its own cell. A brick already
			// absorbed into a merge earlier in the pass now maps to the new brick and is skipped.
			if (!tempBrickWorld.TryGetValue(WorkInfo.EncodePos(tempPosX, tempPosZ), out tempInfo2) ||
			    tempInfo2 == tempInfo)
					if (!tempInfo.IsCorner && !tempInfo2.IsCorner)
					{
						// For 2-wide bricks, the neighbour probed lies just past the end of the
						// brick along its length: along x when not IsRotated, along z when
						// IsRotated, and both ways for a square 2x2.
						if (tempInfo.SizeY == 2)
						{
							// Rotation이 아님.
							if (!tempInfo.IsRotated || tempInfo.SizeX == 2)
							{
								// Distance from the centre to the next cell is (SizeX - 1) / 2 +
								// 1. A 1x4 centred at 5.5 covers cells 4 to 7, and 5.5 + 2.5
								// probes cell 8, or cell 3 when scanning backward.
								if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(
									    (int)(tempInfo.posX + ((tempInfo.SizeX - 1) / 2f + 1f) *
									    (isSlitherBrick ? -1 : 1)), tempPosZ), out tempInfo2))
									if (tempInfo2 != tempInfo)
										if (tempInfo.posZ == tempInfo2.posZ)
											if (!tempInfo2.IsRotated || tempInfo2.SizeX == 2)
												retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
							}

							// Only tried if the x-direction probe found nothing to merge.
							if (retVal == null && (tempInfo.IsRotated || tempInfo.SizeX == 2))
								if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(tempPosX,
									    (int)(tempInfo.posZ + ((tempInfo.SizeX - 1) / 2f + 1f) *
									    (isSlitherBrick ? -1 : 1))), out tempInfo2))
									if (tempInfo2 != tempInfo)
										if (tempInfo.posX == tempInfo2.posX)
											if (tempInfo2.IsRotated || tempInfo2.SizeX == 2)
												retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
						}
						else if (tempInfo.SizeY == 1)
						{
							// A 1x2 first tries to join a 2-wide neighbour one cell across its
							// width, which through getBrickInfoForMerge can give a 3x2 or 4x2.
							if (tempInfo.SizeX == 2)
							{
								if (retVal == null && !tempInfo.IsRotated)
									if (tempBrickWorld.TryGetValue(
										WorkInfo.EncodePos(tempPosX,
											tempPosZ + (isSlitherBrick ? -1 : 1)), out tempInfo2))
										if (tempInfo2 != tempInfo)
											if (tempInfo.posX == tempInfo2.posX)
												if (tempInfo2.IsRotated || tempInfo2.SizeX == 2)
													if (tempInfo2.SizeY == 2)
														retVal = getBrickInfoForMerge(tempInfo, tempInfo2,
															candidateBrickInfoSet);
								if (retVal == null && tempInfo.IsRotated)
									if (tempBrickWorld.TryGetValue(
										WorkInfo.EncodePos(tempPosX + (isSlitherBrick ? -1 : 1),
											tempPosZ), out tempInfo2))
										if (tempInfo2 != tempInfo)
											if (tempInfo.posZ == tempInfo2.posZ)
												if (!tempInfo2.IsRotated || tempInfo2.SizeX == 2)
													if (tempInfo2.SizeY == 2)
														retVal = getBrickInfoForMerge(tempInfo, tempInfo2,
															candidateBrickInfoSet);
							}

							// Next it looks for an identical single-width brick one cell across,
							// to pair into a two-wide brick of the same length.
							if (retVal == null && !tempInfo.IsRotated)
								if (tempBrickWorld.TryGetValue(
									WorkInfo.EncodePos(tempPosX,
										tempPosZ + (isSlitherBrick ? -1 : 1)), out tempInfo2))
									if (tempInfo2 != tempInfo)
										if (tempInfo2.SizeX == tempInfo.SizeX && tempInfo2.SizeY == tempInfo.SizeY)
											if (tempInfo.posX == tempInfo2.posX)
												if (!tempInfo2.IsRotated || tempInfo2.SizeX == 1)
													retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet, true);
							if (retVal == null && tempInfo.IsRotated)
								if (tempBrickWorld.TryGetValue(
									WorkInfo.EncodePos(tempPosX + (isSlitherBrick ? -1 : 1),
										tempPosZ), out tempInfo2))
									if (tempInfo2 != tempInfo)
										if (tempInfo2.SizeX == tempInfo.SizeX && tempInfo2.SizeY == tempInfo.SizeY)
											if (tempInfo.posZ == tempInfo2.posZ)
												if (tempInfo2.IsRotated || tempInfo2.SizeX == 1)
													retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet, true);
							// Last it tries end-to-end joins along the brick's length, using the
							// same end-of-brick distance as above.
							if (retVal == null)
								if (!tempInfo.IsRotated || tempInfo.SizeX == 1)
									if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(
										(int)(tempInfo.posX + ((tempInfo.SizeX - 1) / 2f + 1f) *
										(isSlitherBrick ? -1 : 1)), tempPosZ), out tempInfo2))
										if (tempInfo2 != tempInfo)
											if (tempInfo2.SizeY == tempInfo.SizeY)
												if (tempInfo.posZ == tempInfo2.posZ)
													if (!tempInfo2.IsRotated || tempInfo2.SizeX == 1)
														retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
							if (retVal == null)
								if (tempInfo.IsRotated || tempInfo.SizeX == 1)
									if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(tempPosX,
										(int)(tempInfo.posZ + ((tempInfo.SizeX - 1) / 2f + 1f) *
										(isSlitherBrick ? -1 : 1))), out tempInfo2))
										if (tempInfo2 != tempInfo)
											if (tempInfo2.SizeY == tempInfo.SizeY)
												if (tempInfo.posX == tempInfo2.posX)
													if (tempInfo2.IsRotated || tempInfo2.SizeX == 1)
														retVal = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
						}

						// tempInfo2 still holds the neighbour from the probe that produced retVal.
						if (retVal != null)
						{
							// Shared posX means the join ran along z, so the new centre is the
							// middle of the combined z span.
							if (tempInfo.posX == tempInfo2.posX)
							{
								retVal.posX = tempInfo.posX;
								// The z extent is SizeX when IsRotated and SizeY otherwise. The
								// centre is (lowest edge + highest edge) / 2.
								retVal.posZ = (Math.Min(
										tempInfo.posZ - (tempInfo.IsRotated ? tempInfo.SizeX : tempInfo.SizeY) / 2f,
										tempInfo2.posZ - (tempInfo2.IsRotated ? tempInfo2.SizeX : tempInfo2.SizeY) / 2f)
									+
									Math.Max(
										tempInfo.posZ + (tempInfo.IsRotated ? tempInfo.SizeX : tempInfo.SizeY) / 2f,
										tempInfo2.posZ + (tempInfo2.IsRotated ? tempInfo2.SizeX : tempInfo2.SizeY) / 2f)) /
									2f;
							}
							else
							{
								// Along x the extent roles swap. For example, a 1x4 at 5.5 spans
								// 3.5 to 7.5 and a 1x2 at 8.5 spans 7.5 to 9.5, so the result is
								// centred at (3.5 + 9.5) / 2 = 6.5, covering cells 4 to 9.
								retVal.posX = (Math.Min(
										tempInfo.posX - (!tempInfo.IsRotated ? tempInfo.SizeX : tempInfo.SizeY) / 2f,
										tempInfo2.posX - (!tempInfo2.IsRotated ? tempInfo2.SizeX : tempInfo2.SizeY) / 2f)
									+
									Math.Max(
											tempInfo.posX + (!tempInfo.IsRotated ? tempInfo.SizeX : tempInfo.SizeY) / 2f,
											tempInfo2.posX + (!tempInfo2.IsRotated ? tempInfo2.SizeX : tempInfo2.SizeY) / 2f)) /
									2f;
								retVal.posZ = tempInfo.posZ;
							}

							mergedCount++;
							// A merged brick counts as in the sky only if both parts were, which
							// affects how the next layer scores its overhangs.
							retVal.isInTheSky = tempInfo.isInTheSky && tempInfo2.isInTheSky;
							// The new brick owns every cell of both parts, and every one of those
							// cells is repointed to it.
							retVal.PosesPosList.AddRange(tempInfo.PosesPosList);
							retVal.PosesPosList.AddRange(tempInfo2.PosesPosList);
							foreach (var posPos in tempInfo.PosesPosList)
								tempBrickWorld[WorkInfo.EncodePos(posPos.x, posPos.z)] = retVal;
							foreach (var posPos in tempInfo2.PosesPosList)
								tempBrickWorld[WorkInfo.EncodePos(posPos.x, posPos.z)] = retVal;
						}
					}
		}


		return mergedCount;
	}

	/// <summary>
	/// Shows the preparing indicator every frame until the 1x1 brick part is available, then hides
	/// it and runs the normal setup.
	/// </summary>
	private IEnumerator Prepare1x1Brick()
	{
		while (!IsReady)
		{
			ProgressCircular.Show("Preparing...");
			yield return null;
		}

		ProgressCircular.Hide();
		_Start();
	}

	/// <summary>
	/// Converts the grid into model bricks, one layer per iteration from the lowest occupied layer
	/// upward. Each layer's result is written into brickWorld, because the next layer's search
	/// reads the layer below for support and connections. The dialog is hidden while it works and
	/// is destroyed at the end, unless the user aborts.
	/// </summary>
	private IEnumerator HandleImportObjToGameWorld_StudUp(WorldInfo[,,] world, List<BrickInfo> candidateBrickInfoList,
		int floorThickness = 3)
	{
		// Hides the dialog during conversion; an abort restores its alpha.
		GetComponent<UIWidget>().alpha = 0f;
		isAbort = false;
		var generatedPartsList = new List<LDrawPart>();
		
		// If the current last step already has parts, the sculpture starts in a fresh step.
		if(_loadedFileService.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
		{
			_belleMexWrapper.addEmptyStep(false);
		}

		// Largest first: by length, then by width, descending. The search and merge code try
		// candidates in this order, and the 1x1 ends up last.
		candidateBrickInfoList.Sort((x, y) =>
		{
			if (x.SizeX != y.SizeX) return y.SizeX - x.SizeX;
			return y.SizeY - x.SizeY;
		});
		// Enabled sizes as keys from getKeyForBrickSize, so merge rules can check whether a size
		// is allowed.
		var candidateBrickInfoSet = new HashSet<int>();
		foreach (var brickInfo in candidateBrickInfoList)
			candidateBrickInfoSet.Add(getKeyForBrickSize(brickInfo.SizeX, brickInfo.SizeY));
		// Finds the lowest layer containing any non-empty, non-Outside cell; this layer gets the
		// bottom-layer rules in the search.
		var minY = -1;
		for (var y = 0; y < world.GetLength(1); y++)
		{
			for (var x = 0; x < world.GetLength(0); x++)
			for (var z = 0; z < world.GetLength(2); z++)
			{
				if (world[x, y, z] != null && world[x, y, z].state != WorldStateT.Outside)
				{
					minY = y;
					break;
				}
			}

			if (minY >= 0)
				break;
		}

		// Brick assigned to each placed cell, filled one layer at a time.
		var brickWorld = new BrickInfo[world.GetLength(0), world.GetLength(1), world.GetLength(2)];

		var isHaveParts = false;
		var isNeedGenerateStep = false;
		
		// From minY up, each layer is searched or filled, then added to the model cell by cell.
		for (var y = minY; y < world.GetLength(1); y++)
		{
			// A step is only requested here and is created lazily before the first brick actually
			// added, so an empty layer never produces an empty step.
			if(m_GenerateSteps & isHaveParts)
			{
				isNeedGenerateStep = true;
			}
			isHaveParts = false;

			// The progress box is created on first use, and its Aborted event sets isAbort.
			if (ProgressBox.current == null)
			{
				ProgressBox.Instance(true, true, 13);
				ProgressBox.current.Aborted += () => { isAbort = true; };
			}

			if (ProgressBox.current != null)
				ProgressBox.current.setProgressInfo(y - minY + 1, world.GetLength(1) - minY, "Converting...");
			// Every viewport is zoomed to fit, and two frames are yielded so the model and
			// progress can redraw between layers.
			foreach (var viewport in _viewportsManager.ViewportList) viewport.zoomToFit();
			yield return null;
			yield return null;

			Dictionary<int, BrickInfo> layerBrickWorld = null;
			// With merging on, the layer is laid out by search and merge; otherwise each surface
			// cell gets its own copy of the last candidate, which is the 1x1 brick after the sort.
			if (m_MergeBricks)
			{
				layerBrickWorld =
					getBrickWorldFor(candidateBrickInfoList, candidateBrickInfoSet, world, brickWorld, y, minY);
			}
			else
			{
				layerBrickWorld = new Dictionary<int, BrickInfo>();
				for (var x = 0; x < world.GetLength(0); x++)
				for (var z = 0; z < world.GetLength(2); z++)
				{
					if (world[x, y, z] != null)
						if (world[x, y, z].state == WorldStateT.Surface || world[x, y, z].state == WorldStateT.ESurface)
						{
							// Cloned so that each cell owns its position and cell list.
							var tempInfo = candidateBrickInfoList[candidateBrickInfoList.Count - 1].Clone();
							tempInfo.posX = x;
							tempInfo.posZ = z;
							tempInfo.PosesPosList.Add(new Vector3Int(x, y, z));
							layerBrickWorld.Add(WorkInfo.EncodePos(x, z), tempInfo);
						}
				}
			}

			if (layerBrickWorld != null && layerBrickWorld.Count != 0)
			{
				// Every cell key is stored in brickWorld. A multi-cell brick appears under several
				// keys, and isUsed makes sure it is added to the model only once.
				foreach (var layerBrick in layerBrickWorld)
				{
					var tempInfo = layerBrick.Value;
					int x, z;
					WorkInfo.DecodePos(layerBrick.Key, out x, out z);
					brickWorld[x, y, z] = tempInfo;
					if (tempInfo != null)
						if (!tempInfo.isUsed)
						{
							tempInfo.isUsed = true;
							var part = new LDrawPart(tempInfo.partName);
							// Layer colouring uses the same colour list index as the preview.
							if (m_FillColorsForLayers) part.ColorCode = colorList[y % colorList.Count];
							else
							{
								// Averages the colours of the brick's Surface cells only; ESurface
								// cells are left out of the average. The average is mapped to the
								// nearest library colour, and colour code 15 is used when no
								// Surface cell exists.
								var totalR = 0f;
								var totalG = 0f;
								var totalB = 0f;
								var validSurfaceCount = 0;
								foreach (var iv3Int in tempInfo.PosesPosList)
									if (world[iv3Int.x, iv3Int.y, iv3Int.z].state == WorldStateT.Surface)
									{
										totalR += world[iv3Int.x, iv3Int.y, iv3Int.z].color.r;
										totalG += world[iv3Int.x, iv3Int.y, iv3Int.z].color.g;
										totalB += world[iv3Int.x, iv3Int.y, iv3Int.z].color.b;
										validSurfaceCount++;
									}

								if (validSurfaceCount != 0)
									part.ColorCode = _colorLibrary.GetSimilarColorCodeForColor_CIE(
									new Color(totalR / validSurfaceCount, totalG / validSurfaceCount,
										totalB / validSurfaceCount));
								else
									part.ColorCode = 15;
							}

							// Consumes the pending step request just before the first brick of the
							// new layer.
							if (isNeedGenerateStep)
							{
								isNeedGenerateStep = false;
								_belleMexWrapper.addEmptyStep(false);
							}

							// Unlike the preview, there is no centring offset, so the model is
							// placed in grid coordinates. A fractional centre such as posX 5.5
							// gives 110, which sits the multi-stud part over its cells. Rotation
							// turns the part about y by 0 or 90 degrees.
							var pos = new Vector3(tempInfo.posX * 20f,
								y * -24 - 24, tempInfo.posZ * 20f);
							part.TransformMatrix = Matrix4x4.TRS(pos,
								Quaternion.Euler(0, tempInfo.Rotation, 0), Vector3.one);
							// Waits frame by frame until the part's geometry has been flattened
							// before adding it.
							while(!_flatteningService.RequestAndCheckModelFlattening(part.PartName))
							{
								yield return null;
							}

							_belleMexWrapper.addBrick(part, false);
							generatedPartsList.Add(part);
							isHaveParts = true;
						}
				}
			}

			// An abort takes effect only between layers. Bricks already added stay in the model,
			// and the dialog stays open with no onSubmit call.
			if (isAbort)
			{
				GetComponent<UIWidget>().alpha = 100f;
				yield break;
			}
		}

		yield return null;
		yield return null;

		// Optionally groups every generated part into a submodel.
		if (m_GenerateSubModel)
		{
			_belleMexWrapper.createSubmodel(generatedPartsList, false);
		}

		yield return null;
		yield return null;
		
		// The frame yields between completing progress, clearing the preview, notifying and
		// destroying let each change take effect in turn.
		if (ProgressBox.current != null) ProgressBox.current.Complete();
		yield return null;
		yield return null;
		if (gameObjectListForPreview.Count != 0)
			foreach (var go in gameObjectListForPreview)
				DestroyImmediate(go);

		yield return null;
		yield return null;

		// The caller receives the same part list that was added to the model, in placement order.
		if (onSubmit != null)
			onSubmit(true, generatedPartsList);
		Destroy(gameObject);
	}

	/// <summary>
	/// Lays out one layer with the enabled brick sizes. Sky cells are handled first. Even layers
	/// are then filled row by row along x, one row per z, and odd layers column by column along z,
	/// one column per x. Finally merge passes run until nothing merges, and the combined map is
	/// returned, keyed by encoded (x, z).
	/// </summary>
	private Dictionary<int, BrickInfo> getBrickWorldFor(List<BrickInfo> candidateBrickInfoList,
		HashSet<int> candidateBrickInfoSet, WorldInfo[,,] world,
		BrickInfo[,,] brickWorld, int startY, int minY)
	{
		int startX, startZ;
		startX = startZ = int.MaxValue;
		int endX, endZ;
		endX = endZ = int.MinValue;
		// Bounding box of the layer's surface cells. All later searches in this layer stay inside
		// it.
		for (var x = 0; x < world.GetLength(0); x++)
		for (var z = 0; z < world.GetLength(2); z++)
		{
			var tempInfo = world[x, startY, z];
			if (tempInfo != null)
				if (tempInfo.state == WorldStateT.ESurface || tempInfo.state == WorldStateT.Surface)
				{
					if (z > endZ)
						endZ = z;
					if (z < startZ)
						startZ = z;
					if (x > endX)
						endX = x;
					if (x < startX)
						startX = x;
				}
		}

		var sizeX = endX - startX + 1;
		var sizeZ = endZ - startZ + 1;
		var resultBrickWorld = new Dictionary<int, BrickInfo>();
		Dictionary<int, BrickInfo> tempBrickWorld1;
		Dictionary<int, BrickInfo> tempBrickWorld2;
		// First handling bricks in sky
		getBrickWorldForBricksInSky(out tempBrickWorld1, candidateBrickInfoList, world, brickWorld, startX, startY,
			startZ,
			minY, sizeX, sizeZ);

		// Sky bricks go into brickWorld at once, so the line search treats their cells as taken.
		if (tempBrickWorld1 != null)
			foreach (var brickObj in tempBrickWorld1)
			{
				resultBrickWorld.Add(brickObj.Key, brickObj.Value);
				int posX, posZ;
				WorkInfo.DecodePos(brickObj.Key, out posX, out posZ);
				brickWorld[posX, startY, posZ] = brickObj.Value;
			}

		// Alternating row and column direction between layers makes bricks of one layer cross the
		// joints of the layer below.
		if (startY % 2 == 0)
		{
			for (var z = startZ; z < startZ + sizeZ; z++)
			{
				tempBrickWorld1 = null;
				tempBrickWorld2 = null;
				// Calls the line search again, feeding its last result back in, until a call adds
				// no cells or returns an empty map. A call that finds no free cell returns its
				// input unchanged, so the equal counts end the loop.
				while (tempBrickWorld2 == null || tempBrickWorld1 == null ||
				       tempBrickWorld2.Count != tempBrickWorld1.Count)
				{
					tempBrickWorld1 = tempBrickWorld2;
					getBrickWorldForLines(out tempBrickWorld2, candidateBrickInfoList, candidateBrickInfoSet,
						world, brickWorld, tempBrickWorld2, startX, startY, z, minY, sizeX, 1);
					if (tempBrickWorld2.Count == 0) break;
				}

				foreach (var brickObj in tempBrickWorld2)
				{
					resultBrickWorld.Add(brickObj.Key, brickObj.Value);
					var brickInfo = brickObj.Value;
					int posX, posZ;
					WorkInfo.DecodePos(brickObj.Key, out posX, out posZ);
					brickWorld[posX, startY, posZ] = brickInfo;
				}
			}
		}
		else
		{
			// Same repetition for a column along z at this x.
			for (var x = startX; x < startX + sizeX; x++)
			{
				tempBrickWorld1 = null;
				tempBrickWorld2 = null;
				while (tempBrickWorld2 == null || tempBrickWorld1 == null ||
				       tempBrickWorld2.Count != tempBrickWorld1.Count)
				{
					tempBrickWorld1 = tempBrickWorld2;
					getBrickWorldForLines(out tempBrickWorld2, candidateBrickInfoList,
						candidateBrickInfoSet, world,
						brickWorld, tempBrickWorld2, x, startY, startZ, minY, 1, sizeZ);
					if (tempBrickWorld2.Count == 0) break;
				}

				foreach (var brickObj in tempBrickWorld2)
				{
					resultBrickWorld.Add(brickObj.Key, brickObj.Value);
					var brickInfo = brickObj.Value;
					int posX, posZ;
					WorkInfo.DecodePos(brickObj.Key, out posX, out posZ);
					brickWorld[posX, startY, posZ] = brickInfo;
				}
			}
		}

		// Each pass may enable new merges, for example two 1x2 into a 1x4 and then a 1x4 with
		// another 1x4 into a 1x8, so passes repeat until one merges nothing.
		while (mergeBricks(candidateBrickInfoList, candidateBrickInfoSet, resultBrickWorld, startY) != 0)
		{
		}

		return resultBrickWorld;
	}

	/// <summary>
	/// Places bricks on overhanging sky cells of a layer. Cells are scored and ordered by how far
	/// they are from support, then covered in small batches by the exhaustive overload below. Any
	/// sky cell still uncovered gets a 1x1 brick flagged isInTheSky. It returns false when the
	/// layer has no sky cells or when any batch search failed.
	/// </summary>
	private bool getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> result,
		List<BrickInfo> candidateBrickInfoList, WorldInfo[,,] world, BrickInfo[,,] brickWorld, int startX,
		int startY, int startZ,
		int minY, int sizeX, int sizeZ)
	{
		result = new Dictionary<int, BrickInfo>();
		var endX = startX + sizeX;
		var endZ = startZ + sizeZ;
		var surfaceInTheSkyDic = new Dictionary<int, float>();
		var surfaceInTheSkyList = new List<int>();
		// Fills surfaceInTheSkyDic with a score for each sky cell and surfaceInTheSkyList with
		// those cells, highest score first.
		void GetSurfaceInTheSkyDic()
		{
			var checkPosOffsetList = new List<Vector2Int>();
			// Offsets up to 8 cells along each axis, ordered nearest first, so the first supported
			// hit gives the distance to the nearest support.
			for (var i = -8; i < 8; i++)
				checkPosOffsetList.Add(new Vector2Int(i, 0));
			for (var i = -8; i < 8; i++)
				checkPosOffsetList.Add(new Vector2Int(0, i));
			checkPosOffsetList.Sort((a, b) =>
			{
				var sqr = a.magnitude - b.magnitude;
				if (sqr < 0)
					return -1;
				if (sqr > 0)
					return 1;
				return 0;
			});
			// The list holds (0,0) twice, once from each axis loop; one copy is removed here.
			checkPosOffsetList.RemoveAt(0);
			// Above the bottom layer, a cell is in the sky when nothing solid is below it or when
			// the brick below is itself a sky brick.
			if (startY != minY)
			{
				for (var x = startX; x < endX; x++)
				for (var z = startZ; z < endZ; z++)
				{
					var tempWorldInfo = world[x, startY, z];
					if (tempWorldInfo != null)
						if (tempWorldInfo.state == WorldStateT.ESurface || tempWorldInfo.state == WorldStateT.Surface)
						{
							var tempWorldInfo2 = world[x, startY - 1, z];
							var tempBrickInfo = brickWorld[x, startY - 1, z];

							// The default score of 10 exceeds any found distance, which is at most
							// 8, so cells with no support in range rank first.
							var minMagnitude = 10f;
							var isConnectedToMid = false;
							// Below means the same x and z in the previous layer, through both the
							// voxel grid and the bricks already placed there.
							if ((tempWorldInfo2 == null || tempWorldInfo2.state != WorldStateT.ESurface &&
								    tempWorldInfo2.state != WorldStateT.Surface) ||
							    tempBrickInfo != null && tempBrickInfo.isInTheSky)
							{
								if (tempBrickInfo != null && tempBrickInfo.isInTheSky)
									isConnectedToMid = true;
								for (var i = 0; i < checkPosOffsetList.Count; i++)
								{
									var checkX = x + checkPosOffsetList[i].x;
									var checkZ = z + checkPosOffsetList[i].y;
									if (checkX >= 0 && checkX < world.GetLength(0) && checkZ >= 0 &&
									    checkZ < world.GetLength(2))
									{
										tempWorldInfo2 = world[checkX, startY - 1, checkZ];
										tempBrickInfo = brickWorld[checkX, startY - 1, checkZ];
										if (tempBrickInfo != null && tempBrickInfo.isInTheSky && !isConnectedToMid)
											isConnectedToMid = true;
										if (tempWorldInfo2 != null)
											if (tempWorldInfo2.state == WorldStateT.ESurface ||
											    tempWorldInfo2.state == WorldStateT.Surface)
												if (tempBrickInfo == null || !tempBrickInfo.isInTheSky)
												{
													minMagnitude = checkPosOffsetList[i].magnitude;
													break;
												}
									}
								}

								// Resting on or beside a sky brick below raises the score by 2,
								// which moves the cell earlier in the order.
								if (isConnectedToMid) minMagnitude += 2;

								surfaceInTheSkyDic.Add(WorkInfo.EncodePos(x, z), minMagnitude);
							}
						}
				}
			}
			else if (startY < world.GetLength(1) - 1)
			{
				// On the bottom layer the test looks upward instead: a cell counts when nothing
				// solid sits above it, scored by the distance to the nearest solid cell above.
				for (var x = startX; x < endX; x++)
				for (var z = startZ; z < endZ; z++)
				{
					var tempWorldInfo = world[x, startY, z];
					if (tempWorldInfo != null)
						if (tempWorldInfo.state == WorldStateT.ESurface || tempWorldInfo.state == WorldStateT.Surface)
						{
							var tempWorldInfo2 = world[x, startY + 1, z];
							if (tempWorldInfo2 == null || tempWorldInfo2.state != WorldStateT.ESurface &&
							    tempWorldInfo2.state != WorldStateT.Surface)
							{
								var minMagnitude = 10f;
								if (tempWorldInfo2 == null || tempWorldInfo2.state != WorldStateT.ESurface &&
								    tempWorldInfo2.state != WorldStateT.Surface)
								{
									for (var i = 0; i < checkPosOffsetList.Count; i++)
									{
										var checkX = x + checkPosOffsetList[i].x;
										var checkZ = z + checkPosOffsetList[i].y;
										if (checkX >= 0 && checkX < world.GetLength(0) && checkZ >= 0 &&
										    checkZ < world.GetLength(2))
										{
											tempWorldInfo2 = world[checkX, startY + 1, checkZ];
											if (tempWorldInfo2 != null)
												if (tempWorldInfo2.state == WorldStateT.ESurface ||
												    tempWorldInfo2.state == WorldStateT.Surface)
												{
													minMagnitude = checkPosOffsetList[i].magnitude;
													break;
												}
										}
									}

									surfaceInTheSkyDic.Add(WorkInfo.EncodePos(x, z), minMagnitude);
								}
							}
						}
				}
			}

			// Highest score first: the least supported cells are placed while the most choices are
			// still open.
			surfaceInTheSkyList = new List<int>(surfaceInTheSkyDic.Keys);
			surfaceInTheSkyList.Sort((x, y) =>
			{
				var sqr = surfaceInTheSkyDic[x] - surfaceInTheSkyDic[y];
				if (sqr > 0)
					return -1;
				if (sqr < 0)
					return 1;
				return 0;
			});
		}

		GetSurfaceInTheSkyDic();
		// With no sky cells, the empty result is returned at once.
		var retVal = surfaceInTheSkyList.Count != 0;
		if (!retVal) return retVal;
		Dictionary<int, BrickInfo> tempResult;
		var twoBrickList = new List<int>();
		// Batch size shrinks as more sizes are enabled: 11 candidates give batches of 6, and only
		// the 1x1 gives 16. This bounds the exhaustive search per batch.
		var candidateSurfaceInTheSkyListCount = 17 - candidateBrickInfoList.Count;
		// The last batch-size cells are held back for the final batch. With 20 cells and batch
		// size 6, indices 0 to 5 and 6 to 11 form full batches here, 12 and 13 form the leftover
		// batch below, and 14 to 19 come last.
		for (var i = 0; i < surfaceInTheSkyList.Count - candidateSurfaceInTheSkyListCount; i++)
		{
			twoBrickList.Add(surfaceInTheSkyList[i]);
			if (twoBrickList.Count >= candidateSurfaceInTheSkyListCount)
			{
				if (getBrickWorldForBricksInSky(out tempResult, candidateBrickInfoList, world, brickWorld, result, startX,
					startY, startZ, minY, sizeX, sizeZ, twoBrickList))
					result = tempResult;
				else
					retVal = false;
				twoBrickList.Clear();
			}
		}

		// Leftover cells that did not fill a whole batch.
		if (twoBrickList.Count != 0)
		{
			if (getBrickWorldForBricksInSky(out tempResult, candidateBrickInfoList, world, brickWorld, result, startX,
				startY, startZ, minY, sizeX, sizeZ, twoBrickList))
				result = tempResult;
			else
				retVal = false;
			twoBrickList.Clear();
		}

		// Final batch: the lowest-scored cells.
		for (var i = Mathf.Max(surfaceInTheSkyList.Count - candidateSurfaceInTheSkyListCount, 0);
		     i < surfaceInTheSkyList.Count;
		     i++) twoBrickList.Add(surfaceInTheSkyList[i]);

		if (twoBrickList.Count != 0)
		{
			if (getBrickWorldForBricksInSky(out tempResult, candidateBrickInfoList, world, brickWorld, result, startX,
				startY, startZ, minY, sizeX, sizeZ, twoBrickList))
				result = tempResult;
			else
				retVal = false;
			twoBrickList.Clear();
		}

		// Cells no batch covered, including those where no sky candidate fits, get a 1x1 sky
		// brick, so every sky cell ends up occupied.
		for (var i = 0; i < surfaceInTheSkyList.Count; i++)
		{
			BrickInfo tempInfo;
			if (!result.TryGetValue(surfaceInTheSkyList[i], out tempInfo))
			{
				int x, z;
				WorkInfo.DecodePos(surfaceInTheSkyList[i], out x, out z);
				tempInfo = new BrickInfo("3005.dat", 1, 1);
				tempInfo.isInTheSky = true;
				tempInfo.posX = x;
				tempInfo.posY = startY;
				tempInfo.posZ = z;
				tempInfo.PosesPosList.Add(new Vector3Int(x, startY, z));
				result.Add(surfaceInTheSkyList[i], tempInfo);
			}
		}

		return retVal;
	}

	/// <summary>
	/// Depth-first search that covers every cell in surfaceInTheSkyList with sky candidates,
	/// building on parentBrickWorld. It returns true with the first complete map found, or false
	/// with an empty map when every branch dies. Each stack entry holds a map and the index of the
	/// next cell to cover.
	/// </summary>
	private bool getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> result,
		List<BrickInfo> candidateBrickInfoList, WorldInfo[,,] world, BrickInfo[,,] brickWorld,
		Dictionary<int, BrickInfo> parentBrickWorld, int startX, int startY,
		int startZ, int minY, int sizeX, int sizeZ, List<int> surfaceInTheSkyList)
	{
		// Entries without a child list still need their next cell chosen; entries with one hold
		// the remaining placements to try there.
		var pushStack = new Stack<WorkInfo>();
		if (parentBrickWorld == null) parentBrickWorld = new Dictionary<int, BrickInfo>();
		var victimList = new List<int>();
		var victimListSizeX = 0;
		var victimListSizeY = 0;
		// Cells where no sky candidate fits at all are dropped up front, which stops them from
		// killing every branch. RemoveAll changes the caller's list in place.
		for (var i = 0; i < surfaceInTheSkyList.Count; i++)
		{
			WorkInfo.DecodePos(surfaceInTheSkyList[i], out victimListSizeX, out victimListSizeY);
			var tempCandidateBrickInfoList = getCandidateBrickListForSky(candidateBrickInfoList, world, brickWorld,
				parentBrickWorld, victimListSizeX, startY, victimListSizeY, minY);
			if (tempCandidateBrickInfoList == null || tempCandidateBrickInfoList.Count == 0)
				victimList.Add(surfaceInTheSkyList[i]);
		}

		surfaceInTheSkyList.RemoveAll(item => victimList.Contains(item));

		// The search starts at list index 0 from the parent map.
		if (surfaceInTheSkyList.Count != 0) pushStack.Push(new WorkInfo(parentBrickWorld, 0, 0, 1));

		while (pushStack.Count != 0)
		{
			var popWork = pushStack.Pop();
			victimListSizeY = victimListSizeX = 0;
			var startPos = popWork.StartPos;
			parentBrickWorld = popWork.BrickWorld;
			// Skips forward past cells already covered by this branch's map or by brickWorld, to
			// the next surface cell still needing a brick.
			if (popWork.childBrickInfoList == null)
			{
				for (; startPos < surfaceInTheSkyList.Count; startPos++)
				{
					WorkInfo.DecodePos(surfaceInTheSkyList[startPos], out victimListSizeX, out victimListSizeY);
					var tempWorldInfo = world[victimListSizeX, startY, victimListSizeY];
					if (tempWorldInfo != null)
						if (!parentBrickWorld.ContainsKey(WorkInfo.EncodePos(victimListSizeX, victimListSizeY)))
							if (brickWorld[victimListSizeX, startY, victimListSizeY] == null)
								if (tempWorldInfo.state == WorldStateT.ESurface ||
								    tempWorldInfo.state == WorldStateT.Surface)
									break;
				}

				// No uncovered cell remains, so this branch is a full solution and is returned
				// without trying the alternatives.
				if (startPos >= surfaceInTheSkyList.Count)
				{
					result = parentBrickWorld;
					return true;
				}

				var tempCandidateBrickInfoList = getCandidateBrickListForSky(candidateBrickInfoList,
					world, brickWorld,
					parentBrickWorld, victimListSizeX, startY, victimListSizeY, minY);

				// With no fitting candidate, the entry is not pushed back, so this branch ends.
				if (tempCandidateBrickInfoList != null && tempCandidateBrickInfoList.Count != 0)
				{
					popWork.childBrickInfoList = tempCandidateBrickInfoList;
					pushStack.Push(popWork);
				}
			}
			else
			{
				// The entry goes back under the new child while alternatives remain, which gives
				// backtracking in the LIFO stack: the chosen placement is explored first.
				if (popWork.childBrickInfoList.Count > 1) pushStack.Push(popWork);

				var choiceBrickInfo = popWork.childBrickInfoList[0];
				popWork.childBrickInfoList.RemoveAt(0);
				var tempBrickWorldDic =
					new Dictionary<int, BrickInfo>(parentBrickWorld);
				foreach (var posIt in choiceBrickInfo.PosesPosList)
					tempBrickWorldDic[WorkInfo.EncodePos(posIt.x, posIt.z)] = choiceBrickInfo;

				// Each choice works on a copied map, so sibling branches never see each other's
				// bricks.
				pushStack.Push(new WorkInfo(tempBrickWorldDic, startPos + 1,
					popWork.TotalWall + choiceBrickInfo.NumOfWall, popWork.Depth + 1));
			}
		}

		// Every branch failed.
		result = new Dictionary<int, BrickInfo>();
		return false;
	}

	/// <summary>
	/// Fills one row or column of a layer, where one of sizeX and sizeZ is 1, with single-width
	/// candidates. It extends parentBrickWorld by depth-first search until a branch leaves no free
	/// surface cell in the strip. Without a complete fill, or with no free cell at all, the input
	/// map is returned unchanged.
	/// </summary>
	private bool getBrickWorldForLines(out Dictionary<int, BrickInfo> result,
		List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet,
		WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld,
		int startX, int startY, int startZ, int minY, int sizeX, int sizeZ)
	{
		var endX = startX + sizeX;
		var endZ = startZ + sizeZ;
		var pushStack = new Stack<WorkInfo>();

		var minNumOfNotOccupiedBricks = int.MaxValue;
		var minNumOfAdhesionBrick = -1;
		if (parentBrickWorld == null) parentBrickWorld = new Dictionary<int, BrickInfo>();
		// Even layers lay bricks along x and odd layers along z. The backward flag uses the same
		// 4-layer pattern as mergeBricks.
		var isRowBase = startY % 2 == 0;
		var isSlitherBrick = false;
		if (isRowBase)
			isSlitherBrick = startY % 4 != 0;
		else
			isSlitherBrick = (startY - 1) % 4 != 0;

		// Default result when no branch completes.
		result = parentBrickWorld;

		var findStartPoint = false;
		// Finds the first free surface cell in the strip. startX and startZ are moved to it, and
		// the later edge-case bounds use these new values.
		for (var x = startX; x < endX; x++)
		{
			for (var z = startZ; z < endZ; z++)
			{
				var tempWorldInfo = world[x, startY, z];
				if (tempWorldInfo != null)
					if (!parentBrickWorld.ContainsKey(WorkInfo.EncodePos(x, z)))
						if (brickWorld[x, startY, z] == null)
							if (tempWorldInfo.state == WorldStateT.ESurface ||
							    tempWorldInfo.state == WorldStateT.Surface)
							{
								startX = x;
								startZ = z;
								findStartPoint = true;
								break;
							}
			}

			if (findStartPoint)
				break;
		}

		// Nothing left to place in this strip: true, with the input map.
		if (!findStartPoint) return true;
		pushStack.Push(new WorkInfo(parentBrickWorld, startX, startZ, 0, 1));
		var retVal = true;

		// Entries without a child list look for the next free cell and its candidates; entries
		// with a list expand one placement.
		while (pushStack.Count != 0)
		{
			var popWork = pushStack.Pop();
			var isNextCandidateExist = false;
			var popStartX = 0;
			var popStartZ = 0;
			popWork.GetStartPos(out popStartX, out popStartZ);
			parentBrickWorld = popWork.BrickWorld;
			// Scans from the entry's start position for the next free surface cell.
			if (popWork.childBrickInfoList == null)
			{
				for (var x = popStartX; x < endX; x++)
				{
					for (var z = popStartZ; z < endZ; z++)
					{
						int checkPosX = x, checkPosZ = z;
						// Backward layers read the strip from its far end: at x = popStartX the
						// checked cell is endX - 1.
						if (isSlitherBrick)
						{
							checkPosX = popStartX + (endX - x) - 1;
							checkPosZ = popStartZ + (endZ - z) - 1;
						}

						var tempWorldInfo = world[checkPosX, startY, checkPosZ];
						if (tempWorldInfo != null)
							if (!parentBrickWorld.ContainsKey(WorkInfo.EncodePos(checkPosX, checkPosZ)))
								if (brickWorld[checkPosX, startY, checkPosZ] == null)
									if (tempWorldInfo.state == WorldStateT.ESurface ||
									    tempWorldInfo.state == WorldStateT.Surface)
									{
										// basic brick을 놓아볼 수 있다.
										var tempCandidateBrickInfoList = getCandidateBrickList(candidateBrickInfoList,
											candidateBrickInfoSet, world,
											brickWorld,
											parentBrickWorld, checkPosX, startY, checkPosZ, minY);
										// On backward layers the entry restarts from the strip
										// start, since the mirrored scan cannot resume at a
										// mirrored position.
										isNextCandidateExist = true;
										if (isSlitherBrick)
											popWork.StartPos = WorkInfo.EncodePos(startX, startZ);
										else
											popWork.StartPos = WorkInfo.EncodePos(x, z);
										popWork.childBrickInfoList = tempCandidateBrickInfoList;

										// A cell with no fitting candidate ends this branch,
										// because the entry is not pushed back.
										if (tempCandidateBrickInfoList == null || tempCandidateBrickInfoList.Count == 0)
											break;
										pushStack.Push(popWork);
										break;
									}
					}

					if (isNextCandidateExist) break;
					popStartZ = startZ;
				}
				// basic brick을 놓아볼 수 있는 위치가 없는거임. 뒤로 돌아가야함.
				if (isNextCandidateExist) continue;
				// Edge case
				if (!isNextCandidateExist && parentBrickWorld.Count != 0)
				{
					// Every surface cell in the strip is covered, which is the first complete
					// fill.
					retVal = true;
					if (startY > minY)
					{
						// Breadth-first walk from one placed brick through vertical contacts: a
						// cell in an earlier layer looks up into brickWorld, or into this map when
						// the layer above is the current one, and every cell looks down into
						// brickWorld.
						var adhesionBrickSet = new HashSet<BrickInfo>();
						var queue = new Queue<BrickInfo>();
						foreach (var visitedBrickInfo in parentBrickWorld)
						{
							queue.Enqueue(visitedBrickInfo.Value);
							adhesionBrickSet.Add(visitedBrickInfo.Value);
							break;
						}

						while (queue.Count != 0)
						{
							var tempBrickInfo = queue.Dequeue();
							for (var i = 0; i < tempBrickInfo.PosesPosList.Count; i++)
							{
								var pos = tempBrickInfo.PosesPosList[i];
								BrickInfo newBrickInfo = null;
								// Upper position
								if (pos.y != startY)
								{
									if (pos.y + 1 == startY)
										parentBrickWorld.TryGetValue(WorkInfo.EncodePos(pos.x, pos.z),
											out newBrickInfo);
									else
										newBrickInfo = brickWorld[pos.x, pos.y + 1, pos.z];

									if (newBrickInfo != null)
										if (!adhesionBrickSet.Contains(newBrickInfo))
										{
											queue.Enqueue(newBrickInfo);
											adhesionBrickSet.Add(newBrickInfo);
										}
								}

								// Under position
								if (pos.y > minY)
								{
									newBrickInfo = brickWorld[pos.x, pos.y - 1, pos.z];
									if (newBrickInfo != null)
										if (!adhesionBrickSet.Contains(newBrickInfo))
										{
											queue.Enqueue(newBrickInfo);
											adhesionBrickSet.Add(newBrickInfo);
										}
								}
							}
						}

						// Distinct bricks in this strip's map.
						var outsideAdhesionBrickSet = new HashSet<BrickInfo>();
						foreach (var visitedBrickInfo in parentBrickWorld)
							outsideAdhesionBrickSet.Add(visitedBrickInfo.Value);
						var movedAdhesionBrickSetCount = outsideAdhesionBrickSet.Count;
						// Computed once per call: distinct bricks in the earlier layers within the
						// strip bounds, plus bricks in the current layer one row or column before
						// the strip.
						if (minNumOfAdhesionBrick == -1)
						{
							outsideAdhesionBrickSet.Clear();
							for (var y = minY; y < startY; y++)
							for (var x = startX; x < endX; x++)
							for (var z = startZ; z < endZ; z++)
							{
								var tempBrickInfo = brickWorld[x, y, z];
								if (tempBrickInfo != null)
									outsideAdhesionBrickSet.Add(tempBrickInfo);
							}

							if (startY % 2 == 0)
							{
								if (startZ > 0)
									for (var x = startX; x < endX; x++)
									for (var z = startZ - 1; z < endZ; z++)
									{
										var tempBrickInfo = brickWorld[x, startY, z];
										if (tempBrickInfo != null)
											outsideAdhesionBrickSet.Add(tempBrickInfo);
									}
							}
							else
							{
								if (startX > 0)
									for (var x = startX - 1; x < endX; x++)
									for (var z = startZ; z < endZ; z++)
									{
										var tempBrickInfo = brickWorld[x, startY, z];
										if (tempBrickInfo != null)
											outsideAdhesionBrickSet.Add(tempBrickInfo);
									}
							}

							minNumOfAdhesionBrick = outsideAdhesionBrickSet.Count;
						}

						// retVal turns false when the number of bricks reached by the walk differs
						// from the bricks counted in this strip plus those below and beside it.
						if (minNumOfAdhesionBrick + movedAdhesionBrickSetCount != adhesionBrickSet.Count)
							retVal = false;

						// Choose fewest adhesion number
						if (minNumOfNotOccupiedBricks >
						    minNumOfAdhesionBrick + movedAdhesionBrickSetCount - adhesionBrickSet.Count)
						{
							result = parentBrickWorld;
							minNumOfNotOccupiedBricks = minNumOfAdhesionBrick + movedAdhesionBrickSetCount -
							                            adhesionBrickSet.Count;
						}
					}

					// The first complete fill becomes the result and the search stops.
					result = parentBrickWorld;
					break;
				}
			}
			else
			{
				// Same backtracking as the sky search: keep remaining alternatives, then try the
				// first candidate on a copied map.
				if (popWork.childBrickInfoList.Count > 1) pushStack.Push(popWork);

				var choiceBrickInfo = popWork.childBrickInfoList[0];
				popWork.childBrickInfoList.RemoveAt(0);
				var tempBrickWorldDic =
					new Dictionary<int, BrickInfo>(parentBrickWorld);
				foreach (var posIt in choiceBrickInfo.PosesPosList)
					tempBrickWorldDic[WorkInfo.EncodePos(posIt.x, posIt.z)] = choiceBrickInfo;

				// The child restarts from the same position; cells now in the map are skipped by
				// the scan.
				pushStack.Push(new WorkInfo(tempBrickWorldDic, popStartX, popStartZ,
					popWork.TotalWall + choiceBrickInfo.NumOfWall, popWork.Depth + 1));
			}
		}

		// Callers use only the out map; this flag reports the connectivity test of the accepted
		// fill.
		return retVal;
	}

	/// <summary>
	/// Packs a size into an int: 4x2 gives (2 &lt;&lt; 5) | 4 = 68. Keys stay distinct while the
	/// length is below 32.
	/// </summary>
	private int getKeyForBrickSize(int sizeX, int sizeY)
	{
		return (sizeY << 5) | sizeX;
	}

	/// <summary>
	/// Lists the placements of each single-width candidate starting at cell (x, y, z), along the
	/// layer's direction, that fit entirely on free surface cells. Bricks touching more distinct
	/// bricks below come first, and ties go to the larger NumOfWall. The search tries them in this
	/// order.
	/// </summary>
	private List<BrickInfo> getCandidateBrickList(List<BrickInfo> candidateBrickInfoList,
		HashSet<int> candidateBrickInfoSet, WorldInfo[,,] world, BrickInfo[,,] brickWorld,
		Dictionary<int, BrickInfo> parentBrickWorld, int x, int y, int z, int minY)
	{
		var returnVal = new List<BrickInfo>();

		var isRowBase = y % 2 == 0;

		var isSlitherBrick = false;
		if (isRowBase)
			isSlitherBrick = y % 4 != 0;
		else
			isSlitherBrick = (y - 1) % 4 != 0;
		foreach (var candidateBrick in candidateBrickInfoList)
		{
			// Only single-width candidates are placed here; 2-wide bricks come only from
			// mergeBricks.
			if (candidateBrick.SizeY == 1)
			{
				if (candidateBrick.SizeX == 1)
				{
					// On the bottom layer, a 1x1 is skipped unless the cell above it is solid and
					// at least one of the two cells above it across the strip is solid. Grid edges
					// count as not solid.
					if (y == minY && y < world.GetLength(1) - 1)
					{
						// Special case
						if (world[x, y + 1, z] == null || world[x, y + 1, z].state != WorldStateT.ESurface &&
						                                  world[x, y + 1, z].state != WorldStateT.Surface)
							continue;

						var freeSurfaceCount = 0;

						if (isRowBase)
						{
							if (z > 0)
							{
								var tempInfo = world[x, y + 1, z - 1];
								if (tempInfo == null || tempInfo.state != WorldStateT.ESurface &&
								    tempInfo.state != WorldStateT.Surface)
									freeSurfaceCount += 1;
							}
							else
							{
								freeSurfaceCount += 1;
							}

							if (z < world.GetLength(2) - 1)
							{
								var tempInfo = world[x, y + 1, z + 1];
								if (tempInfo == null || tempInfo.state != WorldStateT.ESurface &&
								    tempInfo.state != WorldStateT.Surface)
									freeSurfaceCount += 1;
							}
							else
							{
								freeSurfaceCount += 1;
							}
						}
						else
						{
							if (x > 0)
							{
								var tempInfo = world[x - 1, y + 1, z];
								if (tempInfo == null || tempInfo.state != WorldStateT.ESurface &&
								    tempInfo.state != WorldStateT.Surface)
									freeSurfaceCount += 1;
							}
							else
							{
								freeSurfaceCount += 1;
							}

							if (x < world.GetLength(0) - 1)
							{
								var tempInfo = world[x + 1, y + 1, z];
								if (tempInfo == null || tempInfo.state != WorldStateT.ESurface &&
								    tempInfo.state != WorldStateT.Surface)
									freeSurfaceCount += 1;
							}
							else
							{
								freeSurfaceCount += 1;
							}
						}

						if (freeSurfaceCount == 2)
							continue;
					}
				}

				// basic brick이 놓이는 방향에 따라 x Stride, y Stride 지정
				var strideX = 1;
				var strideY = 1;
				// Row layers extend the brick along x by its length, and column layers along z.
				if (isRowBase)
					strideX = candidateBrick.SizeX;
				else
					strideY = candidateBrick.SizeX;

				// 놓으려는 위치에 놓을 수 있나 없나 확인.
				var possible = true;
				var hasMinBrick = false;
				var adhesionBrickSet = new HashSet<BrickInfo>();
				// Each footprint cell must lie in the grid, be a surface cell, and be free in both
				// this branch's map and brickWorld.
				for (var movedAmount = 0; movedAmount < strideY; ++movedAmount)
				{
					for (var stride = 0; stride < strideX; ++stride)
					{
						var checkPosZ = z + movedAmount;
						var checkPosX = x + stride;
						if (isSlitherBrick)
						{
							checkPosZ = z - movedAmount;
							checkPosX = x - stride;
						}

						if (checkPosX >= world.GetLength(0) || checkPosZ >= world.GetLength(2) || checkPosX < 0 ||
						    checkPosZ < 0)
						{
							possible = false;
							break;
						}

						var tempWorldInfo = world[checkPosX, y, checkPosZ];
						if (tempWorldInfo == null || parentBrickWorld.ContainsKey(
							    WorkInfo.EncodePos(checkPosX, checkPosZ)) ||
						    brickWorld[checkPosX, y, checkPosZ] != null || tempWorldInfo.state != WorldStateT.Surface &&
						    tempWorldInfo.state != WorldStateT.ESurface)
						{
							possible = false;
							break;
						}

						// On the bottom layer, a brick must have at least one cell with something
						// solid above it, so that it holds the model up.
						if (!hasMinBrick && y == minY && y < world.GetLength(1) - 1)
						{
							tempWorldInfo = world[checkPosX, y + 1, checkPosZ];
							if (tempWorldInfo != null)
								if (tempWorldInfo.state == WorldStateT.Surface ||
								    tempWorldInfo.state == WorldStateT.ESurface)
									hasMinBrick = true;
						}

						// Distinct bricks directly below the footprint, used to rank candidates by
						// connection.
						if (y > minY)
						{
							var adhesionBrickInfo = brickWorld[checkPosX, y - 1, checkPosZ];
							if (adhesionBrickInfo != null) adhesionBrickSet.Add(adhesionBrickInfo);
						}
					}

					if (!possible) break;
				}

				// The bottom-layer rule is waived when that layer is also the top layer.
				if (possible)
					if (hasMinBrick || y != minY || minY == world.GetLength(1) - 1)
					{
						var newCandidateBrick = candidateBrick.Clone();
						for (var i = 0; i < strideX; ++i)
						for (var j = 0; j < strideY; ++j)
							newCandidateBrick.PosesPosList.Add(new Vector3Int(
								x + i * (isSlitherBrick ? -1 : 1),
								y,
								z + j * (isSlitherBrick ? -1 : 1)));
						// Centre of the footprint: length 4 starting at x = 3 on a forward row
						// gives 3 + 1.5 = 4.5, covering cells 3 to 6.
						newCandidateBrick.posX =
							x + (strideX - 1) / 2f * (isSlitherBrick ? -1 : 1);
						newCandidateBrick.posZ =
							z + (strideY - 1) / 2f * (isSlitherBrick ? -1 : 1);
						// Rotation follows the layer direction: 0 on row layers and 90 on column
						// layers.
						newCandidateBrick.Rotation = isRowBase ? 0 : 90;

						newCandidateBrick.numOfConnectedBricks = adhesionBrickSet.Count;
						returnVal.Add(newCandidateBrick);
					}
			}
		}

		// Most connected bricks below first; ties go to the larger NumOfWall.
		returnVal.Sort((a, b) =>
		{
			if (a.numOfConnectedBricks == b.numOfConnectedBricks)
				return b.NumOfWall - a.NumOfWall;
			return b.numOfConnectedBricks - a.numOfConnectedBricks;
		});
		return returnVal;
	}

	/// <summary>
	/// Lists placements at (x, z) for bricks longer than one stud and one stud wide, in four
	/// orientations: +x, +z, -x and -z. A placement needs every checked cell to be a free surface
	/// cell and at least one cell supported from the layer below, or from the layer above on the
	/// bottom layer.
	/// </summary>
	private List<BrickInfo> getCandidateBrickListForSky(List<BrickInfo> candidateBrickInfoList,
		WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld, int x, int y,
		int z, int minY)
	{
		var isRowBase = y % 2 == 0;
		var returnVal = new List<BrickInfo>();
		// 1x1 and 2-wide bricks are never offered here; sky cells they would cover get a 1x1
		// afterwards.
		foreach (var candidateBrick in candidateBrickInfoList)
			if (candidateBrick.SizeX != 1 && candidateBrick.SizeY == 1)
				for (var i = 0; i < 4; i++)
				{
					var retVal = true;
					var adhesionCount = 0;

					var x_Range = 0;
					var y_Range = 0;
					var x_Type = 1;
					var z_Type = 1;

					// Cases 1 and 3 swap the footprint axes and turn the brick by 90 degrees;
					// cases 2 and 3 grow the footprint in the negative direction.
					switch (i)
					{
						case 0:
							// Normal Type
							x_Range = candidateBrick.SizeX;
							y_Range = candidateBrick.SizeY;
							break;
						case 1:
							// Rotation Type
							x_Range = candidateBrick.SizeY;
							y_Range = candidateBrick.SizeX;
							break;
						case 2:
							// Reverse Type
							x_Range = candidateBrick.SizeX;
							y_Range = candidateBrick.SizeY;
							x_Type = -1;
							break;
						case 3:
							// Rotation Reverse Type
							x_Range = candidateBrick.SizeY;
							y_Range = candidateBrick.SizeX;
							z_Type = -1;
							break;
					}

					for (var j = 0; j < y_Range; j++)
					{
						for (var k = 0; k < x_Range; k++)
						{
							// For a brick flagged IsCorner, the far corner cell of its footprint
							// is not checked.
							if (candidateBrick.IsCorner)
								if (j == y_Range - 1 && k == x_Range - 1)
									continue;
							var checkPosX = x + k * x_Type;
							var checkPosZ = z + j * z_Type;
							if (checkPosX >= world.GetLength(0) || checkPosX < 0 || checkPosZ >= world.GetLength(2) ||
							    checkPosZ < 0)
							{
								retVal = false;
								break;
							}

							var tempWorldInfo = world[checkPosX, y, checkPosZ];
							if (tempWorldInfo == null || parentBrickWorld.ContainsKey(
								    WorkInfo.EncodePos(checkPosX, checkPosZ)) ||
							    brickWorld[checkPosX, y, checkPosZ] != null || tempWorldInfo.state !=
							    WorldStateT.Surface && tempWorldInfo.state != WorldStateT.ESurface)
							{
								retVal = false;
								break;
							}

							// Support is looked for above on the bottom layer and below on every
							// other layer.
							if (y == minY)
								tempWorldInfo = world[checkPosX, y + 1, checkPosZ];
							else
								tempWorldInfo = world[checkPosX, y - 1, checkPosZ];

							if (tempWorldInfo != null)
								if (tempWorldInfo.state == WorldStateT.Surface || tempWorldInfo.state == WorldStateT.ESurface)
								adhesionCount++;
						}

						if (!retVal)
							break;
					}

					// Placements with no supported cell at all are discarded.
					if (retVal)
						if (adhesionCount > 0)
						{
							var newCandidateBrick = candidateBrick.Clone();
							for (var k = 0; k < x_Range; k++)
							for (var j = 0; j < y_Range; j++)
								newCandidateBrick.PosesPosList.Add(new Vector3Int(
									x + k * x_Type,
									y,
									z + j * z_Type));

							// Centre along each axis: length 4 growing in -x from x = 10 gives 10
							// - 1.5 = 8.5.
							newCandidateBrick.posX = x + (x_Range - 1) / 2f * x_Type;
							newCandidateBrick.posZ = z + (y_Range - 1) / 2f * z_Type;

							newCandidateBrick.Rotation = i switch
							{
								1 or 3 => 90,
								_ => 0
							};
							// Offset by 3: three supported cells score 0, two score -1, and five
							// score 2.
							newCandidateBrick.numOfConnectedBricks = adhesionCount - 3;

							returnVal.Add(newCandidateBrick);
						}
				}

		// Placements with a negative score sort by score descending. When both scores are 0 or
		// above, placements with the same IsRotated value go in ascending score, and others are
		// ordered by Rotation: ascending on even layers, descending on odd layers.
		returnVal.Sort((a, b) =>
		{
			if (a.numOfConnectedBricks >= 0 && b.numOfConnectedBricks >= 0)
			{
				if (a.IsRotated == b.IsRotated)
					return a.numOfConnectedBricks - b.numOfConnectedBricks;
				return isRowBase ? a.Rotation - b.Rotation : -(a.Rotation - b.Rotation);
			}

			return -(a.numOfConnectedBricks - b.numOfConnectedBricks);
		});
		return returnVal;
	}
}
