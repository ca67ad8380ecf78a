using System;
using System.Collections.Generic;

namespace PartnerTool.UI.SelectionSets {
    /// <summary>
    /// The selection sets panel: rows are named by the view model's Guid, clicks come back as events.
    /// </summary>
    public interface ISelectionSetsPanelView {
        event Action<Guid> OnSelectSelectionSet;
        event Action<Guid> OnAddSelectedToSet;
        event Action<Guid> OnRemoveSelectedFromSet;
        event Action<Guid> OnEditSet;
        event Action<Guid> OnDeleteSet;
        event Action OnAddNewSelectionSet;

        void UpdateSelectionSetsList(List<SelectionSetsViewModel> selectionSets);
        void AddSelectionSet(SelectionSetsViewModel selectionSet);
        void RemoveSelectionSet(SelectionSetsViewModel selectionSet);
        void UpdateSelectionSet(SelectionSetsViewModel selectionSet);
        void UpdateSelectionSetSelectionStates(Dictionary<Guid, SelectionState> selectionStates);
        void UpdateSelectionSetActionStates(Dictionary<Guid, ActionAvailability> actionStates);
    }
}
