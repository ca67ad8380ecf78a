using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Script.PriviNex.Analytics;
using Script.Services;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Startup.StaticInstallers;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// Build-mode menu items run through MenuHandler.Current, on a model opened through the loader
    /// chain, with the services the action reaches bound as the installers bind them.
    /// </summary>
    [Collection("Engine")]
    public class MenuHandlerTests : IDisposable
    {
        // The action history the analytics service keeps goes to a preferences file of the test.
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly DiContainer _container;
        private readonly LDrawFile _file;

        public MenuHandlerTests()
        {
            _container = _scene.Container;
            // Two bricks of a block the file itself defines, so no parts library is needed for
            // their models.
            _file = _scene.OpenModel("house.mpd",
                "0 FILE house.ldr",
                "0 Little house",
                "0 Name: house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "0 NOFILE",
                "0 FILE block.ldr",
                "0 Block",
                "0 Name: block.ldr",
                "0 NOFILE");
        }

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void SelectAllThenDelete_RemovesEveryPartFromTheModelAndRecordsItForUndo()
        {
            var selection = _container.Resolve<SelectionManager>();
            var undoRedo = _container.Resolve<IUndoRedoService>();
            var parts = _file.ActiveModel.SubLDrawPartsList.ToList();

            MenuHandler.Current.handleMenuSelection("Select All");

            Assert.Equal(2, selection.SelectingCount);

            MenuHandler.Current.handleMenuSelection("Delete");

            Assert.Empty(_file.ActiveModel.SubLDrawPartsList);
            Assert.All(parts, part => Assert.True(part.IsRemoved));
            Assert.Equal(0, selection.SelectingCount);
            Assert.False(undoRedo.IsUndoStackEmpty);
            Assert.True(_file.IsModified);
        }

        [Fact]
        public void Undo_PutsTheDeletedPartsBackInTheirStepInTheirOrder()
        {
            var parts = _file.ActiveModel.SubLDrawPartsList.ToList();
            MenuHandler.Current.handleMenuSelection("Select All");
            MenuHandler.Current.handleMenuSelection("Delete");

            MenuHandler.Current.handleMenuSelection("Undo");

            Assert.Equal(parts, _file.ActiveModel.SubLDrawPartsList);
            Assert.All(parts, part => Assert.Same(_file.ActiveModel.Steps[0], part.ParentStep));
            Assert.True(_container.Resolve<IUndoRedoService>().IsUndoStackEmpty);
        }

        [Fact]
        public void Delete_WithNothingSelected_LeavesTheModelAndTheUndoStackAlone()
        {
            MenuHandler.Current.handleMenuSelection("Delete");

            Assert.Equal(2, _file.ActiveModel.SubLDrawPartsList.Count);
            Assert.True(_container.Resolve<IUndoRedoService>().IsUndoStackEmpty);
        }

        /// <summary>
        /// Binds an empty value for each service the given classes take that nothing bound yet.
        /// </summary>
        /// <summary>
        /// The build-mode services the menu and key actions reach, bound as the installers bind them
        /// around the opened file, then the build-mode scene's scripts started by the first frame.
        /// </summary>
        internal static void InstallBuildMode(DiContainer container, string dataDirectory, LDrawFile file)
        {
            // StudioInstaller and StudioMonoInstaller bind these; the services that none of the
            // actions reaches (renderers, exporters, dialogs, back ends) are left empty.
            StudioSignalBusInstaller.Install(container);
            LoadedFileServiceInstaller.Install(container);
            container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(dataDirectory));
            container.BindInterfacesTo<FileSystemService>().AsSingle();
            container.BindInterfacesTo<EventTrackingHelper>().AsSingle();
            container.BindInterfacesTo<ExternalLinksService>().AsSingle();
            container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();
            container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
            container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
            container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy();
            container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
            container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
            container.BindInterfacesAndSelfTo<UndoRedoService>().AsSingle();
            BindNothingForTheOtherServicesOf(container, typeof(MenuHandler), typeof(CollaborationManager), typeof(BelleMex), typeof(BelleMexWrapper),
                typeof(SubModelEditingManager), typeof(AssemblyManager), typeof(TabbarManager), typeof(ExternalLinksService));
            container.ResolveRoots();
            container.Resolve<UndoRedoService>().Initialize();
            container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);

            // The build-mode scene's scripts, injected by its context and started by the first frame.
            container.InstantiateComponentOnNewGameObject<CollaborationManager>("CollaborationManager");
            container.InstantiateComponentOnNewGameObject<MenuHandler>("MenuHandler");
            EngineLoop.RunFrame(0.02f);
        }

        internal static void BindNothingForTheOtherServicesOf(DiContainer container, params Type[] types)
        {
            const BindingFlags members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var type in types)
            {
                var parameters = type.GetConstructors().SelectMany(c => c.GetParameters())
                    .Concat(type.GetMethods(members).Where(m => m.IsDefined(typeof(InjectAttribute))).SelectMany(m => m.GetParameters()))
                    .Select(p => p.ParameterType);
                // Lists are filled from the bindings of their items, so none is bound for them.
                foreach (var service in parameters.Distinct().Where(s => !s.IsGenericType || s.GetGenericTypeDefinition() != typeof(List<>)))
                {
                    if (!container.HasBinding(service))
                    {
                        container.Bind(service).FromInstance(null);
                    }
                }
            }
        }
    }
}
