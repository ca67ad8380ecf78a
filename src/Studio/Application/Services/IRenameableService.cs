/*
 * Sets a custom name on a renameable item, recorded according to an UndoType.
 */
using Studio.DataModel.Model;

namespace Studio.Application.Services
{
    public interface IRenameableService
    {
        bool SetCustomName(IRenameable renameable, string newName, Actions.UndoType undoType);
    }
}
