/*
 * Installs the build-mode scene's bindings into the Zenject container, starting with the base
 * StudioForAllInstaller and then checking the serialized inspector references. The remaining
 * bindings hand scene objects and paths to services. The IfNotBound calls return null when a
 * binding already exists, and the ?. operator then skips the rest of that chain, so earlier
 * bindings win. The platform picks the shortcut asset, and a feature flag picks the color finder.
 */
using System.Text;
using Beltarel.Core;
using Ionic.Zlib;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Utility;
using Studio.Common.Path;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.Presentation.Configuration;
using Studio.Presentation.Services;
using Studio.Presentation.VideoPlayback;
using Studio.View.Dialogs;
using Script.Supports;
using Studio.Startup.StaticInstallers;
using Studio.Startup.Utility;
using Studio.UI.Handler;
using Studio.View.Data;
using UI_Script.Toolkit;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Application = UnityEngine.Application;
using ColorPaletteFilterConfig = Script.UI_Script.RightPanel.ColorPalette.ColorPaletteFilterConfig;
using Debug = UnityEngine.Debug;
using StepListFilterConfig = Script.UI_Script.RightPanel.StepList.StepListFilterConfig;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Build-mode scene installer; validates inspector fields, then binds palettes, wanted lists,
    /// login, shortcuts, cursors, color finder and materials.
    /// </summary>
    public class StudioForAllMonoInstaller : MonoInstaller
    {
        #region Inspector Fields
        
        /// <summary>
        /// Scene object bound as is through FromInstance; Validate does not check it, so a null
        /// here is not reported.
        /// </summary>
        [SerializeField]
        private MouseCursorManager _mouseCursorManager;
        /// <summary>
        /// Used only when USE_OFFICIAL_PALETTE_COLOR_NAMES is off; Validate does not check it.
        /// </summary>
        [SerializeField]
        private ColorFinder _colorFinder;
        /// <summary>
        /// Passed to SketchfabManager as the DynamicPathBase object itself, not as its resolved
        /// path string.
        /// </summary>
        [FormerlySerializedAs("cachedSketchfabDataPath")]
        [SerializeField]
        private DynamicPathBase _cachedSketchfabDataPath;
        [FormerlySerializedAs("colorPaletteFilterConfigScriptableObject")]
        [SerializeField]
        private ColorPaletteFilterConfig _colorPaletteFilterConfigScriptableObject;
        /// <summary>
        /// Only its .Path string is used, read once at install time and given to PaletteDataBase.
        /// </summary>
        [FormerlySerializedAs("contestBuildingPaletteDirectory")]
        [SerializeField]
        private DynamicPathBase _contestBuildingPaletteDirectory;
        [FormerlySerializedAs("myCollectionPaletteFile")]
        [SerializeField]
        private DynamicPathBase _myCollectionPaletteFile;
        /// <summary>
        /// Its .Path becomes the constructor argument of MyCollectionPartsPaletteService.
        /// </summary>
        [FormerlySerializedAs("myCollectionPaletteLearnMoreURL")]
        [SerializeField]
        private DynamicPathBase _myCollectionPaletteLearnMoreURL;
        /// <summary>
        /// Of these two assets, only the one matching the running platform is handed to the
        /// shortcut map service.
        /// </summary>
        [FormerlySerializedAs("staticKeyboardShortcutsForMac")]
        [SerializeField]
        private StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcutsForMac;
        [FormerlySerializedAs("staticKeyboardShortcutsForWindows")]
        [SerializeField]
        private StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcutsForWindows;
        /// <summary>
        /// Bound as an instance and, unlike the color palette config, never queued for injection.
        /// </summary>
        [FormerlySerializedAs("stepListFilterConfigScriptableObject")]
        [SerializeField]
        private StepListFilterConfig _stepListFilterConfigScriptableObject;

        /// <summary>
        /// Takes effect only when no IBrickMaterialConfiguration binding exists yet.
        /// </summary>
        [Expandable]
        [SerializeField]
        private Presentation.Configuration.BrickMaterialConfiguration _brickMaterialConfiguration;
        
        #endregion

        public override void InstallBindings()
        {   
            // The base installer goes in before validation, so its bindings are added even if
            // validation then throws.
            Installer<StudioForAllInstaller>.Install(Container);
            
            // Must run before bindings that read .Path from the palette fields;
            // _myCollectionPaletteLearnMoreURL is not checked, so its .Path below can still throw
            // on null.
            Validate();

            // Binds only the interfaces of the build-mode context service, as one shared instance.
            Container
                .BindInterfacesTo<Script.Services.ApplicationContextService.BuildModeContextService>()
                .AsSingle();
            
            // Build mode sets StudioMode to BuildMode for consumers that branch on it.
            Container
                .Bind<StudioMode>()
                .FromInstance( StudioMode.BuildMode );

            Container
                .BindInterfacesTo<GalleryCategoryService>()
                .AsSingle();
            
            // Each wanted-list binding below is skipped if the interface is already bound.
            Container
                .BindInterfacesToIfNotBound<IWantedListUploadService, WantedListUploadService>()
                ?.AsSingle();
            
            Container
                .BindInterfacesToIfNotBound<IWantedListUploadDialogService, WantedListUploadDialogService>()
                ?.AsSingle();

            Container
                .BindInterfacesToIfNotBound<Script.Services.WantedLists.IWantedListConverter, Script.Services.WantedLists.WantedListConverter>()
                ?.AsSingle();
            
            Container
                .BindInterfacesToIfNotBound<Script.Services.WantedLists.IWantedListPaletteCreator, Script.Services.WantedLists.WantedListPaletteCreator>()
                ?.AsSingle();

            // Each factory call builds a new window from the given content and title.
            Container
                .BindFactory<ITryAgainDialog.InitializationData, ITryAgainDialog, ITryAgainDialog.Factory>()
                .FromMethod((_, data) =>
                {
                    // The container argument is ignored; the window is created through its own
                    // static method.
                    return TryAgainWindow.Instantiate(data.Content,  data.Title);
                });

            // NonLazy creates the manager as soon as the container finishes building, not on first
            // use.
            Container
                .BindInterfacesAndSelfTo<SketchfabManager>()
                .AsSingle()
                .WithArguments(_cachedSketchfabDataPath)
                .NonLazy();

            // Both arguments are plain path strings resolved here; a later change to the
            // DynamicPathBase does not reach the database.
            Container
                .BindInterfacesAndSelfTo<PaletteDataBase>()
                .AsSingle()
                .WithArguments(_contestBuildingPaletteDirectory.Path, _myCollectionPaletteFile.Path);

            // The login service and its dialog service are bound only when no earlier binding
            // exists.
            Container
                .BindInterfacesToIfNotBound<IBffLoginService, BffLoginService>()
                ?.AsSingle();

            Container
                .BindInterfacesToIfNotBound<IBffLoginDialogService, BffLoginDialogService>()
                ?.AsSingle();

            // Also bound to its own type, so consumers can ask for the concrete config class.
            Container.BindInterfacesAndSelfTo<ColorPaletteFilterConfig>()
                .FromInstance(_colorPaletteFilterConfigScriptableObject)
                .AsSingle();

            // The scriptable object is not created by the container, so it is queued for field and
            // method injection explicitly.
            Container.QueueForInject(_colorPaletteFilterConfigScriptableObject);

            Container.BindInterfacesAndSelfTo<StepListFilterConfig>()
                .FromInstance(_stepListFilterConfigScriptableObject)
                .AsSingle();

            // Eagerly created, like SketchfabManager.
            Container
                .BindInterfacesTo<Script.Services.MyCollectionPartsPaletteService>()
                .AsSingle()
                .WithArguments(_myCollectionPaletteLearnMoreURL.Path)
                .NonLazy();

            // Bound to itself and its interfaces and created eagerly.
            Container
                .BindInterfacesAndSelfTo<FlexibleBrickManager>()
                .AsSingle()
                .NonLazy();

            Container
                .BindInterfacesToIfNotBound<Studio.Application.Services.ILDrawModelHeaderService, LDrawModelHeaderService>()
                ?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<IPlayingVideoFactory<RenderTexture>, VideoOnRenderTextureFactory>()
                ?.AsSingle();

            // Reads the build-mode shortcut preferences, unlike the instruction-mode variant.
            Container.Bind<KeyboardShortcutPreferences>()
                .FromMethod( c => c.Container.Resolve<Preferences>().KeyboardShortcutPref );

            // Only macOS editor and player use the Mac asset; all other platforms use the Windows
            // one.
            switch ( UnityEngine.Application.platform )
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    // WithArguments hands the Mac asset to the service constructor; the service is
                    // bound to its interfaces as one shared instance.
                    Container.BindInterfacesTo<KeyboardShortcutsMapService>()
                        .AsSingle()
                        .WithArguments( _staticKeyboardShortcutsForMac );

                    break;
                default:
                    // Same binding as the Mac branch, but with the Windows asset.
                    Container.BindInterfacesTo<KeyboardShortcutsMapService>()
                        .AsSingle()
                        .WithArguments( _staticKeyboardShortcutsForWindows );

                    break;
            }

            // Reuses the serialized scene object rather than creating a new one.
            Container.BindInterfacesTo<MouseCursorManager>()
                .FromInstance( _mouseCursorManager )
                .AsSingle();

            // The two IColorFinder bindings are split by the same feature flag, so exactly one
            // applies for a given flag value.
            Container.Bind<IColorFinder>()
                .To<Script.PartnerTool.UI.ColorFinderOfficialColors.ColorFinderOfficialColorsController>()
                .WhenFeatureFlag( OptionalFeature.USE_OFFICIAL_PALETTE_COLOR_NAMES, true );

            // When the flag is off, the inspector's ColorFinder instance serves IColorFinder.
            Container.Bind<IColorFinder>()
                .FromInstance( _colorFinder )
                .WhenFeatureFlag( OptionalFeature.USE_OFFICIAL_PALETTE_COLOR_NAMES, false );

            // Uses the serialized material configuration only if none is bound.
            Container.BindInterfacesToIfNotBound<IBrickMaterialConfiguration, Presentation.Configuration.BrickMaterialConfiguration>()
                ?.FromInstance(_brickMaterialConfiguration)
                .AsSingle();
            
            // Build mode uses BrickMaterialServiceBuildMode unless a material service is already
            // bound.
            Container
                .BindInterfacesToIfNotBound<IBrickMaterialService, BrickMaterialServiceBuildMode>()
                ?.AsSingle();
            
            // The cursor handler is shared with the instruction-mode installer pattern and bound
            // only if absent.
            Container
                .BindInterfacesToIfNotBound<ICursorHandler<CursorState>, StudioCursorHandler>()
                ?.AsSingle();
        }

        /// <summary>
        /// Throws a ZenjectException naming each missing reference; it returns normally when all
        /// five checked fields are set.
        /// </summary>
        private void Validate()
        {
            // Starts false and becomes true once any check reports a missing field.
            var isMissingReference = false;

            // Collects the type names of the missing fields for the exception message.
            var sb = new StringBuilder();
            isMissingReference |= IsMissingReference(_cachedSketchfabDataPath, typeof(DynamicPathBase), sb);
            // All fields are checked without short-circuit so one exception lists every missing
            // setting by type name.
            isMissingReference |= IsMissingReference(_colorPaletteFilterConfigScriptableObject, typeof(ColorPaletteFilterConfig), sb);
            // Example: with the Sketchfab path and this config both null, sb holds
            // "DynamicPathBase, StepListFilterConfig, " at this point.
            isMissingReference |= IsMissingReference(_stepListFilterConfigScriptableObject, typeof(StepListFilterConfig), sb);
            isMissingReference |= IsMissingReference(_myCollectionPaletteFile, typeof(DynamicPathBase), sb);
            isMissingReference |= IsMissingReference(_contestBuildingPaletteDirectory, typeof(DynamicPathBase), sb);

            // Thrown after all checks, so the message lists every missing field, not just the
            // first.
            if (isMissingReference)
                throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Missing Settings: {sb}");
        }

        /// <summary>
        /// Returns true and appends type.Name to sb when fieldReference is missing; returns false
        /// otherwise.
        /// </summary>
        private bool IsMissingReference(object fieldReference, System.Type type, StringBuilder sb)
        {
            // Only null counts as missing here; empty paths pass.
            if (fieldReference is UnityEngine.Object unityObject ? unityObject != null : fieldReference != null)
                return false;

            // Each name is followed by a comma and space, including the last one in the message.
            sb.Append($"{type.Name}, ");

            return true;
        }
    }
}
