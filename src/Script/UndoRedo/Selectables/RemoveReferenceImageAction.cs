/*
 * Redo removes all stored reference images in one service call; undo adds them back one at a time,
 * in the order they were passed, each with UndoType.Legacy.
 */
using System.Collections.Generic;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    /// <summary>
    /// Undo action for deleting a reference image.
    /// </summary>
    public class RemoveReferenceImageAction : ReferenceImageUndoAction
    {
        public RemoveReferenceImageAction(IEnumerable<ReferenceImage> referenceImages,
            IReferenceImageService referenceImageService) : base(referenceImages, referenceImageService)
        {
        }

        public override void undo()
        {
            // Re-adding goes image by image because the service's add call shown here takes a
            // single image.
            foreach (var referenceImage in ReferenceImages)
            {
                ReferenceImageService.AddReferenceImage(referenceImage, UndoType.Legacy);
            }
        }

        public override void redo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.Legacy);
        }
    }
}
