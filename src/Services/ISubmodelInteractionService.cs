using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Actions;

namespace Services
{
    /// <summary>
    /// Dialog-driven form of ISubmodelService.MovePartsIntoSubmodel. It takes no unlink flag, and
    /// it completes only after the user has made a choice in the dialog.
    /// </summary>
    public interface ISubmodelInteractionService
    {
        /// <summary>
        /// Moves as many parts as possible into the submodel. If not all parts can be moved, this method will inform the user in a dialog and wait for him/her to make a decision
        /// Most logic can be found in this services' extension (in the Services project) and the SubmodelService's extension (in Unity.Studio.DataModel.Build)
        /// </summary>
        /// <param name="parts">List of parts to be moved into the submodel</param>
        /// <param name="submodel">Submodel the parts are to be moved into</param>
        /// <param name="undoType">Controls if undo-command should be saved or not</param>
        UniTask<bool> MovePartsIntoSubmodelWithDialog(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType);
    }
}
