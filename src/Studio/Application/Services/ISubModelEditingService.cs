/*
 * Reports what is being edited (a part, a submodel or assembly, or a nested submodel) and the
 * parent's combined transform matrix. It raises one event when the editing target changes and a
 * second post-change event.
 */
using System;
using Studio.DataModel.Model;
using UnityEngine;

namespace Studio.Application.Services
{
    public interface ISubmodelEditingService
    {
        bool IsEditingPart { get; }
        bool IsEditingSubmodelOrAssembly { get; }
        bool IsEditingNestedSubmodel { get; }
        Matrix4x4 ParentCombinedTransformMatrix { get; }

        event Action EditingSubModelChanged;
        event Action PostEditingSubModelChanged;
        void UpdateParentCombinedTransfom();
    }
}
