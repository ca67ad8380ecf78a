using System.IO;
using System.Linq;
using Script.Services;
using Services;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Startup.Utility;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// Once the model is fully loaded, the colour service StudioForAllInstaller binds lists the
        /// model's colours at its late tick, and "colour used in the model no. 2", chosen as its key
        /// does with nothing selected, becomes the current colour.
        /// </summary>
        [Fact]
        public void ColourUsedInTheModelNumberTwo_BecomesTheCurrentColour()
        {
            Open("colours.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 15 40 0 0 1 0 0 0 1 0 0 0 1 plate2x2.dat", "1 4 0 -24 0 1 0 0 0 1 0 0 0 1 brick1x2.dat");
            BindEditing();
            _container.BindInterfacesToIfNotBound<ILoadedModelColorService, LoadedModelColorService>()?.AsSingle().NonLazy();
            _container.BindInterfacesTo<SelectedColorService>().AsSingle();
            var colours = _container.Resolve<ILoadedModelColorService>();
            ((IInitializable)colours).Initialize();

            _container.Resolve<SignalBus>().Fire<FileFullyLoadedSignal>();
            ((ILateTickable)colours).LateTick();

            Assert.Equal(new[] { 4, 15 }, colours.CurrentColors);
            var current = _container.Resolve<ISelectedColorService>();
            current.SelectColor(colours.CurrentColors[1]);
            Assert.Equal(15, current.SelectedLDrawColor);
        }

        /// <summary>
        /// The viewport menu's Align > Bottom, through the key manager's align handler, puts the
        /// selected parts' bottoms level with the lowest one.
        /// </summary>
        [Fact]
        public void AlignBottomOfTheViewportMenu_LevelsTheSelectedPartsBottoms()
        {
            var file = Open("align.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 1 60 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 2 -60 0 0 1 0 0 0 1 0 0 0 1 plate2x2.dat");
            BindEditing();
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);
            var parts = file.ActiveModel.SubLDrawPartsList.ToList();
            // The world flattens each part's model as it builds its mesh, which gives the part its bounds.
            parts.ForEach(part => new Services.LDraw.LDrawModelFlattener().FlattenModel(part.Model));
            _container.Resolve<SelectionManager>().addToSelection(parts);

            new GameObject("KeyboardShortCutManager").AddComponent<KeyboardShortCutManager>().HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_BOTTOM);

            Assert.Equal(new[] { 0f, 0f, 16f }, parts.Select(part => part.TransformMatrix.m13));
        }

        /// <summary>
        /// With the shipped connectivity, the connect tool moves the selected brick so that the
        /// connection picked on it first (an anti-stud) joins the one picked on the other brick (a stud):
        /// the first brick then sits on the second.
        /// </summary>
        [Fact]
        public void ConnectTool_SnapsThePickedConnectionOfTheSelectedBrickOntoTheOthers()
        {
            BindConnectivity();
            var file = Open("connect.ldr", "1 4 -30 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 1 30 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            BindEditing();
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);
            var parts = file.ActiveModel.SubLDrawPartsList.ToList();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            EngineScene.RunFramesUntil(() => parts.All(part => database.IsPhysicsForModelLoaded(part.PartName)), 20);
            _container.Resolve<GlobalConnectivityManager>().Initialize();
            _container.Resolve<SignalBus>().Fire<FileFullyLoadedSignal>();
            var connectivity = _container.Resolve<IBrickConnectivityService>();
            parts.ForEach(connectivity.UpdateCachedConnectivityIfNeeded);
            _container.Resolve<SelectionManager>().addToSelection(parts[0]);

            var tool = _container.InstantiateComponentOnNewGameObject<ToolBar_SnapTool>("ConnectTool");
            tool.FromPart = parts[0];
            tool.FromConnectivity = parts[0].CachedAntiStudMatrixItemList[0];
            tool.ToConnectivity = parts[1].CachedStudMatrixItemList[0];

            Assert.True(tool.PerformSnap());
            Assert.Equal(new Vector3(30, -24, 0), (Vector3)parts[0].TransformMatrix.GetColumn(3));
        }

        /// <summary>The editing services the colour, align and connect jobs reach, bound as the installers bind them; the others empty.</summary>
        private void BindEditing()
        {
            _container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
            _container.BindInterfacesAndSelfTo<UndoRedoService>().AsSingle();
            _container.BindInterfacesTo<Script.PriviNex.Analytics.EventTrackingHelper>().AsSingle();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(BelleMex), typeof(BelleMexWrapper), typeof(SubModelEditingManager), typeof(AssemblyManager), typeof(SelectionManager), typeof(SelectedColorService), typeof(ToolBar_SnapTool));
            _container.ResolveRoots();
            _container.Resolve<UndoRedoService>().Initialize();
            // The scene's session manager, which every edit asks whether a shared model changed (none is shared here).
            CollaborationManager.current = new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
        }
    }
}
