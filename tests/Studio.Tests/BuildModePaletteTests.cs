using System;
using System.IO;
using System.Linq;
using Script.PriviNex.Analytics;
using Script.Services;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Utility;
using Script.DataModels;
using Studio.DataModel.BackendData;
using Studio.Startup.StaticInstallers;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The step list's jobs (a step added after the current one, stepping into a submodel and back)
    /// on a model opened through the loader chain, with the services bound as the installers bind
    /// them; and the wanted lists a custom palette is imported from and exported to.
    /// </summary>
    [Collection("Engine")]
    public class BuildModePaletteTests : IDisposable
    {
        private readonly ModelFileLoadingTests _files = new ModelFileLoadingTests();
        private readonly DiContainer _container = new DiContainer();
        private readonly LDrawFile _file;

        public BuildModePaletteTests()
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", _files.Write("PlayerPrefs.json", "{}"));
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "Test", () => { });
            EngineLoop.Start();

            // A house of two steps whose second step holds a wing, a submodel the file defines.
            _file = ModelFileLoadingTests.Load(_files.Write("house.mpd",
                "0 FILE house.ldr",
                "0 Name: house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "0 STEP",
                "1 1 60 0 0 1 0 0 0 1 0 0 0 1 wing.ldr",
                "0 STEP",
                "0 NOFILE",
                "0 FILE wing.ldr",
                "0 Name: wing.ldr",
                "1 0 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "0 NOFILE",
                "0 FILE block.ldr",
                "0 Name: block.ldr",
                "0 NOFILE"));

            StudioSignalBusInstaller.Install(_container);
            LoadedFileServiceInstaller.Install(_container);
            _container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(Path.GetDirectoryName(_files.Write("unused", ""))));
            _container.BindInterfacesTo<FileSystemService>().AsSingle();
            _container.BindInterfacesTo<EventTrackingHelper>().AsSingle();
            _container.BindInterfacesTo<Studio.Application.Services.Backend.ExternalLinksService>().AsSingle();
            _container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<SubModelViewManager>().AsSingle().NonLazy();
            _container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
            _container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
            _container.BindInterfacesAndSelfTo<UndoRedoService>().AsSingle();
            foreach (var service in new[] { typeof(MenuHandler), typeof(CollaborationManager), typeof(BelleMex), typeof(BelleMexWrapper), typeof(SubModelEditingManager), typeof(AssemblyManager), typeof(TabbarManager), typeof(Studio.Application.Services.Backend.ExternalLinksService) }
                         .SelectMany(type => type.GetConstructors().SelectMany(c => c.GetParameters())
                             .Concat(type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                 .Where(m => m.IsDefined(typeof(InjectAttribute), true)).SelectMany(m => m.GetParameters())))
                         .Select(p => p.ParameterType).Distinct()
                         .Where(s => (!s.IsGenericType || s.GetGenericTypeDefinition() != typeof(System.Collections.Generic.List<>)) && !_container.HasBinding(s)))
            {
                _container.Bind(service).FromInstance(null);
            }
            _container.ResolveRoots();
            _container.Resolve<UndoRedoService>().Initialize();
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(_file);
            _container.InstantiateComponentOnNewGameObject<CollaborationManager>("CollaborationManager");
            _container.InstantiateComponentOnNewGameObject<MenuHandler>("MenuHandler");
            EngineLoop.RunFrame(0.02f);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            _files.Dispose();
        }

        [Fact]
        public void AddStep_PutsAnEmptyStepAfterTheCurrentStep()
        {
            var model = _file.ActiveModel;
            var steps = model.Steps.ToList();
            // With no step chosen in the step list, the current step is the model's last.
            Assert.Same(steps[1], BelleMex.Instance.CurrentStep);

            MenuHandler.Current.HandleAddStep();

            Assert.Equal(3, model.Steps.Count);
            Assert.Equal(steps, model.Steps.Take(2));
            Assert.Empty(model.Steps[2].SubPrimitives);
            Assert.Same(model, model.Steps[2].ParentModel);
            Assert.False(_container.Resolve<IUndoRedoService>().IsUndoStackEmpty);
        }

        [Fact]
        public void SubmodelDropDown_StepsIntoTheWingAndBackToTheMainModel()
        {
            var main = _file.ActiveModel;
            var wing = main.Steps[1].SubPrimitives.OfType<LDrawPart>().Single().Model;

            SubModelViewManager.Instance.ViewSubModel(new[] { wing });

            Assert.Same(wing, _file.ActiveModel);
            Assert.True(SubModelViewManager.Instance.IsViewingSubModel);

            SubModelViewManager.Instance.ReturnToMainModel();

            Assert.Same(main, _file.ActiveModel);
            Assert.Equal(0, SubModelViewManager.Instance.HistoryCount);
        }

        [Fact]
        public void WantedList_ExportedPaletteReadsBackWithItsPartsColoursAndQuantities()
        {
            var exported = new StringWriter();
            using (var writer = new WantedListXmlWriter(exported))
            {
                writer.WriteAsync(new WantedList
                {
                    Name = "Walls",
                    Items = new System.Collections.Generic.List<WantedItem>
                    {
                        new WantedItem { ItemNumber = "sbrick2x2", ItemType = ItemType.Part, ColorId = 2, Quantity = 4 },
                        new WantedItem { ItemNumber = "splate2x4", ItemType = ItemType.Part, ColorId = 3, Quantity = 2 },
                    },
                }).GetAwaiter().GetResult();
            }

            WantedList imported;
            using (var reader = new WantedListXmlReader(new StringReader(exported.ToString())))
            {
                imported = reader.Read();
            }

            Assert.Equal(new[] { ("sbrick2x2", 2, 4), ("splate2x4", 3, 2) }, imported.Items.Select(item => (item.ItemNumber, item.ColorId, item.Quantity)));
            Assert.All(imported.Items, item => Assert.Equal(ItemType.Part, item.ItemType));
        }

        [Fact]
        public void WantedList_AnItemWithoutItsQuantityIsRefusedOnImport()
        {
            using var reader = new WantedListXmlReader(new StringReader("<INVENTORY><ITEM><ITEMTYPE>P</ITEMTYPE><ITEMID>sbrick2x2</ITEMID></ITEM></INVENTORY>"));

            Assert.Contains("Missing required elements", Assert.ThrowsAny<Exception>(() => reader.Read()).Message);
        }
    }
}
