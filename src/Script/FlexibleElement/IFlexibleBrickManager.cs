/*
 * Contract for a service that exposes one active flexible LDrawPart with its head and tail parts,
 * the selected and dragged Mass, and events named for activation and deactivation. A Mass is
 * looked up from a part and a position, then moved to a new position either by force or by
 * translation. Undo support and the underlying manipulator are reached through their own
 * properties.
 */
using Script.FlexiblePartManipulator;

namespace Script.FlexibleElement
{
    public interface IFlexibleBrickManager
    {
        LDrawPart ActiveFlexibleBrick { get; }
        LDrawPart HeadBrick { get; }
        LDrawPart TailBrick { get; }
        Mass SelectedMass { get; set; }
        Mass DraggingMass { get; set; }
        bool IsDraggingMassAEndNode { get; }
        
        IFlexibleBrickUndoHandler FlexibleBrickUndoHandler { get; }
        
        event System.Action Activated;
        event System.Action Deactivated;
        event System.Action Deactivating;
        
        void ActivateFlexibleBrick(LDrawPart part);
        void DeactivateFlexibleBrick();
        bool IsEndNode(LDrawPart part);

        void RemoveForceToFlexibleMass();
        Mass GetMass(LDrawPart part, UnityEngine.Vector3 position);
        void ForceAFlexibleMass(Mass mass, UnityEngine.Vector3 newPos);
        void TranslateAFlexibleMass(Mass mass, UnityEngine.Vector3 newPos);
        
        IFlexiblePartManipulator ActiveFlexiblePartManipulator { get; }
    }
}
