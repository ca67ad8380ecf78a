/*
 * Undo removes the one added reference image through the service and redo adds it back, with each
 * call passing UndoType.Legacy.
 */
using System.Linq;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    /// <summary>
    /// Undo action for adding a reference image.
    /// </summary>
    public class AddReferenceImageAction : ReferenceImageUndoAction
    {
        /// <summary>
        /// Wraps the image in a one-element sequence so the base list holds it at index 0, which
        /// redo reads.
        /// </summary>
        public AddReferenceImageAction(ReferenceImage referenceImage, IReferenceImageService referenceImageService) :
            base(Enumerable.Repeat(referenceImage, 1), referenceImageService)
        {
        }

        public override void undo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.Legacy);
        }

        public override void redo()
        {
            ReferenceImageService.AddReferenceImage(ReferenceImages[0], UndoType.Legacy);
        }
    }
}
