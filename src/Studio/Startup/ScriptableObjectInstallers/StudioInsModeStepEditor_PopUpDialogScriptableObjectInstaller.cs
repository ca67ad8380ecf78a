/*
 * Registers factories for the two yes/no pop-up dialog prefabs. Each factory creates the prefab
 * through the container, so its component is injected, then calls Init with the caller's data
 * before returning it.
 */
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller", menuName = "Installers/StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller")]
    public class StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// This prefab is used by the plain YesNoDialog factory; the checkbox variant below uses
        /// its own prefab.
        /// </summary>
        [Header("YesNoDialog Popup")]
        [SerializeField, Tooltip("YesNoDialog Popup Prefab")]
        YesNoDialog _yesNoDialogPrefab;
        
        [SerializeField, Tooltip("YesNoDialog With Dont Show Again CheckBox Prefab")]
        YesNoDialogWithDontShowAgainCheckBox yesNoDialogWithDontShowAgainCheckBoxPrefab;
        
        public override void InstallBindings()
        {
            // Init runs only after InstantiatePrefabForComponent has returned an injected
            // component, so the dialog is fully set up before the caller receives it.
            Container.BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialog_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var yesNoDialog = container.InstantiatePrefabForComponent<YesNoDialog>(_yesNoDialogPrefab);
                    yesNoDialog.Init(yesNoDialogInitializationData);
                    return yesNoDialog;
                });
            
            // This is the same create-then-Init pattern, applied to the dialog that has a "don't
            // show again" checkbox.
            Container.BindFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox, YesNoDialogWithDontShowAgainCheckBox_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var yesNoDialog = container.InstantiatePrefabForComponent<YesNoDialogWithDontShowAgainCheckBox>(yesNoDialogWithDontShowAgainCheckBoxPrefab);
                    yesNoDialog.Init(yesNoDialogInitializationData);
                    return yesNoDialog;
                });
        }
    }
}
