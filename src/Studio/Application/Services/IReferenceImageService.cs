/*
 * Manages reference images: loading one from a path, adding and removing them, and setting overlay
 * and opacity. Each change takes an UndoType, and additions and removals are announced through the
 * two events.
 */
using Studio.DataModel.Model;
using System;
using System.Collections.Generic;

namespace Studio.Application.Services
{
    public interface IReferenceImageService
    {
        event Action<ReferenceImage> ReferenceImageAdded;
        event Action<ReferenceImage> ReferenceImageRemoved;

        ReferenceImage LoadReferenceImage(string imagePath);
        /// <summary>
        /// NewAction records its own undoable step, and SubAction records within an existing
        /// action. None is the placeholder value.
        /// </summary>
        void AddReferenceImage(ReferenceImage referenceImage, Actions.UndoType undoType);
        bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, Actions.UndoType undoType);
        bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value, Actions.UndoType undoType);
        bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value, Actions.UndoType undoType);

        /// <summary>
        /// Gets reference images that are loaded together with model file.
        /// </summary>
        IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages();
    }
}
