/*
 * Installs Zenject's SignalBus into the container and declares the signal types listed below. The
 * groups cover shortcuts, downloads, analytics, login, the home screen, quitting, colours, the
 * viewport, model primitives, steps, parts, model bounds and file state.
 */
using Script.StudioZenject.Signals;
using Zenject;

namespace Script.StudioZenject
{
    public class StudioSignalBusInstaller : Installer<StudioSignalBusInstaller>
    {
        public override void InstallBindings()
        {
            // This installs the SignalBus in this container before the declarations that it looks
            // up.
            SignalBusInstaller.Install(Container);

            // By default, SignalBus throws when a signal type that was not declared in this
            // container or a parent is fired, so each new signal type needs its own DeclareSignal
            // line here.
            Container.DeclareSignal<KeyboardShortcutsUpdatedSignal>();

            Container.DeclareSignal<NewPartsDownloadedSignal>();

            Container.DeclareSignal<UnityAnalyticsDataDeletionRequestedSignal>();
            
            // User auth state signals
            Container.DeclareSignal<LoginStateChangedSignal>();
            
            // Signal for when the home screen is opened
            Container.DeclareSignal<HomeScreenOpenSignal>();

            // Signal for when the home screen is closed
            Container.DeclareSignal<HomeScreenClosedSignal>();
            
            Container.DeclareSignal<TryingToQuitSignal>();
            
            Container.DeclareSignal<ColorMapChangedSignal>();
            
            Container.DeclareSignal<ViewportLayoutChangedSignal>();
            Container.DeclareSignal<ContextSignal>();
            Container.DeclareSignal<FeatureTagActivatedSignal>();
            
            // Primitives signals
            Container.DeclareSignal<Signals.Model.PrimitivesAddedSignal>();
            Container.DeclareSignal<Signals.Model.PrimitivesRemovedSignal>();
            Container.DeclareSignal<Signals.Model.PrimitivesTransformChangedSignal>();
            Container.DeclareSignal<Signals.Model.PrimitivesVisibilityChangedSignal>();
            Container.DeclareSignal<Signals.Model.PrimitivesColorChangedSignal>();
            
            // Steps signals
            Container.DeclareSignal<Signals.Model.StepsReorderedSignal>();
            Container.DeclareSignal<Signals.Model.StepsAddedSignal>();
            Container.DeclareSignal<Signals.Model.StepsRemovedSignal>();
            
            // Part model signals
            Container.DeclareSignal<Signals.Model.PartAddedSignal>();
            Container.DeclareSignal<Signals.Model.PartRemovedSignal>();
            Container.DeclareSignal<Signals.Model.PartsModelChangedSignal>();
            Container.DeclareSignal<Signals.Model.LoadedModelColorsChangedSignal>();

            Container.DeclareSignal<Signals.Model.ModelBoundsUpdatedSignal>();
            
            // signal to notify when a new color has been selected/changed
            Container.DeclareSignal<BuildingPaletteColorChangedSignal>();
            
            // This type is distinct from BuildingPaletteColorChangedSignal above, so subscribers
            // to one do not receive the other.
            Container.DeclareSignal<CurrentColorChangedSignal>();

            // FileState signals
            Container.DeclareSignal<Signals.FileState.AllFilesClosedSignal>();
            // FileState signals, like the Model ones above, are named by their partial namespace
            // path under Signals.
            Container.DeclareSignal<Signals.FileState.FileLoadingSignal>();
            Container.DeclareSignal<Signals.FileState.FileFullyLoadedSignal>();
            Container.DeclareSignal<Signals.FileState.FileLoadingProgressChangedSignal>();
        }
    }
}
