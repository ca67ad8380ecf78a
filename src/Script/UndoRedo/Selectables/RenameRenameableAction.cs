/*
 * Change-value undo action over IRenameable.CustomName: redo gives every item the same custom
 * name, and undo restores each item's own earlier name.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public class RenameRenameableAction : ChangeValueUndoAction<IRenameable, string>
    {
        public RenameRenameableAction(IEnumerable<IRenameable> items, string valueToSet) : base(items, valueToSet)
        {
        }

        protected override string GetValue(IRenameable item)
        {
            return item.CustomName;
        }

        protected override void SetValue(IRenameable item, string value)
        {
            item.CustomName = value;
        }
    }
}
