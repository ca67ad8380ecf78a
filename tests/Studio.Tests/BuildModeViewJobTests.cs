using System;
using Studio.Application.Signals;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Build mode's viewport, panel and stability jobs, through the menu handler as the program joins it.</summary>
    [Collection("Engine")]
    public class BuildModeViewJobTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly Preferences _preferences = new Preferences(null, null, null, null, null);

        public BuildModeViewJobTests()
        {
            // PreferencesScriptableObjectInstaller and StudioInstaller bind these.
            _scene.Container.Bind<Preferences>().FromInstance(_preferences);
            _scene.Container.Bind<ViewportsLayoutInfo>().FromMethod(c => _preferences.ViewportsLayoutInfo);
            _scene.Container.Bind<LayoutInfo>().FromMethod(c => _preferences.LayoutInfo);
            _scene.Container.BindInterfacesAndSelfTo<ViewportsManager>().AsSingle().NonLazy();
        }

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// VW3: the menu's Add Viewport splits the single viewport in two and fires the layout
        /// signal the viewports panel rebuilds on; deleting the added one leaves one again.
        /// </summary>
        [Fact]
        public void AddViewportMakesTwoViewportsAndDeletingOneLeavesOne()
        {
            _scene.OpenModel("block.ldr", "0 Name: block.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block2.ldr");
            var layout = _preferences.ViewportsLayoutInfo;
            var changes = 0;
            _scene.Container.Resolve<SignalBus>().Subscribe<ViewportLayoutChangedSignal>(() => changes++);
            Assert.Equal(1, layout.NumOfViewport);

            MenuHandler.Current.handleMenuSelection("Viewport\nAdd Viewport");
            Assert.Equal(2, layout.NumOfViewport);
            Assert.Equal(new[] { ViewportsLayoutInfo.ViewportLayoutT.Left, ViewportsLayoutInfo.ViewportLayoutT.Right }, layout.Positions);

            // Delete Viewport removes the current one, here the added right half.
            _scene.Container.Resolve<ViewportsManager>().RemoveViewport(1);
            Assert.Equal(1, layout.NumOfViewport);
            Assert.Equal(ViewportsLayoutInfo.ViewportLayoutT.Single, layout.Positions[0]);
            Assert.Equal(2, changes);
        }
    }
}
