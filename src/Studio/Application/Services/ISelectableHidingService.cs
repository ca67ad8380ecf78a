/*
 * Hides or shows, and locks or unlocks, a group of selectables in one call, recorded according to
 * an UndoType.
 */
using Studio.DataModel.Model;
using System.Collections.Generic;

namespace Studio.Application.Services
{
    public interface ISelectableHidingService
    {
        bool SetSelectablesHidden(IEnumerable<ISelectable> selectables, bool isHidden, Actions.UndoType undoType);
        bool SetSelectablesLocked(IEnumerable<ISelectable> selectables, bool isLocked, Actions.UndoType undoType);
    }
}
