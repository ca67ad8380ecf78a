using System;
using Studio.DataModel.Model;
using Zenject;

namespace Script.UI_Script.RotationTool
{
    /// <summary>
    /// Rotate gizmo for a selected non-brick object (a selectable such as a reference image).
    /// </summary>
    public interface IRotationToolSelectable
    {
        ISelectable TargetObject { get; set; }

        event Action OnDestroyed;

        void AddRotationAxis(RotationArrowAxisT axisT = RotationArrowAxisT.Y);

        void UpdateTargetPositionNRotation();

        void Destroy();

        public enum RotationArrowAxisT
        {
            X,
            Y,
            Z
        }

        public class Factory : PlaceholderFactory<IRotationToolSelectable>
        {
        }
    }
}
