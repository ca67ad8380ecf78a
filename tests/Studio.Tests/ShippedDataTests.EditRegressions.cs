using System.Linq;
using Script.UI_Script.ActionPalette;
using Script.UI_Script.Viewport;
using Script.Services;
using Studio.Start;
using Studio.Startup.ScriptableObjectInstallers;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// With hingeassy.dat placed 80 along z and edited (the assembly palette's button), the
        /// arrow key's turn of its top about the pointed spot (the top's own place) leaves the top
        /// where it is in the assembly, as it does at the origin.
        /// </summary>
        [Fact]
        public void ArrowKeyTurnInAnAssemblyEditedAwayFromTheOrigin_TurnsAboutThePointedSpot()
        {
            BindConnectivity();
            _container.BindInterfacesTo<Services.LDraw.LDrawCopier>().AsSingle();
            var file = Open("assy.ldr", "1 16 0 0 80 1 0 0 0 1 0 0 0 1 hingeassy.dat");
            var keys = BindBuildModeTools(file).InstantiateComponentOnNewGameObject<KeyboardShortCutManager>("KeyboardShortCutManager");
            EngineLoop.RunFrame(0.02f);
            _container.Resolve<GlobalConnectivityManager>().Initialize();
            BelleMexWrapper.Instance.EditAssemblyBrick(file.ActiveModel.SubLDrawPartsList.Single());
            var top = _container.Resolve<AssemblyManager>().EditingPart.Model.SubLDrawPartsList.Single(p => p.PartName == "hingetop.dat");
            var place = top.Position;
            var selection = _container.Resolve<SelectionManager>();
            selection.addToSelection(top);
            // Where the viewport's click on the top points in the world: 80 along z.
            selection.PointingPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(place);

            // The up arrow's shortcut (Forward90 on a first start's keys): 90 degrees about the camera's right.
            keys.HandleKey(KeyCode.UpArrow);

            Assert.Equal(0f, top.TransformMatrix.m11, 3);
            Assert.True((top.Position - place).magnitude < 1e-3f);
        }

        /// <summary>
        /// X 40 typed into the move tool (opened as its key opens it, from the start's prefab) moves
        /// the selected brick there, and one undo puts it back.
        /// </summary>
        [Fact]
        public void AnXTypedIntoTheMoveToolIsTakenBackByOneUndo()
        {
            var file = Open("move.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            BindBuildModeTools(file);
            var brick = file.ActiveModel.SubLDrawPartsList.Single();
            _container.Resolve<SelectionManager>().addToSelection(brick);
            _container.Resolve<IActionPaletteService>().ActivateMoveTool();
            EngineLoop.RunFrame(0.02f);

            var x = SceneBuilder.FindByPath("ViewportPrefab(Clone)/TranslationToolPrefab(Clone)/Coordination/X").GetComponent<UIInput>();
            // A click selects the field; 40 is typed and return takes the focus away, which applies it.
            x.isSelected = true;
            x.value = "40";
            x.Submit();
            Assert.Equal(new Vector3(40, 0, 0), brick.Position);

            _container.Resolve<IUndoRedoService>().Undo();

            Assert.Equal(Vector3.zero, brick.Position);
        }

        /// <summary>
        /// A brick held by the four studs of the brick under it (the shipped connectivity) gets
        /// no rotation tool when selected: the pivot logic offers none, and no free turn either.
        /// </summary>
        [Fact]
        public void RotationToolOnABrickHeldByTheStudsOfAnUnselectedOne_OffersNoFreeTurn()
        {
            BindConnectivity();
            var file = Open("stack.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            var parts = file.ActiveModel.SubLDrawPartsList.ToList();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            EngineScene.RunFramesUntil(() => parts.All(part => database.IsPhysicsForModelLoaded(part.PartName)), 20);
            _container.Resolve<GlobalConnectivityManager>().Initialize();
            _container.Resolve<SignalBus>().Fire<Studio.Application.Signals.FileState.FileFullyLoadedSignal>();
            // The start's rotation tool prefab; the scene makes the flexible parts' manager at its start.
            BuildModeRotation.Build();
            BindBuildModeTools(file).Resolve<FlexibleBrickManager>();
            _container.Resolve<SelectionManager>().addToSelection(parts[1]);

            var palettes = _container.Resolve<IActionPaletteService>();
            palettes.ActivateRotationTool();

            Assert.False(palettes.IsRotationToolActive);
        }

        /// <summary>
        /// The editing services (BindEditing), the action palette's tools as the start fills their
        /// installer, and a viewport of the start's prefab with NGUI's camera over it.
        /// </summary>
        private DiContainer BindBuildModeTools(LDrawFile file)
        {
            BindEditing();
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);
            BuildModePanels.Build(null);
            // BindEditing left the connect tool's palette service empty: the installer binds it.
            _container.Unbind<IActionPaletteService>();
            var installer = ScriptableObject.CreateInstance<ActionPaletteToolsScriptableObjectInstaller>();
            SceneBuilder.FillSerializedFields(installer, null);
            _container.Inject(installer);
            installer.InstallBindings();
            _container.BindInterfacesAndSelfTo<FlexibleBrickManager>().AsSingle().NonLazy();
            var appearance = ScriptableObject.CreateInstance<Studio.Application.Preferences.AppearancePreferences>();
            SceneBuilder.FillSerializedFields(appearance, new DataFolders(_work, "http://127.0.0.1:9"));
            _container.Bind<Studio.Application.Preferences.IAppearancePreferences>().FromInstance(appearance);
            _container.Bind<Studio.Application.Preferences.KeyboardShortcutPreferences>().FromMethod(c => c.Container.Resolve<Preferences>().KeyboardShortcutPref);
            _container.BindInterfacesTo<Studio.Application.Services.KeyboardShortcutsMapService>().AsSingle().WithArguments(ScriptableObject.CreateInstance<Studio.Application.Configuration.StaticKeyboardShortcutsScriptableObject>());
            new GameObject("Camera_UI").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            var viewport = Object.Instantiate(Resources.CreatePrefab("ViewportPrefab", Prefabs.ByField["ViewportPrefab"])).AddComponent<Viewport>();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(Viewport), typeof(ActionPaletteService), typeof(FlexibleBrickManager),
                typeof(KeyboardShortCutManager), typeof(Script.UI_Script.MoveTool.MoveTool));
            _container.Inject(viewport);
            _container.Resolve<ViewportsManager>().ViewportList.Add(viewport);
            _container.ResolveRoots();
            return _container;
        }
    }
}
