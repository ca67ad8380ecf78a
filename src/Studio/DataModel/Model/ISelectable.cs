using System;
using UnityEngine;

namespace Studio.DataModel.Model
{
    /// <summary>
    /// Something in the model that can be selected, moved, hidden and locked besides parts
    /// (e.g. a reference image).
    /// </summary>
    public interface ISelectable
    {
        Vector3 Position { get; set; }
        Quaternion Rotation { get; set; }
        Vector3 Scale { get; set; }

        /// <summary>
        /// Size before scaling.
        /// </summary>
        Vector3 LocalSize { get; }

        bool IsSelected { get; set; }
        bool IsHidden { get; set; }
        bool IsLocked { get; set; }

        /// <summary>
        /// Raised after Position, Rotation or Scale changes.
        /// </summary>
        event Action TransformUpdated;
    }
}
