using System;
using Studio.Connectivity;
using Zenject;

namespace Script.UI_Script.RotationTool
{
    /// <summary>
    /// Rotate gizmo around one connectivity point (a pivot) of the selected bricks.
    /// </summary>
    public interface IRotationTool
    {
        /// <summary>
        /// The pivot; setting it adds the Y arrow.
        /// </summary>
        IConnectivity TargetConn { get; set; }

        bool IsForHingeTool { get; set; }

        bool ShowPoseOfFlexToolOnNoneState { get; set; }

        event Action<IRotationTool> OnDestroyed;

        /// <summary>
        /// Raised when this tool opens its controller, so the other pivots' tools can close.
        /// </summary>
        event Action<IRotationTool> OnShowController;

        void AddRotationAxis(RotationArrowAxisT axisT = RotationArrowAxisT.Y);

        void UpdateTargetPositionNRotation();

        void ShowController();

        void Destroy();

        public enum RotationArrowAxisT
        {
            X,
            Y,
            Z
        }

        public class Factory : PlaceholderFactory<IRotationTool>
        {
        }
    }
}
