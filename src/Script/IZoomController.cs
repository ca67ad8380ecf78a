using System;

namespace Script
{
    /// <summary>
    /// Zoom factor of a view (1 is 100%); ZoomValueChanged is raised after every change.
    /// </summary>
    public interface IZoomController
    {
        float ZoomValue { get; }

        event Action ZoomValueChanged;

        /// <summary>
        /// Clamps the value to the allowed range; false when the zoom did not change.
        /// </summary>
        bool TrySetZoomValue(float value);

        bool TryZoomIn();

        bool TryZoomOut();
    }
}
