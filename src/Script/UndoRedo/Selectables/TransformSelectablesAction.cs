/*
 * Stores before and after transforms per selectable as matrices and applies one set or the other
 * by decomposing each matrix into position, rotation and scale; the after set can be refreshed
 * from the selectables' current values.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.DataModel.Model;
using UnityEngine;

namespace Script.UndoRedo.Selectables
{
    public class TransformSelectablesAction : UndoAction
    {
        private readonly Dictionary<ISelectable, Matrix4x4> _newTransforms;
        private readonly Dictionary<ISelectable, Matrix4x4> _originalTransforms;

        public TransformSelectablesAction(Dictionary<ISelectable, Matrix4x4> originalTransforms,
            Dictionary<ISelectable, Matrix4x4> newTransforms)
        {
            // Both dictionaries are kept as passed, and each one applies only to its own keys.
            _originalTransforms = originalTransforms;
            _newTransforms = newTransforms;
        }

        public override void undo()
        {
            UpdateTransforms(_originalTransforms);
        }

        public override void redo()
        {
            UpdateTransforms(_newTransforms);
        }

        private void UpdateTransforms(Dictionary<ISelectable, Matrix4x4> transforms)
        {
            foreach (var transform in transforms)
            {
                transform.Key.Position = transform.Value.GetPosition();
                transform.Key.Rotation = transform.Value.rotation;
                // lossyScale reads the scale back from the matrix that TRS built.
                transform.Key.Scale = transform.Value.lossyScale;
            }
        }

        /// <summary>
        /// Grab transform values from the selectables and update stored new transforms
        /// </summary>
        public void UpdateNewTransformsToCurrent()
        {
            // Iterates a copy of the keys so entries can be overwritten during the loop; only
            // selectables already present are refreshed.
            foreach (var selectable in _newTransforms.Keys.ToList())
            {
                _newTransforms[selectable] =
                    Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
            }
        }
    }
}
