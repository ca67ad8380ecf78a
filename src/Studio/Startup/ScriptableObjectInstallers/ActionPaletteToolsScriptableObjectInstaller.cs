/*
 * Binds the action palette service as a non-lazy singleton and registers a Zenject factory for
 * each of the six tool and palette prefabs set on this asset. Each factory's Create instantiates a
 * fresh copy of its prefab through the container, so the new object gets its dependencies
 * injected. It then returns the component on that object that implements the requested interface.
 */
using Script.UI_Script.ActionPalette;
using Script.UI_Script.MoveTool;
using Script.UI_Script.RotationTool;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    /// <summary>
    /// The menu entry lets a designer create this installer asset, and the six prefab references
    /// below are then assigned on that asset.
    /// </summary>
    [CreateAssetMenu(fileName = "ActionPaletteToolsScriptableObjectInstaller", menuName = "Installers/ActionPaletteToolsScriptableObjectInstaller")]
    public class ActionPaletteToolsScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] GameObject _rotationToolPrefab;
        [SerializeField] GameObject _rotationToolSelectablePrefab;
        [SerializeField] GameObject _translationToolPrefab;
        [SerializeField] GameObject _moveToolForFlexiblePartPrefab;
        [SerializeField] GameObject _actionPaletteForReferneceImagePrefab;
        [SerializeField] GameObject _actionPaletteForAssemblyAndFlexibleElementPrefab;

        public override void InstallBindings()
        {
            // The binding helper's result is used with a null-conditional, so when it returns null
            // AsSingle and NonLazy are skipped. Otherwise NonLazy builds the single instance when
            // the container starts rather than on first request.
            Container.BindInterfacesAndSelfToIfNotBound<IActionPaletteService, ActionPaletteService>()
                ?.AsSingle()
                .NonLazy();

            #region RotationTool

            // FromMethod runs on every Create call, so each rotation tool is a separate prefab
            // instance rather than a shared one.
            Container.BindFactory<IRotationTool, IRotationTool.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IRotationTool>(_rotationToolPrefab));

            #endregion

            #region RotationToolSelectable

            Container.BindFactory<IRotationToolSelectable, IRotationToolSelectable.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IRotationToolSelectable>(_rotationToolSelectablePrefab));

            #endregion

            #region MoveTool

            Container.BindFactory<IMoveTool, IMoveTool.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IMoveTool>(_translationToolPrefab));

            #endregion

            #region MoveToolForFlexiblePart

            Container.BindFactory<IMoveToolForFlexiblePart, IMoveToolForFlexiblePart.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IMoveToolForFlexiblePart>(_moveToolForFlexiblePartPrefab));

            #endregion

            #region ActionPaletteForReferneceImage

            Container.BindFactory<IActionPaletteForReferenceImage, IActionPaletteForReferenceImage.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IActionPaletteForReferenceImage>(_actionPaletteForReferneceImagePrefab));

            #endregion

            #region ActionPaletteForAssemblyAndFlexibleElement

            Container.BindFactory<IActionPaletteForAssemblyAndFlexibleElement, IActionPaletteForAssemblyAndFlexibleElement.Factory>()
                        .FromMethod(container => container.InstantiatePrefabForComponent<IActionPaletteForAssemblyAndFlexibleElement>(_actionPaletteForAssemblyAndFlexibleElementPrefab));

            #endregion
        }
    }
}
