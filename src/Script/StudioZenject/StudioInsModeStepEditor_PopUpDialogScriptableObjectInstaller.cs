/*
 * Registers two dialog factories. Each one instantiates a dialog from its serialized prefab
 * through the container, so the new object's components receive injection. It then calls Init with
 * the data passed to the factory's Create and returns the dialog.
 */
using UnityEngine;
using Zenject;
using Script.UI_Script.PopUpDialog;
using Script.Services;

namespace Script.StudioZenject
{
    /// <summary>
    /// Bind 
    /// YesNoDialog_Factory to YesNoDialog<br />
    /// YesNoDialogWithDontShowAgainCheckBox_Factory to YesNoDialogWithDontShowAgainCheckBox
    /// </summary>
    [CreateAssetMenu(fileName = "StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller", menuName = "Installers/StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller")]
    public class StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Header("YesNoDialog Popup")]
        [SerializeField][Tooltip("YesNoDialog Popup Prefab")]
        private YesNoDialog _yesNoDialogPrefab;

        /// <summary>
        /// This prefab is serialized separately from the plain dialog prefab, and each factory uses
        /// only its own prefab.
        /// </summary>
        [SerializeField][Tooltip("YesNoDialog With Dont Show Again CheckBox Prefab")]
        private YesNoDialogWithDontShowAgainCheckBox yesNoDialogWithDontShowAgainCheckBoxPrefab;
        
        public override void InstallBindings()
        {
            // FromMethod receives the container and the Create argument, and the dialog is
            // returned only after Init has run.
            Container
                .BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialog_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var dialog = container.InstantiatePrefabForComponent<YesNoDialog>(_yesNoDialogPrefab);
                    dialog.Init(yesNoDialogInitializationData);
                    return dialog;
                });
            // Same pattern as above for the variant with a don't-show-again checkbox, using its
            // own prefab field.
            Container
                .BindFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox, YesNoDialogWithDontShowAgainCheckBox_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var dialog = container.InstantiatePrefabForComponent<YesNoDialogWithDontShowAgainCheckBox>(yesNoDialogWithDontShowAgainCheckBoxPrefab);
                    dialog.Init(yesNoDialogInitializationData);
                    return dialog;
                });
        }
    }
}
