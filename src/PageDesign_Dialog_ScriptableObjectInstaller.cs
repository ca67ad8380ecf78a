/*
 * Zenject installer asset that binds the page setup dialog factory to the assigned prefab.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "PageDesign_Dialog_ScriptableObjectInstaller", menuName = "Installers/PageDesign_Dialog_ScriptableObjectInstaller")]
public class PageDesign_Dialog_ScriptableObjectInstaller : ScriptableObjectInstaller<PageDesign_Dialog_ScriptableObjectInstaller>
{
    [SerializeField]
    [Tooltip("Instruction Page Setup Dialog UI Prefab")]
    private Ins_PageSetupDialog insPageSetupDialogPrefab;

    public override void InstallBindings()
    {
        // Transient binding: each factory Create call instantiates a new copy of the prefab and
        // injects its dependencies.
        Container
            .BindFactory<Ins_PageSetupDialog, Ins_PageSetupDialog_Factory>()
            .FromComponentInNewPrefab(insPageSetupDialogPrefab)
            .AsTransient();
    }
}
