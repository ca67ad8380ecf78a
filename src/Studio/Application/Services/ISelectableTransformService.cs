/*
 * Brackets a transform edit. Begin marks one or more selectables, End closes the edit under an
 * UndoType, and TryGetInitialTransform gives a selectable's starting matrix.
 */
using Studio.DataModel.Model;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Application.Services
{
    public interface ISelectableTransformService
    {
        void BeginTransformingSelectables(IReadOnlyList<ISelectable> selectables);
        void BeginTransformingSelectable(ISelectable selectable);
        bool EndTransformingSelectables(Actions.UndoType undoType);
        bool TryGetInitialTransform(ISelectable selectable, out Matrix4x4 transform);
    }
}
