/*
 * Moves parts into a submodel part, taking an undo type and an unlink flag, and also offers a
 * yes-or-no check and the subset of parts that can be moved.
 */
using System.Collections.Generic;
using Studio.Application.Actions;

namespace Services
{
    public interface ISubmodelService
    {
        bool MovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink);
        
        bool CanMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel);
        
        List<LDrawPart> GetPartsMovableIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel);
    }
}
