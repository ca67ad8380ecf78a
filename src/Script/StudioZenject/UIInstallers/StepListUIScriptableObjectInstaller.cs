/*
 * Installs a factory that creates StepList_ReferenceImageItem instances from a serialized prefab
 * and places each one under the Transform passed to Create. The container instantiates the prefab
 * so its components are injected. The new object is then reparented with its local values kept,
 * and its local scale is reset to one.
 */
using Script.UI_Script.RightPanel.StepList;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "StepListUIScriptableObjectInstaller",
        menuName = "Installers/StepListUIScriptableObjectInstaller")]
    public class StepListUIScriptableObjectInstaller : Zenject.ScriptableObjectInstaller
    {
        /// <summary>
        /// Prefab cloned on every Create call; assigned in the inspector.
        /// </summary>
        [SerializeField] StepList_ReferenceImageItem _referenceImageItemPrefab = default!;

        public override void InstallBindings()
        {
            // The Transform argument is the parent the new item is attached to.
            Container.BindFactory<Transform, StepList_ReferenceImageItem, StepList_ReferenceImageItem_Factory>()
                .FromMethod(
                    (container, parent) =>
                    {
                        var stepListItem = container
                            .InstantiatePrefabForComponent<StepList_ReferenceImageItem>(
                                _referenceImageItemPrefab);
                        var stepListItemTransform = stepListItem.transform;
                        // With worldPositionStays false, the local position, rotation and scale
                        // are kept relative to the new parent instead of the world placement.
                        stepListItemTransform.SetParent(parent, worldPositionStays: false);
                        // Scale is then forced to one, whatever local scale the instantiated
                        // object had.
                        stepListItemTransform.localScale = Vector3.one;

                        return stepListItem;
                    });
        }
    }
}
