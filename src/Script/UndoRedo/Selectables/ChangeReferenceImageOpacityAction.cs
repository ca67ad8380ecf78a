/*
 * Change-value undo action whose value is the Opacity of reference images; the base records each
 * image's opacity at construction and restores it on undo.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOpacityAction : ChangeValueUndoAction<ReferenceImage, float>
    {
        public ChangeReferenceImageOpacityAction(IEnumerable<ReferenceImage> items, float valueToSet) : base(items,
            valueToSet)
        {
        }

        protected override float GetValue(ReferenceImage item)
        {
            return item.Opacity;
        }

        protected override void SetValue(ReferenceImage item, float value)
        {
            item.Opacity = value;
        }
    }
}
