/*
 * Change-value undo action over ISelectable.IsLocked: redo sets the given lock state on every
 * selectable, and undo restores each one's state captured at construction.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableLockedAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableLockedAction(IEnumerable<ISelectable> selectables, bool locked) : base(selectables,
            locked)
        {
        }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsLocked;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsLocked = value;
        }
    }
}
