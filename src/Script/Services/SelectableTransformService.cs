/*
 * Captures the starting transforms of selectables during an edit and turns them into one undo
 * action when the edit ends. Callers begin with BeginTransformingSelectable or
 * BeginTransformingSelectables, move the items, and then call EndTransformingSelectables. That
 * call pairs each starting matrix with one built from the item's current position, rotation and
 * scale. The pending map is the state shared between these calls, and TryGetInitialTransform reads
 * it while the edit is in progress.
 */
using System;
using System.Collections.Generic;
using Script.UndoRedo.Selectables;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.DataModel.Model;

namespace Script.Services
{
    public class SelectableTransformService : ISelectableTransformService, Zenject.IInitializable, IDisposable
    {
        public static SelectableTransformService Instance { get; private set; }

        private readonly global::UndoRedo.IActionTrackingService _actionTrackingService;
        /// <summary>
        /// Null when no edit is in progress. It is created by the first begin call and set back to
        /// null when the edit ends.
        /// </summary>
        private Dictionary<ISelectable, UnityEngine.Matrix4x4> _initialTransforms = null;

        public SelectableTransformService(global::UndoRedo.IActionTrackingService actionTrackingService)
        {
            _actionTrackingService = actionTrackingService;
        }

        public void BeginTransformingSelectables(IReadOnlyList<ISelectable> selectables)
        {
            foreach (var selectable in selectables)
            {
                BeginTransformingSelectable(selectable);
            }
        }

        public void BeginTransformingSelectable(ISelectable selectable)
        {
            if (_initialTransforms == null)
            {
                _initialTransforms = new Dictionary<ISelectable, UnityEngine.Matrix4x4>();
            }

            // A second begin for the same selectable keeps the first matrix, so undo returns the
            // item to where the edit started.
            if (_initialTransforms.ContainsKey(selectable))
            {
                return;
            }

            _initialTransforms.Add(selectable, UnityEngine.Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale));
        }

        /// <summary>
        /// Returns false when nothing was begun. The map is dropped even with UndoType.None, so the
        /// next begin starts a new edit.
        /// </summary>
        public bool EndTransformingSelectables(UndoType undoType)
        {
            if (_initialTransforms == null)
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                var finishTransforms = new Dictionary<ISelectable, UnityEngine.Matrix4x4>();
                foreach (var selectable in _initialTransforms.Keys)
                {
                    finishTransforms.Add(selectable, UnityEngine.Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale));
                }

                var undoAction = new TransformSelectablesAction(_initialTransforms, finishTransforms);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            // The field is set to null rather than cleared, which leaves the dictionary passed to
            // the action intact.
            _initialTransforms = null;

            return true;
        }

        public bool TryGetInitialTransform(ISelectable selectable, out UnityEngine.Matrix4x4 transform)
        {
            if ((_initialTransforms != null) && _initialTransforms.TryGetValue(selectable, out transform))
            {
                return true;
            }

            // Outside an edit, or for a selectable that was never begun, the result is identity
            // and the method returns false.
            transform = UnityEngine.Matrix4x4.identity;
            return false;
        }

        public void Initialize()
        {
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
