/*
 * Adds and removes IUndoAction entries with a tracking service.
 */
namespace UndoRedo
{
    public interface IActionTrackingService
    {
        public void AddAction(IUndoAction action);
        
        public void RemoveUndoAction(IUndoAction action);
    }
}
