using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// The stability test's result panel, as the start builds it, shows once the toolbar's
        /// test runs; its second tab runs the detached-sections check (MenuHandler.RunStabilityTest),
        /// which counts a plate standing apart from a stack of two bricks as one detached section and
        /// marks it, leaving the stack as the main build; its Close ends the test and hides it.
        /// </summary>
        [Fact]
        public void StabilityTestPanel_ItsSecondTabCountsAPartStandingApart_AndCloseEndsTheTest()
        {
            BindConnectivity();
            var file = Open("detached.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 2 100 0 0 1 0 0 0 1 0 0 0 1 plate2x2.dat");
            var parts = file.ActiveModel.SubLDrawPartsList.ToList();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            EngineScene.RunFramesUntil(() => parts.All(part => database.IsPhysicsForModelLoaded(part.PartName)), 20);
            var connectivity = _container.Resolve<IBrickConnectivityService>();
            parts.ForEach(connectivity.UpdateCachedConnectivityIfNeeded);
            // The game world's drawable elements of the parts, as it makes one for each part it shows.
            var world = new GameObject("GameWorld");
            world.SetActive(false);
            GameWorld.Current = world.AddComponent<GameWorld>();
            var elements = parts.ToDictionary(part => part, part => world.AddComponent<DrawableElement>());
            GameWorld.Current.LDrawPartToDrawableElementDic = elements;
            // The simulator and the connectivity tool take their services from the project's container, as the program binds them there.
            var project = ProjectContext.Instance.Container;
            var bound = new List<System.Type>();
            foreach (var (type, service) in new (System.Type, object)[] { (typeof(SignalBus), _container.Resolve<SignalBus>()), (typeof(IBrickConnectivityService), connectivity) })
            {
                if (!project.HasBinding(type))
                {
                    project.Bind(type).FromInstance(service);
                    bound.Add(type);
                }
            }
            new Preferences(null, null, null, null, null);
            var uiRoot = new GameObject("UI Root");
            BuildModeStabilityTest.Build(uiRoot);
            var panel = uiRoot.GetComponentInChildren<StablityTestResultIndicator>(true);
            new GameObject("MenuHandler").AddComponent<MenuHandler>();
            try
            {
                EngineLoop.RunFrame(0.02f);
                // The toolbar's button starts the test, which shows the panel (its weights and
                // bounds need the back end and the world's meshes, which this test leaves out).
                MenuHandler.Current.HandleStabilityTest(0);
                EngineScene.RunFramesUntil(() => panel.gameObject.activeSelf, 20);
                UICamera.Click(panel.transform.Find("Tabs/Tab_DetachedSections").gameObject);
                EngineScene.RunFramesUntil(() => StabilitySimulator.Instance.LastTestIndex == 1 && StabilitySimulator.Instance.IsSimulationOn, 20);
                Assert.Equal("1 detached sections", panel.m_Label_DetachedSections.text);
                // The main build keeps the plain colour (47), the detached plate is marked (5).
                Assert.Equal(new[] { 47, 47, 5 }, parts.Select(part => elements[part].ColorCodeForStabilityTest));

                UICamera.Click(panel.transform.Find("Close").gameObject);
                Assert.False(StabilitySimulator.Instance.IsSimulationOn);
                Assert.False(panel.gameObject.activeSelf);
            }
            finally
            {
                bound.ForEach(type => project.Unbind(type));
                GameWorld.Current = null;
            }
        }
    }
}
