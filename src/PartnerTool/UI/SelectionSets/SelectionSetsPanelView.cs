/*
 * Renders the selection-set list as one SelectionSetElement per view model inside the
 * SelectionSetsContainer element. Clicks on those elements become events carrying the view model's
 * Guid for the presenter. Elements are tracked by that Guid so later updates, removals and state
 * changes can find them. A full list update clears the container and the map together before
 * adding entries again.
 */
using System;
using System.Collections.Generic;
using PartnerTool.UI.Controls;
using Studio.UI;
using Studio.View;
using UnityEngine;
using UnityEngine.UIElements;

namespace PartnerTool.UI.SelectionSets {
    public class SelectionSetsPanelView : StudioViewBase, ISelectionSetsPanelView {
        public event Action<Guid> OnSelectSelectionSet;
        public event Action<Guid> OnAddSelectedToSet;
        public event Action<Guid> OnRemoveSelectedFromSet;
        public event Action<Guid> OnEditSet;
        public event Action<Guid> OnDeleteSet;
        public event Action OnAddNewSelectionSet;

        /// <summary>
        /// Guid-to-element map that has to match the container's children. Clear,
        /// AddSelectionSetInternal and RemoveSelectionSet each change both together.
        /// </summary>
        private readonly Dictionary<Guid, SelectionSetElement> _selectionSetElements =
            new Dictionary<Guid, SelectionSetElement>();

        /// <summary>
        /// The header and footer labels both raise OnAddNewSelectionSet. A label missing from the
        /// UXML is logged and skipped, and construction carries on.
        /// </summary>
        public SelectionSetsPanelView(IViewRoot viewRoot) : base(viewRoot) {
            var addNewButton = VisualElement.Q<Label>("addNewButton");
            if (addNewButton != null) {
                addNewButton.RegisterCallback<ClickEvent>(_ => OnAddNewSelectionSet?.Invoke());
            }
            else {
                Debug.LogWarning("Add new button not found in UXML");
            }
            
            var addNewFooterButton = VisualElement.Q<Label>("addNewFooterButton");
            if (addNewFooterButton != null) {
                addNewFooterButton.RegisterCallback<ClickEvent>(_ => OnAddNewSelectionSet?.Invoke());
            }
            else {
                Debug.LogWarning("Add new footer button not found in UXML");
            }
        }

        public void UpdateSelectionSetsList(List<SelectionSetsViewModel> selectionSets) {
            Clear();
            // Null is sent when there is no file or no sets, and it leaves the list empty.
            if (selectionSets != null)
                AddSelectionSetsInternal(selectionSets);
        }

        public void AddSelectionSet(SelectionSetsViewModel selectionSet) {
            AddSelectionSetInternal(selectionSet);
        }

        private void AddSelectionSetsInternal(List<SelectionSetsViewModel> selectionSets) {
            foreach (var selectionSet in selectionSets) {
                AddSelectionSetInternal(selectionSet);
            }
        }

        private void AddSelectionSetInternal(SelectionSetsViewModel selectionSet) {
            var selectionSetElement = new SelectionSetElement();
            selectionSetElement.SetName(selectionSet.Name);
            selectionSetElement.SetNumberBricks(selectionSet.BrickCount);
            selectionSetElement.SetAddSelectedEnabled(false); // no brick selected by default
            selectionSetElement.SetRemoveSelectedEnabled(false); // no brick selected by default

            // Copied into a local so each click handler raises the id of its own entry.
            var injectedSelectionSetId = selectionSet.Id;
            selectionSetElement.OnClickSelect += () => OnSelectSelectionSet?.Invoke(injectedSelectionSetId);
            selectionSetElement.OnClickAddSelected += () => OnAddSelectedToSet?.Invoke(injectedSelectionSetId);
            selectionSetElement.OnClickRemoveSelected += () => OnRemoveSelectedFromSet?.Invoke(injectedSelectionSetId);
            selectionSetElement.OnClickEdit += () => OnEditSet?.Invoke(injectedSelectionSetId);
            selectionSetElement.OnClickDelete += () => OnDeleteSet?.Invoke(injectedSelectionSetId);

            var container = VisualElement.Q<VisualElement>("SelectionSetsContainer");
            // Dictionary.Add throws on a repeated id, and it runs before the element reaches the
            // container.
            _selectionSetElements.Add(selectionSet.Id, selectionSetElement);
            container.Add(selectionSetElement);
        }

        /// <summary>
        /// An unknown id is logged as an error and leaves the container untouched.
        /// </summary>
        public void RemoveSelectionSet(SelectionSetsViewModel selectionSet) {
            var removeId = selectionSet.Id;
            if (!_selectionSetElements.TryGetValue(removeId, out var _)) {
                Debug.LogError($"Can't find selection set with id {removeId}");
                return;
            }

            var container = VisualElement.Q<VisualElement>("SelectionSetsContainer");
            var element = _selectionSetElements[removeId];
            container.Remove(element);

            _selectionSetElements.Remove(removeId);
        }

        /// <summary>
        /// Refreshes only the name and the brick count. Selection and action states arrive through
        /// their own update methods.
        /// </summary>
        public void UpdateSelectionSet(SelectionSetsViewModel selectionSet) {
            var forId = selectionSet.Id;
            if (!_selectionSetElements.TryGetValue(forId, out var element)) {
                return; // do nothing
            }

            element.SetName(selectionSet.Name);
            element.SetNumberBricks(selectionSet.BrickCount);
        }

        private void Clear() {
            var container = VisualElement.Q<VisualElement>("SelectionSetsContainer");
            container.Clear();
            _selectionSetElements.Clear();
        }

        /// <summary>
        /// Ids with no element on screen are logged and skipped, so the remaining entries are still
        /// updated.
        /// </summary>
        public void UpdateSelectionSetSelectionStates(Dictionary<Guid, SelectionState> selectionStates) {
            foreach (var (id, state) in selectionStates) {
                if (!_selectionSetElements.TryGetValue(id, out var element)) {
                    Debug.LogError($"Can't find selection set with id {id}");
                    continue;
                }

                ApplySelectionState(element, state);
            }
        }

        private void ApplySelectionState(SelectionSetElement element, SelectionState state) {
            switch (state) {
                case SelectionState.FullySelected:
                    element.ShowAsFullySelected();
                    break;
                case SelectionState.PartiallySelected:
                    element.ShowAsPartiallySelected();
                    break;
                case SelectionState.NotSelected:
                    element.ShowAsNotSelected();
                    break;
                default:
                    // Any value outside the three known states throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateSelectionSetActionStates(Dictionary<Guid, ActionAvailability> actionStates) {
            foreach (var (id, availability) in actionStates) {
                if (!_selectionSetElements.TryGetValue(id, out var element)) {
                    Debug.LogError($"Can't find selection set with id {id}");
                    continue;
                }

                ApplyActionAvailability(element, availability);
            }
        }

        /// <summary>
        /// Pushes all four flags. The presenter sends edit and delete as true for every set.
        /// </summary>
        private void ApplyActionAvailability(SelectionSetElement element, ActionAvailability availability) {
            element.SetAddSelectedEnabled(availability.CanAddSelected);
            element.SetRemoveSelectedEnabled(availability.CanRemoveSelected);
            element.SetEditEnabled(availability.CanEdit);
            element.SetDeleteEnabled(availability.CanDelete);
        }
    }
}
