/*
 * Keeps scene markers in step with the active flexible brick: one ControlPointIndicator per
 * controllable mass and one LinkIndicator between each pair of neighbouring masses. Every
 * LateUpdate it rebuilds the markers when the active brick changes; otherwise it moves the
 * existing markers to the masses' current world positions and refreshes their hover, selection and
 * lock look. Hover is found by raycasting the mouse through the current viewport camera against
 * the layer mask. A press on a marker either ends a drag already in progress or selects that mass
 * for dragging and switches to the flexible-part move tool.
 */
using System.Collections.Generic;
using Script.FlexiblePartManipulator;
using Script.UI_Script.ActionPalette;
using UnityEngine;
using Zenject;

namespace Script.FlexibleElement
{
    public class FlexiblePartIndicatorController : MonoBehaviour
    {
        [SerializeField]
        private LayerMask _actionPaletteLayerMask = default;

        [SerializeField] private GameObject _controlPointPrefab;
        [SerializeField] private GameObject _linkPrefab;

        private List<ControlPointIndicator> _controlPointIndicators = new List<ControlPointIndicator>();
        private List<LinkIndicator> _linkIndicators = new List<LinkIndicator>();
        /// <summary>
        /// Maps each mass to its marker so that later frames find the existing marker instead of
        /// creating a new one.
        /// </summary>
        private Dictionary<Mass, ControlPointIndicator> _massToControlInfoPoint = new Dictionary<Mass, ControlPointIndicator>();

        private LDrawPart _activeFlexiblePart;

        private SelectionManager _selectionManager;
        private IActionPaletteService _actionPaletteService;
        private FlexibleBrickManager _flexibleBrickManager;
        private ViewportsManager _viewportsManager;

        /// <summary>
        /// Destroys every marker object and empties all three collections, so the next update
        /// starts from empty lists and repopulates.
        /// </summary>
        private void Clear()
        {
            foreach (var controlPointIndicator in _controlPointIndicators)
            {
                Destroy(controlPointIndicator.gameObject);
            }

            foreach (var linkIndicator in _linkIndicators)
            {
                Destroy(linkIndicator.gameObject);
            }

            _controlPointIndicators.Clear();
            _linkIndicators.Clear();
            _massToControlInfoPoint.Clear();
            _activeFlexiblePart = null;
        }

        private ControlPointIndicator InstantiateControlPointIndicator(Vector3 position)
        {
            var instance = Instantiate(_controlPointPrefab, transform).GetComponent<ControlPointIndicator>();
            // Starts unselected, unhovered and unlocked; UpdateIndicators sets the real state
            // later in the same pass.
            instance.UpdateState(position, false, false, false);
            return instance;
        }

        private LinkIndicator InstantiateLinkIndicator(Vector3 position)
        {
            var instance = Instantiate(_linkPrefab, transform);
            instance.transform.position = position;
            return instance.GetComponent<LinkIndicator>();
        }

        private void UpdateIndicators()
        {
            // A different brick, or none, means the current markers belong to another part, so
            // they are all removed.
            if (_flexibleBrickManager.ActiveFlexibleBrick != _activeFlexiblePart)
            {
                Clear();
            }

            if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                return;

            _activeFlexiblePart = _flexibleBrickManager.ActiveFlexibleBrick;

            // Markers are created only when both lists are empty, which happens right after Clear;
            // otherwise the existing ones are reused and only moved.
            bool mustPopulateControlPoints = _controlPointIndicators.Count == 0 && _linkIndicators.Count == 0;

            List<Mass> masses = _flexibleBrickManager.ActiveFlexiblePartManipulator.Masses;
            if (masses == null || masses.Count == 0)
                return;

            var pointingRay = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.ScreenPointToRay(Input.mousePosition);

            ControlPointIndicator hoverableControlPointIndicator = null;
            if (Physics.Raycast(pointingRay, out var hit, Mathf.Infinity, _actionPaletteLayerMask))
            {
                hit.transform.TryGetComponent(out hoverableControlPointIndicator);
            }

            // Mass positions are local to the part, so they go through the part matrix and then
            // the sub-model parent matrix to reach world space.
            var parentTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                                        _activeFlexiblePart.TransformMatrix;

            ControlPointIndicator controlPointIndicator = null;
            
            foreach (var mass in masses)
            {
                // Non-controllable masses get no marker, but they still take part in the links
                // built below.
                if (!mass.IsControllable)
                    continue;

                var massPosInWorld = parentTransformMatrix.MultiplyPoint3x4(mass.Pos);

                if (mustPopulateControlPoints)
                {
                    controlPointIndicator = InstantiateControlPointIndicator(massPosInWorld);
                    
                    controlPointIndicator.Mass = mass;
                    _controlPointIndicators.Add(controlPointIndicator);
                    _massToControlInfoPoint.Add(mass, controlPointIndicator);

                    controlPointIndicator.OnPressed += HandleControlPointPressed;
                    
                }
                else
                {
                    // If the mass has no marker, TryGetValue sets controlPointIndicator to null
                    // and the update below is skipped.
                    _massToControlInfoPoint.TryGetValue(mass, out controlPointIndicator);
                }

                if (controlPointIndicator != null)
                {
                    controlPointIndicator.UpdateState(massPosInWorld, controlPointIndicator.Mass == _flexibleBrickManager.SelectedMass, hoverableControlPointIndicator == controlPointIndicator, mass.IsLocked);
                    // Assigned every frame; the setter ignores an unchanged value, so the
                    // registration moves only when the current viewport changes.
                    controlPointIndicator.ParentViewport = _viewportsManager.CurrentViewport;
                }
                
            }
            

            // n masses give n - 1 links. For example, 5 masses give 4 links, covering every mass,
            // controllable or not.
            for (int i = 0; i < masses.Count - 1; i++)
            {
                var startMassPos = parentTransformMatrix.MultiplyPoint3x4(masses[i].Pos); 
                // Points from mass i + 1 back to mass i; LinkIndicator uses it with the start
                // position to centre the link between the two masses.
                var direction = parentTransformMatrix.MultiplyPoint3x4(masses[i].Pos) - parentTransformMatrix.MultiplyPoint3x4(masses[i + 1].Pos);
                var length = direction.magnitude;

                if (mustPopulateControlPoints)
                {
                    LinkIndicator linkIndicator = InstantiateLinkIndicator(startMassPos);
                    _linkIndicators.Add(linkIndicator);
                }

                // Indexing by i relies on the links having been created in mass order during the
                // populating pass.
                _linkIndicators[i].UpdatePosition(startMassPos, length, direction);
            }
        }

        private void HandleControlPointClickedOrPressed(Mass mass)
        {
            var parentTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                                        _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix;
            // Marks the mass as both dragged and selected, then gives the brick to the selection
            // manager with both drag start positions set to the mass's world position.
            _flexibleBrickManager.DraggingMass = mass;
            _flexibleBrickManager.SelectedMass = mass;
            _actionPaletteService.ActivateMoveToolForFlexiblePart();
            _selectionManager.DraggingBrick = _flexibleBrickManager.ActiveFlexibleBrick;
            _selectionManager.StartHitPosInWorld =
                _selectionManager.StartBrickPosInWorld = parentTransformMatrix.MultiplyPoint3x4(mass.Pos);
        }

        private void HandleControlPointPressed(bool isDown, Mass mass)
        {
            // A press during an existing drag ends that drag instead of starting a new one; a
            // press-down without Shift also runs the viewport's drag-end action with false.
            if (_selectionManager.IsOnDraggingBrick)
            {
                if (isDown && !KeyboardShortCutManager.IsShift)
                {
                    _viewportsManager.CurrentViewport.ViewportBrickControl.DragEndBrickAction(false);
                }

                FlexibleBrickManager.Instance.RemoveForceToFlexibleMass();
                _actionPaletteService.ActivateMoveToolForFlexiblePart();
                return;
            }

            // Only a press-down starts a drag; a release outside a drag does nothing.
            if (isDown)
            {
                HandleControlPointClickedOrPressed(mass);
            }
        }

        private void LateUpdate()
        {
            UpdateIndicators();
        }

        /// <summary>
        /// Zenject supplies these dependencies; UpdateIndicators uses all of them except the action
        /// palette service, so Init must run before the first LateUpdate.
        /// </summary>
        [Inject]
        public void Init(SelectionManager selectionManager, IActionPaletteService actionPaletteService,
            FlexibleBrickManager flexibleBrickManager, ViewportsManager viewportsManager)
        {
            _selectionManager = selectionManager;
            _actionPaletteService = actionPaletteService;
            _flexibleBrickManager = flexibleBrickManager;
            _viewportsManager = viewportsManager;
        }
    }
}
