/*
 * Change-value undo action over the IsOverlay flag of reference images: redo sets one flag on all
 * of them, and undo restores each image's recorded flag.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOverlayAction : ChangeValueUndoAction<ReferenceImage, bool>
    {
        public ChangeReferenceImageOverlayAction(IEnumerable<ReferenceImage> referenceImages, bool valueSetTo) : base(
            referenceImages, valueSetTo)
        {
        }

        protected override bool GetValue(ReferenceImage item)
        {
            return item.IsOverlay;
        }

        protected override void SetValue(ReferenceImage item, bool value)
        {
            item.IsOverlay = value;
        }
    }
}
