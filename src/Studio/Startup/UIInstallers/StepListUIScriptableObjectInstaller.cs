/*
 * Binds a factory that creates step list reference image items from a prefab, placed under a
 * parent Transform given at Create time.
 */
using Script.UI_Script.RightPanel.StepList;
using UnityEngine;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    [CreateAssetMenu(
        fileName = "StepListUIScriptableObjectInstaller", 
        menuName = "Installers/StepListUIScriptableObjectInstaller")]
    public class StepListUIScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private global::StepList_ReferenceImageItem _referenceImageItemPrefab;

        public override void InstallBindings()
        {
            Container.BindFactory<Transform, global::StepList_ReferenceImageItem, StepList_ReferenceImageItem_Factory>()
                .FromMethod((container, parent) =>
                {
                    // The container instantiates the prefab and injects the new component;
                    // SetParent with false keeps the item's local position values instead of its
                    // world ones, and its scale is then reset to one.
                    var item = container.InstantiatePrefabForComponent<global::StepList_ReferenceImageItem>(_referenceImageItemPrefab);
                    var trans = item.transform;
                    trans.SetParent(parent, false);
                    trans.localScale = Vector3.one;
                    return item;
                });
        }
    }
}
