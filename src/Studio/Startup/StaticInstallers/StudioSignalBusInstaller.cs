/*
 * Installs Zenject's signal bus into the container and declares the signal types the studio fires.
 * They are grouped into commonly used app-wide signals and custom signals for primitives, steps,
 * parts, colors, model bounds and file state.
 */
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Studio.Startup.Utility;
using Zenject;

namespace Studio.Startup.StaticInstallers
{
    /// <summary>
    /// Deriving from Installer of itself provides the static
    /// StudioSignalBusInstaller.Install(container) call that runs it from another installer.
    /// </summary>
    public class StudioSignalBusInstaller : Installer<StudioSignalBusInstaller>
    {
        public override void InstallBindings()
        {
            #region Commonly Used Signals

            // The bus is installed before the declarations below, which register signal types
            // against it.
            SignalBusInstaller.Install(Container);

            Container.DeclareSignal<KeyboardShortcutsUpdatedSignal>();
            Container.DeclareSignal<NewPartsDownloadedSignal>();
            Container.DeclareSignal<UnityAnalyticsDataDeletionRequestedSignal>();
            Container.DeclareSignal<LoginStateChangedSignal>();
            Container.DeclareSignal<HomeScreenOpenSignal>();
            Container.DeclareSignal<HomeScreenClosedSignal>();
            Container.DeclareSignal<TryingToQuitSignal>();
            Container.DeclareSignal<ColorMapChangedSignal>();
            Container.DeclareSignal<ViewportLayoutChangedSignal>();
            Container.DeclareSignal<ContextSignal>();
            Container.DeclareSignal<FeatureTagActivatedSignal>();
            Container.DeclareSignal<BrickMetaInfoUpdatedSignal>();
            Container.DeclareSignal<BuildModeFullyLoadedSignal>();

            #endregion

            #region Custom Signals
            Container.DeclareSignal<PrimitivesAddedSignal>();
            Container.DeclareSignal<PrimitivesRemovedSignal>();
            Container.DeclareSignal<PrimitivesTransformChangedSignal>();
            Container.DeclareSignal<PrimitivesVisibilityChangedSignal>();
            Container.DeclareSignal<PrimitivesColorChangedSignal>();

            Container.DeclareSignal<StepsReorderedSignal>();
            Container.DeclareSignal<StepsAddedSignal>();
            Container.DeclareSignal<StepsRemovedSignal>();

            Container.DeclareSignal<PartAddedSignal>();
            Container.DeclareSignal<PartRemovedSignal>();
            Container.DeclareSignal<PartsModelChangedSignal>();
            Container.DeclareSignal<LoadedModelColorsChangedSignal>();

            Container.DeclareSignal<ModelBoundsUpdatedSignal>();

            Container.DeclareSignal<BuildingPaletteColorChangedSignal>();
            Container.DeclareSignal<CurrentColorChangedSignal>();

            Container.DeclareSignal<AllFilesClosedSignal>();
            Container.DeclareSignal<FileClosedSignal>();
            Container.DeclareSignal<PrepareFileLoadingSignal>();
            Container.DeclareSignal<FileLoadingSignal>();
            Container.DeclareSignal<FileFullyLoadedSignal>();
            Container.DeclareSignal<FileLoadingProgressChangedSignal>();

            // DeclareSignalWithInterfaces also lets handlers subscribe through the interfaces
            // ApplicationStartSignal implements, not only through its concrete type.
            Container.DeclareSignalWithInterfaces<ApplicationStartSignal>();
            #endregion
        }
    }
}
