/*
 * Sizes and places a ground plate mesh so it encloses the visible parts of the loaded model, or so
 * it matches a manual stud size from the base plate preferences. File, part, drag, preference and
 * transform events only raise a dirty flag. Update runs one recompute per frame while the flag is
 * set, and waits while a part is being edited or a move or rotation drag is active. The recompute
 * builds grid-snapped bounds and sets the transform and the texture tiling. It also publishes the
 * plate height through a static field and the plate rectangle through BasePlateInfo. Start
 * subscribes through the services that Init stores, so it needs them to be set first.
 */
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.ActionPalette;
using Script.UI_Script.MoveTool;
using Script.UI_Script.RotationTool;
using Studio.Application.Preferences;
using Studio.Application.Signals.FileState;
using Studio.PreferencesFramework;
using Studio.Connectivity;
using Studio.Application.RuntimeInfo;
using UnityEngine;
using Zenject;

public class Ground : MonoBehaviour
{
 /// <summary>
 /// Shared ground height. The auto-sized path sets it to the top of the highest part not being
 /// dragged, snapped to the grid, or to 0 when auto elevation is off. The manual path keeps
 /// whatever value it last had.
 /// </summary>
 public static int GroundYForDraggingBrick;
 private MeshRenderer _meshRenderer;
 /// <summary>
 /// Dirty flag. Every subscribed handler sets it, and only Update clears it, so many events in one
 /// frame cause a single recompute.
 /// </summary>
 private bool mNeedUpdate;
 
 private readonly BasePlateInfo _basePlateInfo = new BasePlateInfo();
 
 private BelleMex _belleMex;
 private GameWorld _gameWorld;
 private ILoadedFileService _loadedFileService;
 private SubModelEditingManager _submodelEditingManager;
 private IBasePlatePreferences _basePlatePreferences;
 private IActionPaletteService _actionPaletteService;
 private SignalBus _signalBus;
 private FlexibleBrickManager _flexibleBrickManager;
 private ViewportsManager _viewportsManager;

 public BasePlateInfo BasePlateInfo => _basePlateInfo;

 /// <summary>
 /// OnDestroy removes every subscription made here, so a handler added here also needs its removal
 /// added there.
 /// </summary>
 private void initEventHandler()
 {
  _signalBus.Subscribe<FileFullyLoadedSignal>(HandleSetNeedUpdate);
  
  _signalBus.Subscribe<PartAddedSignal>(HandleSetNeedUpdate);
  _signalBus.Subscribe<PartRemovedSignal>(HandleSetNeedUpdate);
  
  Preferences.Instance.Appearance.DuplexGround.ValueChanged += OnDuplexGroundChanged;
  
  Preferences.Instance.BelleMexConfig.onChangedGroundElevation += HandleSetNeedUpdate;
  
  SelectionManager.Instance.onPostChangeDraggingState += HandleSetNeedUpdate;
  
  _flexibleBrickManager.Deactivated += HandleSetNeedUpdate;
  
  // The generic handler lets this one method fit each preference's ValueChanged delegate, whatever
  // its value type.
  _basePlatePreferences.IsAutoSized.ValueChanged += BasePlatePreferences_ValueChanged;
  _basePlatePreferences.ManualStudSizeX.ValueChanged += BasePlatePreferences_ValueChanged;
  _basePlatePreferences.ManualStudSizeZ.ValueChanged += BasePlatePreferences_ValueChanged;
  // Hiding only switches the renderer off. It starts no recompute.
  _basePlatePreferences.IsHidden.ValueChanged += BasePlatePreferences_IsHiddenChanged;
  
  _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandleSetNeedUpdate);
 }

 private void Awake()
 {
  _meshRenderer = GetComponent<MeshRenderer>();

 }

 void Start()
 {
  gameObject.layer = LayerMask.NameToLayer("GameWorld");

  initEventHandler();
  
  // ValueChanged fires only on later changes, so the current values are applied once here. Neither
  // handler reads the old-value argument.
  OnDuplexGroundChanged(false, Preferences.Instance.Appearance.DuplexGround.Value);
  BasePlatePreferences_IsHiddenChanged(false, _basePlatePreferences.IsHidden.Value);
 }

 private void OnDestroy()
 {
  _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleSetNeedUpdate);
  
  _signalBus.TryUnsubscribe<PartAddedSignal>(HandleSetNeedUpdate);
  _signalBus.TryUnsubscribe<PartRemovedSignal>(HandleSetNeedUpdate);
  
  Preferences.Instance.Appearance.DuplexGround.ValueChanged -= OnDuplexGroundChanged;
  
  Preferences.Instance.BelleMexConfig.onChangedGroundElevation -= HandleSetNeedUpdate;
  
  SelectionManager.Instance.onPostChangeDraggingState -= HandleSetNeedUpdate;
  
  _flexibleBrickManager.Deactivated -= HandleSetNeedUpdate;
  
  _basePlatePreferences.IsAutoSized.ValueChanged -= BasePlatePreferences_ValueChanged;
  _basePlatePreferences.ManualStudSizeX.ValueChanged -= BasePlatePreferences_ValueChanged;
  _basePlatePreferences.ManualStudSizeZ.ValueChanged -= BasePlatePreferences_ValueChanged;
  _basePlatePreferences.IsHidden.ValueChanged -= BasePlatePreferences_IsHiddenChanged;
  
  _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandleSetNeedUpdate);
 }

 private void OnDuplexGroundChanged(bool oldValue, bool newValue)
 {
  // Duplex on sets _CULL to 0, which is CullMode.Off, so both faces draw. Off culls front faces.
  _meshRenderer.material.SetInt("_CULL", newValue ? 0 : (int) UnityEngine.Rendering.CullMode.Front);
 }

 private void BasePlatePreferences_IsHiddenChanged(bool oldValue, bool newValue)
 {
  _meshRenderer.enabled = !newValue; 
 }

 private void BasePlatePreferences_ValueChanged<T>(T oldValue, T newValue)
 {
  mNeedUpdate = true;
 }

 private void HandleSetNeedUpdate()
 {
  mNeedUpdate = true;
 }

 private void Update()
 {
  // While a part is being edited the flag stays set, so the recompute happens once editing ends.
  if (mNeedUpdate && !_submodelEditingManager.IsEditingPart)
  {
   // Returning before the flag is cleared defers the recompute until the drag finishes, so the
   // plate does not move mid-drag.
   if (_actionPaletteService.IsRotationToolActive && RotationTool.IsOnDragging)
    {
    return;
    }
    if (_actionPaletteService.IsMoveToolActive && MoveTool.IsOnDragging)
    {
      return;
    }
   
   // With the camera above y 0, the plate keeps its current height. At or below 0, it is lifted to
   // GroundYForDraggingBrick + 0.1.
   OnNeedUpdate(_viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform.position.y > 0);
   mNeedUpdate = false;
  }
 }

 private void OnNeedUpdate(bool ignoreGroundElevation = false)
 {
  Vector3  boundsMin = Vector3.zero;
  Vector3 boundsMax = Vector3.zero;

  Vector3 boundsSizeForMesh;
  Vector3 boundsCenterForMesh;
  Vector3 boundsSize;

  // Without a loaded file, the method returns and leaves the transform, the tiling and
  // BasePlateInfo unchanged.
  if (_basePlatePreferences.IsAutoSized.Value)
  {
   if (_loadedFileService.LoadedFile == null)
   {
    return;
   }

   var first = true;
   // float.MinValue marks that no height has been seen yet, and it is reset to 0 further down.
   var maxLDrawPartHeight = float.MinValue;
   
   var isDragging = false;
   foreach (var childLDrawPart in _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList)
   {
    if (!childLDrawPart.IsHided)
    {
     // Selected parts being dragged still widen the bounds but do not raise the height, so the
     // ground does not rise under a dragged brick.
     isDragging = SelectionManager.Instance.IsOnDraggingBrick && childLDrawPart.IsSelected;
    
     var partBounds = childLDrawPart.GetBoundsVertices();
     if (partBounds != null)
     {
      // Reads eight corner vertices, so GetBoundsVertices must return at least eight points.
      for (var j = 0; j < 8; j++)
      {
       // Corner 0 of the first counted part seeds both min and max, and the later corners are then
       // compared against it.
       if (first)
       {
        boundsMin = partBounds[0];
        boundsMax = partBounds[0];
        
        if (!isDragging)
        {            
         maxLDrawPartHeight = partBounds[0].y;
        }
        first = false;
       }
       else
       {
        if (partBounds[j].x < boundsMin.x)
        {
         boundsMin.x = partBounds[j].x;
        }
        if (partBounds[j].y < boundsMin.y)
        {
         boundsMin.y = partBounds[j].y;
        }
        if (partBounds[j].z < boundsMin.z)
        {
         boundsMin.z = partBounds[j].z;
        }

        if (partBounds[j].x > boundsMax.x)
        {
         boundsMax.x = partBounds[j].x;
        }
        if (partBounds[j].y > boundsMax.y)
        {
         boundsMax.y = partBounds[j].y;
        }
        if (partBounds[j].z > boundsMax.z)
        {
         boundsMax.z = partBounds[j].z;
        }

        if (!isDragging && partBounds[j].y > maxLDrawPartHeight)
        {
         maxLDrawPartHeight = partBounds[j].y;
        }
       }
      }
     }
    }
   }
   
   if (maxLDrawPartHeight == float.MinValue) maxLDrawPartHeight = 0;
   // Pads the bounds so they always reach at least ±5 GridE units from the origin in X and Z. For
   // example, a part spanning x 10 to 30 gives min.x = -range and max.x = max(30, range).
   var groundEndEndRange = GridType.GridE.UnitValueXZ() * 5;
   if (boundsMin.x > -groundEndEndRange) boundsMin.x = -groundEndEndRange;
   if (boundsMin.z > -groundEndEndRange) boundsMin.z = -groundEndEndRange;
   if (boundsMax.x < groundEndEndRange) boundsMax.x = groundEndEndRange;
   if (boundsMax.z < groundEndEndRange) boundsMax.z = groundEndEndRange;
   
   // Rounds to the PaletteBrick height unit, then ceils to the MiniPlate unit.
   GroundYForDraggingBrick = GridType.MiniPlate.CeilToGridUnitY(GridType.PaletteBrick.RoundToGridUnitY(maxLDrawPartHeight));
   
   if (!Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation)
   {
    GroundYForDraggingBrick = 0;
   }
  
   // Floors the minimum and ceils the maximum, so snapping to the BaseBrick grid only ever grows
   // the box.
   boundsMin = GridType.BaseBrick.FloorToGridUnit(boundsMin);
   boundsMax = GridType.BaseBrick.CeilToGridUnit(boundsMax);

   boundsMax.y = boundsMin.y = 0;

   // Vector3 is a struct, so these are copies. boundsSizeForMesh holds the minimum corner and
   // boundsCenterForMesh the maximum, and both X and Z become counts of BaseBrick units.
   boundsSizeForMesh = boundsMin * 1f;
   boundsCenterForMesh = boundsMax * 1f;

   boundsSizeForMesh.x /= Studio.Connectivity.GridExtensions.UnitValueXZ(GridType.BaseBrick);
   boundsSizeForMesh.z /= Studio.Connectivity.GridExtensions.UnitValueXZ(GridType.BaseBrick);
   boundsCenterForMesh.x /= Studio.Connectivity.GridExtensions.UnitValueXZ(GridType.BaseBrick);
   boundsCenterForMesh.z /= Studio.Connectivity.GridExtensions.UnitValueXZ(GridType.BaseBrick);
  }
  else
  {
    // The manual plate is centred on the origin, spanning half the stud count times the LDraw unit
    // on each side. GroundYForDraggingBrick is not updated on this path.
    boundsMin = new Vector3(-_basePlatePreferences.ManualStudSizeX.Value /2 * GridType.LDraw.UnitValueXZ(), 0, -_basePlatePreferences.ManualStudSizeZ.Value / 2* GridType.LDraw.UnitValueXZ());
    boundsMax = -boundsMin;

    boundsSizeForMesh = boundsMin * 1f;
    boundsCenterForMesh = boundsMax * 1f;

    boundsSizeForMesh.x /= GridType.BaseBrick.UnitValueXZ();
    boundsSizeForMesh.z /= GridType.BaseBrick.UnitValueXZ();
    boundsCenterForMesh.x /= GridType.BaseBrick.UnitValueXZ();
    boundsCenterForMesh.z /= GridType.BaseBrick.UnitValueXZ();
  }

  // X and Z scale are a tenth of the extent, and Y scale is fixed at 1. For example, a 400-unit
  // width gives scale 40.
  var center = (boundsMin + boundsMax) * (1f / 2f);
  boundsSize = (boundsMax - boundsMin) / 10f;
  boundsSize.y = 1f;
  
  // Keeps the current height by default. Only the elevated case below replaces it.
  center.y = transform.localPosition.y;

  if (!ignoreGroundElevation)
  {
   center.y = GroundYForDraggingBrick + 0.1f;
  }
  
  transform.localPosition = center;
  transform.localScale = boundsSize;
  // Max minus min in BaseBrick units sets the tiling, so the texture repeats once per BaseBrick
  // cell. For example, 8 units wide gives tiling 8.
  var scale = boundsCenterForMesh - boundsSizeForMesh;
  gameObject.GetComponent<Renderer>().material.SetTextureScale("_Texture1", new Vector2(scale.x, scale.z));

  // The rectangle is the snapped XZ bounds in world units (x, z, width, depth), taken before the
  // scale is divided by 10.
  _basePlateInfo.UpdateInfo(GroundYForDraggingBrick, new Rect(boundsMin.x, boundsMin.z, boundsMax.x - boundsMin.x, boundsMax.z - boundsMin.z));
 }

 /// <summary>
 /// Zenject injection point. It stores the services that Start, Update, OnNeedUpdate and OnDestroy
 /// use.
 /// </summary>
 [Inject]
 public void Init(BelleMex belleMex, 
  ILoadedFileService loadedFileService, 
  GameWorld gameWorld, 
  SubModelEditingManager submodelEditingManager, 
  IBasePlatePreferences basePlatePreferences, 
  IActionPaletteService actionPaletteService,
  SignalBus signalBus,
  FlexibleBrickManager flexibleBrickManager,
  ViewportsManager viewportsManager
  )
 {
  _belleMex = belleMex;
  _loadedFileService = loadedFileService;
  _gameWorld = gameWorld;
  _submodelEditingManager = submodelEditingManager;
  _basePlatePreferences = basePlatePreferences;
  _actionPaletteService = actionPaletteService;
  _signalBus = signalBus;
  _flexibleBrickManager = flexibleBrickManager;
  _viewportsManager = viewportsManager;
 }
}
