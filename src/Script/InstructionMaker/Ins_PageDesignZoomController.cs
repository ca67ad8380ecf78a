using System;
using UnityEngine;

namespace Script.InstructionMaker
{
    /// <summary>
    /// Zoom of the page design view, shared by the page view, its tool bar and the shortcuts.
    /// </summary>
    public class Ins_PageDesignZoomController : IZoomController
    {
        public const float MinZoomValue = 0.1f;
        public const float MaxZoomValue = 4.0f;

        /// <summary>
        /// The zoom buttons move by this much.
        /// </summary>
        public const float ZoomStep = 0.1f;

        public float ZoomValue { get; private set; } = 1.0f;

        public event Action ZoomValueChanged;

        public bool TrySetZoomValue(float value)
        {
            if (float.IsNaN(value))
            {
                return false;
            }

            var newValue = Mathf.Clamp(value, MinZoomValue, MaxZoomValue);
            if (Mathf.Approximately(newValue, ZoomValue))
            {
                return false;
            }

            ZoomValue = newValue;
            ZoomValueChanged?.Invoke();
            return true;
        }

        public bool TryZoomIn()
        {
            return TrySetZoomValue(ZoomValue + ZoomStep);
        }

        public bool TryZoomOut()
        {
            return TrySetZoomValue(ZoomValue - ZoomStep);
        }
    }
}
