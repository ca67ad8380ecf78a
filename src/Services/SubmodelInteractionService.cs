/*
 * Moves parts into a submodel, asking the user first when that submodel is placed more than once
 * in the world. The result is false when no part can be moved or the dialog is cancelled.
 * Otherwise it is whatever MovePartsIntoSubmodel returns.
 */
using Cysharp.Threading.Tasks;
using Script.UI_Script.PopUpDialog;
using Studio.Application.Actions;
using System.Collections.Generic;

namespace Services
{
    public class SubmodelInteractionService : ISubmodelInteractionService
    {
        private readonly ISubmodelService _submodelService;
        private readonly YesNoDialog_Factory _yesNoDialogFactory;

        public SubmodelInteractionService(
            ISubmodelService submodelService,
            YesNoDialog_Factory yesNoDialogFactory)
        {
            _submodelService = submodelService;
            _yesNoDialogFactory = yesNoDialogFactory;
        }

        public async UniTask<bool> MovePartsIntoSubmodelWithDialog(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType)
        {
            // Only the parts the submodel service accepts are moved; the rest of the input is
            // ignored.
            var partsList = _submodelService.GetPartsMovableIntoSubmodel(parts, submodel);

            // Early return if there are no parts to be moved!
            if (partsList.Count == 0)
            {
                return false;
            }

            // Without showing a dialog box we can safely early-return!
            if (!submodel.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                // A single instance has nothing to share the change with, so the move runs with
                // its last argument false and no dialog is shown.
                return _submodelService.MovePartsIntoSubmodel(partsList, submodel, undoType, false);
            }

            bool? result = null;
            YesNoDialog dialog = _yesNoDialogFactory.Create(new YesNoDialogInitializationData
            {
                Title = "Affecting multiple instances",
                Text = "This submodel has multiple instances. Do you want to apply to all instances?",
                YesText = "Apply to all.",
                NoText = "Unlink this submodel",
            });

            // The dialog's flag is inverted: "Apply to all" (true) passes false, and "Unlink this
            // submodel" (false) passes true.
            dialog.OnSubmit += b => { result = _submodelService.MovePartsIntoSubmodel(partsList, submodel, undoType, !b); };
            dialog.OnCancel += () => { result = false; };

            // Polls once per frame until the submit or cancel handler sets result.
            await UniTask.WaitUntil(() => result.HasValue);

            return result.Value;
        }
    }
}
