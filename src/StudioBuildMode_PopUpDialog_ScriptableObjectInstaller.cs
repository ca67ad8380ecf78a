/*
 * A Zenject installer asset that registers factories for the build mode's pop-up dialogs and
 * widgets. Each factory creates a new instance from a prefab assigned to this asset in the
 * inspector. Plain factories instantiate the prefab and return its component. The yes/no dialog
 * factories take a YesNoDialogInitializationData argument and call Init with it on the new
 * instance before returning it. The installer also declares the two signals for the outcome of an
 * upload to My Models.
 */
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.RecentWidget;
using Studio.Application.Signals;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "StudioBuildMode_PopUpDialog_ScriptableObjectInstaller",
    menuName = "Installers/StudioBuildMode_PopUpDialog_ScriptableObjectInstaller")]
public class StudioBuildMode_PopUpDialog_ScriptableObjectInstaller : ScriptableObjectInstaller<StudioBuildMode_PopUpDialog_ScriptableObjectInstaller>
{
    /// <summary>
    /// Each prefab field is read inside InstallBindings, and the factory bound there uses it for
    /// every later Create call.
    /// </summary>
    [SerializeField]
    [Tooltip("Add to Wanted List dialog Prefab")]
    private AddToWantedListDialog addToWantedListDialogPrefab;

    [SerializeField]
    [Tooltip("Import 3D Model Dialog PopUp Prefab")]
    private Import3DModelDialog import3DModelDialogPrefab;

    [SerializeField]
    [Tooltip("Model Info Window Prefab")]
    private ModelInfoWindow modelInfoWindowPrefab;

    [SerializeField]
    [Tooltip("Mosaic Window Prefab")]
    private MosaicWindow mosaicWindowPrefab;

    /// <summary>
    /// Header attributes only group the fields in the inspector; they have no effect on binding.
    /// </summary>
    [Header("MenuBar/Edit/Preferences")]
    [SerializeField]
    [Tooltip("Studio Build Mode Preferences Window Prefab")]
    private PreferencesWindow preferencesWindowPrefab;

    [SerializeField]
    [Tooltip("Recently Used Parts Widget Prefab")]
    private RecentWidget recentWidget;

    [SerializeField]
    [Tooltip("Export to Sketchfab Dialog Prefab")]
    private SketchfabExporterDialog sketchfabExporterDialogPrefab;

    [Header("MenuBar/File/Sketchfab Export")]
    [SerializeField]
    [Tooltip("Sketchfab Login Dialog Prefab")]
    private SketchfabLoginDialog sketchfabLoginDialogPrefab;

    [SerializeField]
    [Tooltip("Upload to My Models Dialog Prefab")]
    private UploadToMyModelsDialog uploadToMyModelsDialogPrefab;

    [Header("YesNoDialog Popup")]
    [SerializeField]
    [Tooltip("YesNoDialog Popup Prefab")]
    private YesNoDialog yesNoDialogPrefab;

    [SerializeField]
    [Tooltip("YesNoDialog Style2 Popup Prefab")]
    private YesNoDialog yesNoDialogStyle2Prefab;

    [SerializeField]
    [Tooltip("YesNoDialog With Dont Show Again CheckBox Prefab")]
    private YesNoDialogWithDontShowAgainCheckBox yesNoDialogWithDontShowAgainCheckBoxPrefab;

    [SerializeField]
    [Tooltip("YesNoLearnMore Window Popup Prefab")]
    private YesNoLearnMoreDialog yesNoLearnMoreDialogPrefab;

    /// <summary>
    /// Runs when the container that uses this asset installs its bindings.
    /// </summary>
    public override void InstallBindings()
    {
        //Import Non-LDraw 3D Model
        this.Container.BindFactory<Import3DModelDialog, Import3DModelDialog_Factory>()
            .FromComponentInNewPrefab(this.import3DModelDialogPrefab).AsTransient();

        this.Container.BindFactory<MosaicWindow, MosaicWindow_Factory>()
            .FromComponentInNewPrefab(this.mosaicWindowPrefab).AsTransient();

        //Sketchfab Export Dialogs
        this.Container.BindFactory<SketchfabLoginDialog, SketchfabLoginDialog_Factory>()
            .FromComponentInNewPrefab(this.sketchfabLoginDialogPrefab).AsTransient();

        this.Container.BindFactory<SketchfabExporterDialog, SketchfabExporterDialog_Factory>()
            .FromComponentInNewPrefab(this.sketchfabExporterDialogPrefab).AsTransient();

        this.Container.BindFactory<UploadToMyModelsDialog, UploadToMyModelsDialog_Factory>()
            .FromComponentInNewPrefab(this.uploadToMyModelsDialogPrefab).AsTransient();

        // Zenject signals can be fired and subscribed only once they are declared, so both upload
        // outcome signals are declared here.
        this.Container.DeclareSignal<UploadToMyModelsSucceededSignal>();

        this.Container.DeclareSignal<UploadToMyModelsFailedSignal>();

        this.Container.BindFactory<ModelInfoWindow, ModelInfoWindow_Factory>()
            .FromComponentInNewPrefab(this.modelInfoWindowPrefab).AsTransient();

        this.Container.BindFactory<PreferencesWindow, PreferencesWindow_Factory>()
            .FromComponentInNewPrefab(this.preferencesWindowPrefab).AsTransient();

        // This factory takes AddToWantedListDialog.InitializationData as its Create argument.
        // Zenject passes it to the new instance as an injection argument rather than through an
        // Init call.
        this.Container.BindFactory<AddToWantedListDialog.InitializationData, AddToWantedListDialog, AddToWantedListDialog.Factory>().
            FromComponentInNewPrefab(this.addToWantedListDialogPrefab).AsTransient();

        // FromMethod replaces FromComponentInNewPrefab so that Init runs with the data before the
        // caller gets the dialog. InstantiatePrefabForComponent still injects the prefab's
        // dependencies.
        this.Container.BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialog_Factory>()
            .FromMethod((container, yesNoDialogInitializationData) =>
            {
                var instance = container.InstantiatePrefabForComponent<YesNoDialog>(this.yesNoDialogPrefab);
                instance.Init(yesNoDialogInitializationData);

                return instance;
            });

        // Same component type as the factory above but a different prefab; callers choose the
        // style by the factory type they request.
        this.Container.BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialogStyle2_Factory>()
            .FromMethod((container, yesNoDialogInitializationData) =>
            {
                var instance = container.InstantiatePrefabForComponent<YesNoDialog>(this.yesNoDialogStyle2Prefab);
                instance.Init(yesNoDialogInitializationData);

                return instance;
            });

        this.Container.BindFactory<YesNoDialogInitializationData, YesNoLearnMoreDialog, YesNoLearnMoreDialog_Factory>()
            .FromMethod((container, yesNoDialogInitializationData) =>
            {
                var instance =
                    container.InstantiatePrefabForComponent<YesNoLearnMoreDialog>(this.yesNoLearnMoreDialogPrefab);
                instance.Init(yesNoDialogInitializationData);

                return instance;
            });

        // Same pattern; the checkbox variant also takes the shared YesNoDialogInitializationData
        // type.
        this.Container.BindFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox, YesNoDialogWithDontShowAgainCheckBox_Factory>()
            .FromMethod((container, yesNoDialogInitializationData) =>
            {
                var instance = container.InstantiatePrefabForComponent<YesNoDialogWithDontShowAgainCheckBox>(
                    this.yesNoDialogWithDontShowAgainCheckBoxPrefab);
                instance.Init(yesNoDialogInitializationData);

                return instance;
            });
        
        // The container resolves factories only when they are requested, so the order of bindings
        // here does not matter.
        this.Container.BindFactory<RecentWidget, RecentWidget_Factory>()
                      .FromComponentInNewPrefab(this.recentWidget).AsTransient();
    }
}
