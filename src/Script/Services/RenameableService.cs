/*
 * Sets the custom name of a single renameable item and records a rename undo action unless
 * UndoType.None is given.
 */
using System.Linq;
using Script.UndoRedo.Selectables;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.Services
{
    public class RenameableService : IRenameableService
    {
        private readonly global::UndoRedo.IActionTrackingService _actionTrackingService;

        public RenameableService(global::UndoRedo.IActionTrackingService actionTrackingService)
        {
            _actionTrackingService = actionTrackingService;
        }

        /// <summary>
        /// Returns false with no change when the name already matches; string == compares
        /// ordinally, so null to null counts as no change.
        /// </summary>
        public bool SetCustomName(IRenameable renameable, string newName, UndoType undoType)
        {
            if (newName == renameable.CustomName)
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                // The action takes a sequence, so the item is wrapped as a one-element sequence.
                // The action is recorded before the name changes.
                var undoAction = new RenameRenameableAction(Enumerable.Repeat(renameable, 1), newName);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            renameable.CustomName = newName;
            return true;
        }
    }
}
