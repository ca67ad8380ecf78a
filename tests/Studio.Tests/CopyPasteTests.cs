/*
 * Runs Copy and Paste through MenuHandler.Current's menu dispatch on a multi-part file opened
 * through the scene's loader. Before that, it binds the build-mode copy-and-paste service, the
 * LDraw copier, a ViewportsManager and an empty flexible-part manager into the scene container.
 * The first test adds an injected viewport and checks the pasted part's count, colour, selection
 * and offset, then undoes the paste. The second test opens no viewport and checks only that the
 * paste happens and its result is selected.
 */
using System;
using Script.UI_Script.Viewport;
using UI_Script.Viewport;
using UndoRedo;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// Edit > Copy and Paste through MenuHandler.Current, on a model opened through the loader
    /// chain, with the build mode's copy-and-paste service bound as its installer binds it.
    /// </summary>
    [Collection("Engine")]
    public class CopyPasteTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void CopyThenPaste_AddsASelectedCopyOneModuleAboveAndUndoTakesItAway()
        {
            var container = _scene.Container;
            // StudioForAllInstaller binds the service, StudioInstaller the copier; the viewport is the
            // start's prefab, injected and not under the mouse.
            container.BindInterfacesTo<BuildModeCopyNPasteService>().AsSingle();
            container.BindInterfacesTo<Services.LDraw.LDrawCopier>().AsSingle();
            // The manager is built with nulls for all three constructor arguments; only its
            // ViewportList is used here.
            var viewports = new ViewportsManager(null, null, null);
            container.Bind<ViewportsManager>().FromInstance(viewports);
            // Only a flexed flexible part's paste reaches the flexible-part manager.
            container.Bind<FlexibleBrickManager>().FromInstance(null);
            // The house holds two block instances, colour 4 at x 0 and colour 15 at x 40, and
            // block.ldr itself is empty.
            var file = _scene.OpenModel("house.mpd",
                "0 FILE house.ldr", "0 Name: house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "1 15 40 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 NOFILE",
                "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
            var viewport = UnityEngine.Object.Instantiate(UnityEngine.Resources.CreatePrefab("ViewportPrefab", Studio.Start.Prefabs.ByField["ViewportPrefab"])).AddComponent<Viewport>();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(container, typeof(Viewport));
            // The viewport is injected after the remaining services are bound, so every one of its
            // members can be resolved.
            container.Inject(viewport);
            viewports.ViewportList.Add(viewport);
            var selection = container.Resolve<SelectionManager>();
            var red = file.ActiveModel.SubLDrawPartsList[0];
            // Only the first (colour 4) part is selected, so only that part is copied.
            selection.addToSelection(red);

            // The order matters: Paste uses what Copy stored, so swapping these lines would paste
            // nothing.
            MenuHandler.Current.handleMenuSelection("Copy");
            MenuHandler.Current.handleMenuSelection("Paste");

            var parts = file.ActiveModel.SubLDrawPartsList;
            Assert.Equal(3, parts.Count);
            // The copy is added at the end of the model's part list, after the two originals.
            var copy = parts[2];
            Assert.NotSame(red, copy);
            Assert.Equal(("block.ldr", 4), (copy.PartName, copy.ColorCode));
            Assert.Equal(new[] { copy }, selection.SelectingList);
            // The copy sits at y -24 relative to the original at the origin, the offset the test
            // name calls one module above; the tolerance absorbs float error.
            Assert.True((copy.Position - new UnityEngine.Vector3(0, -24, 0)).magnitude < 1e-3f);

            // A single undo removes the whole paste, leaving the original two parts.
            container.Resolve<IUndoRedoService>().Undo();

            Assert.Equal(2, file.ActiveModel.SubLDrawPartsList.Count);
        }

        /// <summary>With no viewport open, Paste still selects the pasted copy.</summary>
        [Fact]
        public void PasteWithNoViewport_SelectsTheCopy()
        {
            var container = _scene.Container;
            container.BindInterfacesTo<BuildModeCopyNPasteService>().AsSingle();
            container.BindInterfacesTo<Services.LDraw.LDrawCopier>().AsSingle();
            // No viewport is ever added to this manager's list, so Paste runs with none open.
            container.Bind<ViewportsManager>().FromInstance(new ViewportsManager(null, null, null));
            container.Bind<FlexibleBrickManager>().FromInstance(null);
            var file = _scene.OpenModel("house.mpd",
                "0 FILE house.ldr", "0 Name: house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 NOFILE",
                "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
            var selection = container.Resolve<SelectionManager>();
            selection.addToSelection(file.ActiveModel.SubLDrawPartsList[0]);

            MenuHandler.Current.handleMenuSelection("Copy");
            MenuHandler.Current.handleMenuSelection("Paste");

            var parts = file.ActiveModel.SubLDrawPartsList;
            Assert.Equal(2, parts.Count);
            // The selection now holds only the new part at index 1; the copied original is no
            // longer selected.
            Assert.Equal(new[] { parts[1] }, selection.SelectingList);
        }
    }
}
