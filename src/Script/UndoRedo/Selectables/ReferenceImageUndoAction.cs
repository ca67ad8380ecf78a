/*
 * Base for reference-image undo actions, holding the images and the service used to add or remove
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.UndoRedo.Selectables
{
    public abstract class ReferenceImageUndoAction : UndoAction
    {
        protected readonly List<ReferenceImage> ReferenceImages;
        protected readonly IReferenceImageService ReferenceImageService;

        protected ReferenceImageUndoAction(IEnumerable<ReferenceImage> referenceImages,
            IReferenceImageService referenceImageService)
        {
            // ToList copies the sequence into a new list once, so later changes to the source do
            // not alter it and subclasses can index it.
            ReferenceImages = referenceImages.ToList();
            ReferenceImageService = referenceImageService;
        }
    }
}
