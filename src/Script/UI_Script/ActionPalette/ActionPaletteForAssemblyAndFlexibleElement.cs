/*
 * Shows assembly and flexible-element buttons beside the first selected part. It closes once a
 * button is used, the selection is cleared or the viewport layout changes. After Init supplies the
 * services, Start fixes the target part, caches the UI and viewport cameras, wires the handlers
 * and shows only the buttons that match the part's model flags. Update then moves both buttons
 * every frame to the screen position of one corner of the part's bounds.
 */
using System;
using System.Linq;
using Studio.Application.Signals;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPaletteForAssemblyAndFlexibleElement : MonoBehaviour,IActionPaletteForAssemblyAndFlexibleElement
    {
        public event Action OnDestroyed;

        /// <summary>
        /// Immediate destruction, so OnDestroy unhooks onCleared and the signal and fires
        /// OnDestroyed before a click handler returns.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Takes bounds vertex 3 of the part and maps it with the sub-model editing parent matrix
        /// into world space. The viewport camera projects it to the screen, the UI camera converts
        /// that to UI world space, and z is flattened to 0. Both buttons are placed on that same
        /// point.
        /// </summary>
        private void Reposition()
        {
            var position = _subModelEditingManager.ParentCombinedTransformMatrix.MultiplyPoint3x4(_targetPart.GetBoundsVertices()[3]);
            position = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(position));
            position.z = 0;

            _assemblyButton_GameObject.transform.position = position;
            _flexibleButton_GameObject.transform.position = position;
        }

        [FormerlySerializedAs("_assemblyButton_Go")]
        [SerializeField] private GameObject _assemblyButton_GameObject = default;

        [FormerlySerializedAs("_flexibleButton_Go")]
        [SerializeField] private GameObject _flexibleButton_GameObject = default;

        [SerializeField] private UIEventListener _assemblyButton_UIEventListener = default;

        [SerializeField] private UIEventListener _flexibleButton_UIEventListener = default;

        private SubModelEditingManager _subModelEditingManager;
        /// <summary>
        /// Each button is active only when the target part's model has the matching flag, so both,
        /// one or neither may show.
        /// </summary>
        private void UpdateChildGameObjectState()
        {
            _assemblyButton_GameObject.SetActive(_targetPart.Model.IsAssembly);
            _flexibleButton_GameObject.SetActive(_targetPart.Model.IsFlexibleBrick);
        }

        #region Signal

        private void HandleViewportChanged()
        {
            Destroy(gameObject);
        }

        #endregion

        private void InitEventListener()
        {
            _assemblyButton_UIEventListener.onClick +=
                (_) =>
                {
                    _belleMexWrapper.EditAssemblyBrick(_targetPart,true);
                    Destroy();
                };

            _flexibleButton_UIEventListener.onClick +=
                (_) =>
                {
                    _belleMexWrapper.ActivateFlexibleBrick(_targetPart, true);
                    Destroy();
                };

            // Clearing the selection closes the palette, since its target part came from that
            // selection.
            EventDelegate.Add(_selectionManager.onCleared, Destroy);

            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
        }

        #region Local Variables

        private BelleMexWrapper _belleMexWrapper;
        private Script.UI_Script.Viewport.Viewport _parentViewport;
        private LDrawPart _targetPart;
        private Camera _uiCamera;
        private Camera _worldCamera;
        private SelectionManager _selectionManager;
        private ViewportsManager _viewportsManager;
        private Zenject.SignalBus _signalBus;

        #endregion

        private void InitChildComponents()
        {
            _parentViewport = _viewportsManager.CurrentViewport;
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;
        }

        /// <summary>
        /// First() throws if nothing is selected, so the selection must be non-empty when this
        /// starts. The target part is fixed here and does not follow later selection changes; only
        /// a clear closes the palette.
        /// </summary>
        private void Start()
        {
            transform.localScale = Vector3.one;
            
            transform.position = _viewportsManager.CurrentViewport.transform.position;
            
            _targetPart = _selectionManager.SelectingList.First();

            InitChildComponents();
            InitEventListener();
            UpdateChildGameObjectState();
        }

        private void Update()
        {
            Reposition();
        }

        /// <summary>
        /// Removes the onCleared and signal hooks so the destroyed palette gets no further
        /// callbacks, then raises OnDestroyed.
        /// </summary>
        private void OnDestroy()
        {
            EventDelegate.Remove(_selectionManager.onCleared, Destroy);
            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);

            OnDestroyed?.Invoke();
        }

        [Zenject.Inject]
        public void Init(
            BelleMexWrapper belleMexWrapper,
            SelectionManager selectionManager,
            SubModelEditingManager subModelEditingManager,
            ViewportsManager viewportsManager,
            SignalBus signalBus
        )
        {
            _belleMexWrapper = belleMexWrapper;
            _selectionManager = selectionManager;
            _subModelEditingManager = subModelEditingManager;
            _viewportsManager = viewportsManager;
            _signalBus = signalBus;
        }
    }
}
