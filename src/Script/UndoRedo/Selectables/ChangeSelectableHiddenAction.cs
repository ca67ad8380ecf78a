/*
 * Change-value undo action over ISelectable.IsHidden; the constructor's second argument, named
 * locked, is the value written to IsHidden on redo.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableHiddenAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableHiddenAction(IEnumerable<ISelectable> selectables, bool locked) : base(selectables,
            locked)
        {
        }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsHidden;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsHidden = value;
        }
    }
}
