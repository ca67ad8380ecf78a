/*
 * Base for undo actions that set one value on many items: the constructor records each item's
 * current value, redo writes ValueToSet to all of them, and undo writes back each item's own
 * recorded value, e.g. opacities 0.2 and 0.8 set to 1 return to 0.2 and 0.8.
 */
using System.Collections.Generic;
using System.Linq;

namespace Script.UndoRedo
{
    public abstract class ChangeValueUndoAction<TItem, TValue> : UndoAction
    {
        protected readonly Dictionary<TItem, TValue> InitialValues;
        protected readonly TValue ValueToSet;

        protected ChangeValueUndoAction(IEnumerable<TItem> items, TValue valueToSet)
        {
            ValueToSet = valueToSet;
            // GetValue runs here, before any subclass constructor body; duplicate or null items
            // make ToDictionary throw.
            InitialValues = items.ToDictionary(i => i, GetValue);
        }

        protected abstract TValue GetValue(TItem item);

        public override void undo()
        {
            foreach (var selectable in InitialValues)
            {
                SetValue(selectable.Key, selectable.Value);
            }
        }

        public override void redo()
        {
            foreach (var selectable in InitialValues)
            {
                SetValue(selectable.Key, ValueToSet);
            }
        }

        protected abstract void SetValue(TItem item, TValue value);
    }
}
