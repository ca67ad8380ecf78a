/*
 * Shows a floating palette of edit-mode buttons beside the current selection in the active
 * viewport, and closes itself once an action is picked, the layout changes or the selection
 * empties. Init stores the services. Start parents and anchors the panel to the current viewport,
 * caches the UI and viewport cameras, wires button and signal handlers, and finds the point to
 * follow. Each frame, Update reprojects that point, places the buttons and shows only those that
 * fit the selection. Each click handler starts a tool and then calls Destroy, whose OnDestroy
 * unhooks the handlers and raises OnDestroyed.
 */
using Script;
using Script.FlexibleElement;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.MoveTool;
using Script.UI_Script.Viewport;
using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Connectivity;
using Studio.DataModel.Model;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPalette : MonoBehaviour, IActionPaletteForReferenceImage
    {
        private IActionPaletteService _actionPaletteService { get; set; }
        private IAssemblyManager _assemblyManager { get; set; }
        private BelleMexWrapper _belleMexWrapper { get; set; }

        [SerializeField] private Transform _assemblyMode_Tr = null;

        private BelleMex _belleMex { get; set; }

        [SerializeField] private Transform _flexMode_Tr = null;

        private FlexibleBrickManager _flexibleBrickManager { get; set; }

        private bool _isDestroyed { get; set; } = false;

        [SerializeField] private UISprite _lockButton = null;

        private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory { get; set; }

        [SerializeField] private Transform _manualMode_Tr = null;

        private IReferenceImagePreferences _referenceImagePreferences { get; set; }

        [SerializeField] private Transform _scaleMode_Tr = null;

        /// <summary>
        /// Raised at the end of OnDestroy, after the subscriptions are removed, for both immediate
        /// and deferred destruction.
        /// </summary>
        public event Action OnDestroyed;

        /// <summary>
        /// Destroys the palette immediately rather than at the end of the frame, so OnDestroy runs
        /// and OnDestroyed fires before the calling click handler returns; the viewport-change and
        /// empty-selection paths use Object.Destroy, which defers it.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(transform.gameObject);
        }

        private ISelectableHidingService _selectableHidingService;
        private Script.UI_Script.Viewport.Viewport parentViewport;

        /// <summary>
        /// Does nothing until Start has set parentViewport. Zeroing the absolute offsets of all
        /// four anchors makes the panel's edges match the viewport transform it is anchored to, and
        /// UpdateAnchors applies that at once.
        /// </summary>
        private void UpdateAnchors()
        {
            if (parentViewport == null)
                return;

            _uiPanel.bottomAnchor.absolute = _uiPanel.topAnchor.absolute = 0;
            _uiPanel.leftAnchor.absolute = _uiPanel.rightAnchor.absolute = 0;

            _uiPanel.UpdateAnchors();
        }

        /// <summary>
        /// Ds scales the manual button's offset with viewing distance: screen depth / 550 for a
        /// perspective camera, or orthographicSize / 100 for an orthographic one, clamped to at
        /// least 1 and then square-rooted. For example, a depth of 2200 gives 4 and then 2, so the
        /// button sits 30 units right and 30 down from the target; an orthographicSize of 50 gives
        /// 0.5, clamped to 1, so the offset stays 15.
        /// </summary>
        private void updateLayout()
        {
            var Ds = _targetCamera.WorldToScreenPoint(_targetPosition).z / 550f;

            if (_targetCamera.orthographic)
            {
                Ds = _targetCamera.orthographicSize / 100f;
            }

            if (Ds < 1f)
            {
                Ds = 1f;
            }

            Ds = Mathf.Sqrt(Ds);

            if (_isDestroyed)
                return;

            // palette pivot
            var position = _targetCamera.WorldToScreenPoint(_targetPosition);
            // The target point is projected to the screen by the viewport camera and back into
            // world space by the UI camera, so the palette tracks the selection as the view moves.
            transform.position = _uiCamera.ScreenToWorldPoint(position);

            // manual pivot
            position = _targetCamera.WorldToScreenPoint(_targetPosition + new Vector3(Ds * 15, Ds * -15, 0));
            _manualMode_Tr.position = _uiCamera.ScreenToWorldPoint(position);

            // flex pivot
            _flexMode_Tr.localPosition = _manualMode_Tr.localPosition + new Vector3(0, -26, 0);

            // The flexible button appears only for a single selected brick whose part info is
            // flexible, and not while a flexible brick is already active; PartInfo is null-checked
            // before IsFlexible is read.
            if (_selectionManager.SelectingCount == 1 && _flexibleBrickManager.ActiveFlexibleBrick == null && _selectionManager.SelectingList[0].Model.PartInfo != null && _selectionManager.SelectingList[0].Model.PartInfo.IsFlexible)
            {
                _flexMode_Tr.gameObject.SetActive(true);
            }
            else
            {
                _flexMode_Tr.gameObject.SetActive(false);
            }

            // Same rule for assemblies: one selected brick marked as an assembly, and no part
            // currently being edited by the assembly manager.
            if (_selectionManager.SelectingCount == 1 && _assemblyManager.EditingPart == null && _selectionManager.SelectingList[0].Model.PartInfo != null && _selectionManager.SelectingList[0].Model.PartInfo.IsAssembly)
            {
                _assemblyMode_Tr.gameObject.SetActive(true);
            }
            else
            {
                _assemblyMode_Tr.gameObject.SetActive(false);
            }

            // Scale and lock apply only when exactly one selectable and no bricks are selected.
            var isAbleLockMode = _selectionManager.SelectingListSelectables.Count == 1 &&
                                 _selectionManager.SelectingCount == 0;
            _scaleMode_Tr.gameObject.SetActive(isAbleLockMode);
            _lockButton.gameObject.SetActive(isAbleLockMode);
            
            // submenu buttons
            _subMeuButtons_Tr.localPosition = new Vector3(_manualMode_Tr.localPosition.x + 24, _manualMode_Tr.localPosition.y, _manualMode_Tr.localPosition.z);

            // Selectables can move while the palette is open, so their position is re-read every
            // frame; the header brick position is refreshed only through the subscribed events.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                UpdateReferenceTransform();
            }
        }

        private void OnHoverSubMenuButtons(bool isHover)
        {
            if (!isHover)
            {
                _subMeuButtons_Tr.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hovering the manual, assembly, scale or submenu buttons shows the rotate/slide submenu
        /// and clears IsSetToTween; leaving only sets IsSetToTween again and does not deactivate
        /// the submenu here.
        /// </summary>
        private void OnHoverManualMode(bool isHover)
        {
            if (isHover)
            {
                _subMeuButtons_Tr.gameObject.SetActive(true);
                _subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = false;
            }
            else
            {
                _subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = true;
            }
        }

        /// <summary>
        /// The manual button only closes the palette; its modes are reached through the submenu
        /// shown on hover.
        /// </summary>
        private void OnClickConfirmButton()
        {
            Destroy();
        }

        /// <summary>
        /// updateLayout shows this button only when exactly one brick is selected, so index 0 is
        /// that brick.
        /// </summary>
        private void OnClickFlexButton()
        {
            _belleMexWrapper.ActivateFlexibleBrick(_selectionManager.SelectingList[0], true);
            Destroy();
        }

        private void OnClickAssemblyButton()
        {
            _belleMexWrapper.EditAssemblyBrick(_selectionManager.SelectingList[0], true);
            Destroy();
        }

        /// <summary>
        /// Tries brick rotation first: when bricks are selected and the service reports them
        /// rotatable, the selectables are dropped from the selection and the rotation tool opens,
        /// limited to the returned connectivity and axis flag. Otherwise the first selected
        /// selectable gets its own rotation tool. The palette closes in every branch, even when
        /// nothing could be rotated.
        /// </summary>
        private void OnClickRotationMode(bool force = false)
        {
            ICollection<IConnectivity> allowedConnectivity;
            bool axisOnly;
            if (_selectionManager.SelectingCount > 0 &&
                _actionPaletteService.AreSelectedBricksRotatable(out allowedConnectivity, out axisOnly))
            {
                _selectionManager.ClearSelectionOnlySelectables();
                _actionPaletteService.ShowRotationTool(true, allowedConnectivity, axisOnly);
                Destroy();
            }
            else if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                _actionPaletteService.ShowRotationToolSelectable(_selectionManager.SelectingListSelectables[0]);
                Destroy();
            }
            else
            {
                Destroy();
            }
        }

        private IMoveTool.Factory _translationToolFactory;

        private void OnClickSlidingMode(bool force = false)
        {
            // Ignores the click unless forced or made with NGUI touch ID -1, the left mouse
            // button.
            if (!force && UICamera.currentTouchID != -1)
                return;

            _translationToolFactory.Create();
            Destroy();
        }

        private void OnClickScaleMode(bool force = false)
        {
            if (!force && UICamera.currentTouchID != -1)
                return;

            // Only the first selectable is scaled, and the palette stays open if there is none.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                ScaleTool.Instance.TargetObject = _selectionManager.SelectingListSelectables[0];
                Destroy();
            }
        }

        private void OnClickLockButton()
        {
            // When the preference asks for the explanation, the dialog receives the selectables
            // and nothing is locked here; otherwise they are locked at once with UndoType.Replace.
            // The palette closes in both cases.
            if (_referenceImagePreferences.ShowLockExplanation.Value)
            {
                _lockReferenceImageDialogFactory.Create(_selectionManager.SelectingListSelectables);
            }
            else
            {
                _selectableHidingService.SetSelectablesLocked(_selectionManager.SelectingListSelectables, true,
                                                              UndoType.Replace);
            }

            Destroy();
        }

        /// <summary>
        /// The rotate/slide submenu starts hidden until a hover shows it.
        /// </summary>
        private void UpdateChildGameObjectState()
        {
            _subMeuButtons_Tr.gameObject.SetActive(false);
        }

        private Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
        {
            var u = lineTo - lineFrom;
            var w = lineFrom - pOrigin;

            var D = Vector3.Dot(pn, u);
            var N = -Vector3.Dot(pn, w);

            if (Mathf.Abs(D) < 0.0001f)
                return lineTo;

            var sI = N / D;

            if (sI < 0)
                return lineTo;

            return lineFrom + sI * u;
        }

        /// <summary>
        /// Finds the point the palette follows. The first selected selectable wins; without one,
        /// the header brick's center is mapped through the sub-model editing parent matrix into
        /// world space. With neither, it returns false and a zero position. Rotation is always
        /// identity.
        /// </summary>
        private bool GetReferenceTransform(out Vector3 position, out Quaternion rotation)
        {
            rotation = Quaternion.identity;

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                var selectable = _selectionManager.SelectingListSelectables[0];
                position = selectable.Position;
                return true;
            }

            var lDrawPart = _selectionManager.HeaderBrick;
            if (lDrawPart != null)
            {
                position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(lDrawPart
                    .getCenter());
                return true;
            }

            position = default(Vector3);
            return false;
        }

        private Transform hittest(out Vector3 hitPoint)
        {
            if (_targetCamera == null)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var ray = _targetCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity,
                                1 << LayerMask.NameToLayer("ActionPalette")))
            {
                var result = hitInfo.collider.transform;
                hitPoint = hitInfo.point;
                return result;
            }

            hitPoint = Vector3.zero;
            return null;
        }

        private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            var ray = _targetCamera.ScreenPointToRay(screenPosition);
            // The plane faces the camera and passes through depth z. If the ray misses it, distance
            // stays 0 and the ray origin is returned.
            var plane = new Plane(_targetCamera.transform.forward, new Vector3(0.0f, 0.0f, z));
            float distance;
            plane.Raycast(ray, out distance);
            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Refreshes _targetPosition and discards the rotation. It runs each frame while
        /// selectables exist, on header brick changes and on PrimitivesTransformChangedSignal.
        /// </summary>
        private void UpdateReferenceTransform()
        {
            Quaternion quaternion;
            GetReferenceTransform(out _targetPosition, out quaternion);
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        #region Signal

        /// <summary>
        /// The palette is tied to the viewport and cameras picked in Start, so a layout change
        /// closes it; Object.Destroy defers this to the end of the frame.
        /// </summary>
        private void HandleViewportChanged()
        {
            Destroy(gameObject);
        }

        #endregion

        /// <summary>
        /// _subMeuButtons_Tr needs children named RotateModeButton and SlideModeButton that carry
        /// UIEventListener; if either is missing, Find returns null and the chained GetComponent
        /// throws. Only the selection manager and signal bus hooks are removed in OnDestroy.
        /// </summary>
        private void InitEventListener()
        {
            _manualMode_Tr.GetComponent<UIEventListener>().onHover += (_, isOver) => { OnHoverManualMode(isOver); };

            _manualMode_Tr.GetComponent<UIEventListener>().onClick += (_) => { OnClickConfirmButton(); };
            _flexMode_Tr.GetComponent<UIEventListener>().onClick += (_) => { OnClickFlexButton(); };
            _assemblyMode_Tr.GetComponent<UIEventListener>().onClick += (_) => { OnClickAssemblyButton(); };
            _assemblyMode_Tr.GetComponent<UIEventListener>().onHover += (_, isOver) => { OnHoverManualMode(isOver); };
            _subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onHover +=
                (_, isOver) => { OnHoverManualMode(isOver); };
            _subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onClick +=
                (_) => { OnClickRotationMode(); };
            _subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onHover +=
                (_, isOver) => { OnHoverManualMode(isOver); };
            _subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onClick +=
                (_) => { OnClickSlidingMode(); };


            _scaleMode_Tr.GetComponent<UIEventListener>().onHover += (_, isOver) => { OnHoverManualMode(isOver); };
            _scaleMode_Tr.GetComponent<UIEventListener>().onClick += (_) => { OnClickScaleMode(); };

            _lockButton.GetComponent<UIEventListener>().onClick += (_) => { OnClickLockButton(); };

            _selectionManager.onChangeHeaderBrick += UpdateReferenceTransform;

            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
        }

        [SerializeField] UIPanel _uiPanel;

        private SelectionManager _selectionManager;
        [SerializeField] private Transform _subMeuButtons_Tr = null;
        private ViewportsManager _viewportsManager;
        private Camera _targetCamera;
        /// <summary>
        /// World point the palette follows. GetReferenceTransform writes it, and updateLayout
        /// projects it.
        /// </summary>
        private Vector3 _targetPosition;
        private Camera _uiCamera;


        private bool isInitialized = false;

        /// <summary>
        /// The UI camera is the first registered NGUI UICamera. The target camera belongs to the
        /// viewport set in Start, so parentViewport must be assigned before this runs.
        /// </summary>
        private void GetChildComponents()
        {
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _targetCamera = parentViewport.ViewportCameraRig.RaycastCamera;
        }

        /// <summary>
        /// Order matters: parentViewport is set before GetChildComponents and UpdateAnchors, which
        /// read it; listeners are wired before the first layout; and the target point is found
        /// before updateLayout projects it. The services from Init must already be present.
        /// </summary>
        private void Start()
        {
            transform.SetParent(_viewportsManager.CurrentViewport.transform);
            _uiPanel.SetAnchor(_viewportsManager.CurrentViewport.transform);
            _uiPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

            transform.localScale = Vector3.one;
           
            transform.position = _viewportsManager.CurrentViewport.transform.position;
            parentViewport = _viewportsManager.CurrentViewport;
            
            _uiPanel.UpdateAnchors();

            GetChildComponents();

            InitEventListener();
            UpdateChildGameObjectState();
            
            UpdateAnchors();

            Quaternion dummy;
            // A false result leaves _targetPosition at zero. The error is logged and layout still
            // runs; Update then closes the palette on its next frame if the selection is still
            // empty.
            if (!GetReferenceTransform(out _targetPosition, out dummy))
            {
                Debug.LogError("ActionPalette created without anything selected.");
            }

            updateLayout();
        }

        /// <summary>
        /// Closes the palette once neither bricks nor selectables are selected; the return skips
        /// layout for an object already queued for destruction.
        /// </summary>
        private void Update()
        {
            if (_isDestroyed)
                return;

            // Destroy the object if there's nothing left to palette.
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                Destroy(gameObject);
                return;
            }

            updateLayout();
        }

        /// <summary>
        /// Restores the normal cursor and removes the header-brick and signal subscriptions;
        /// TryUnsubscribe tolerates ones never made. It then marks the palette destroyed so
        /// updateLayout stops, and raises OnDestroyed.
        /// </summary>
        private void OnDestroy()
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            _selectionManager.onChangeHeaderBrick -= UpdateReferenceTransform;

            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);

            _isDestroyed = true;
            OnDestroyed?.Invoke();
        }

        /// <summary>
        /// Zenject method injection; the services stored here are used from Start onward.
        /// </summary>
        [Inject]
        public void Init(LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
                         IReferenceImagePreferences referenceImagePreferences,
                         IMoveTool.Factory translationToolFactory,
                         IActionPaletteService actionPaletteService,
                         IAssemblyManager assemblyManager,
                         BelleMexWrapper belleMexWrapper,
                         BelleMex belleMex,
                         SelectionManager selectionManager,
                         FlexibleBrickManager flexibleBrickManager,
                         ISelectableHidingService selectableHidingService,
                         ViewportsManager viewportsManager,
                         SignalBus signalBus)
        {
            _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
            _referenceImagePreferences = referenceImagePreferences;
            _translationToolFactory = translationToolFactory;
            _actionPaletteService = actionPaletteService;
            _assemblyManager = assemblyManager;
            _belleMexWrapper = belleMexWrapper;
            _belleMex = belleMex;
            _selectionManager = selectionManager;
            _flexibleBrickManager = flexibleBrickManager;
            _selectableHidingService = selectableHidingService;
            _viewportsManager = viewportsManager;
            _signalBus = signalBus;
        }

        private Zenject.SignalBus _signalBus;
    }
}
