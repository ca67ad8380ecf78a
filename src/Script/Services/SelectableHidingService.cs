/*
 * Changes the hidden and locked flags on a set of selectables, recording an undo action for each
 * change unless UndoType.None is given. Only a change to the hidden flag raises
 * SelectableHiddenStateChanged. Initialize and Dispose set and clear the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.UndoRedo.Selectables;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.Services
{
    public class SelectableHidingService : ISelectableHidingService, Zenject.IInitializable, IDisposable
    {
        public static SelectableHidingService Instance { get; private set; }

        public event System.Action<IEnumerable<ISelectable>> SelectableHiddenStateChanged;

        private readonly global::UndoRedo.IActionTrackingService _actionTrackingService;

        public SelectableHidingService(global::UndoRedo.IActionTrackingService actionTrackingService)
        {
            _actionTrackingService = actionTrackingService;
        }

        /// <summary>
        /// Returns false when every selectable already has the requested value, which includes an
        /// empty sequence. Otherwise every item is set, even those already matching, and the event
        /// receives the whole sequence.
        /// </summary>
        public bool SetSelectablesHidden(IEnumerable<ISelectable> selectables, bool isHidden, UndoType undoType)
        {
            if (selectables.All(r => r.IsHidden == isHidden))
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                // Recorded before any flag is changed.
                var undoAction = new ChangeSelectableHiddenAction(selectables, isHidden);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            foreach (var selectable in selectables)
            {
                selectable.IsHidden = isHidden;
            }

            SelectableHiddenStateChanged?.Invoke(selectables);

            return true;
        }

        /// <summary>
        /// Follows the same rules as hiding, except that no event is raised.
        /// </summary>
        public bool SetSelectablesLocked(IEnumerable<ISelectable> selectables, bool isLocked, UndoType undoType)
        {
            if (selectables.All(r => r.IsLocked == isLocked))
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                var undoAction = new ChangeSelectableLockedAction(selectables, isLocked);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            foreach (var selectable in selectables)
            {
                selectable.IsLocked = isLocked;
            }

            return true;
        }

        public void Initialize()
        {
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
