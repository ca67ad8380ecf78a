/*
 * Contract for an object with a settable Matrix4x4 and a TransformChanged event.
 */
using System;
using UnityEngine;

namespace Studio.Common
{
    public interface ITransformable
    {
        Matrix4x4 TransformMatrix { get; set; }

        event Action TransformChanged;
    }
}
