/*
 * Undo contract in which BeginTransforming and EndTransforming bracket an edit, and control-point
 * lock states are passed as parallel arrays.
 */
namespace Script.FlexibleElement
{
    public interface IFlexibleBrickUndoHandler
    {
        void BeginTransforming();
        
        void EndTransforming();

        void LockOrUnlockControlPoints(int[] controlPointIndices, bool[] newStates);
    }
}
