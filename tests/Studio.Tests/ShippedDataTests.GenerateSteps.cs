/*
 * Checks step generation on three shipped 2 x 2 bricks placed in one step, each 24 units above the
 * last. The connectivity services are bound into the test container, their physics data is loaded,
 * and the file-loaded signal is fired. The dividing method is then called with the connectivity
 * service lent to the project container for that call only.
 */
using System.Linq;
using Services;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>Generate steps divides a one-step stack of the shipped bricks bottom-up, by their connections.</summary>
        [Fact]
        public void GenerateSteps_DividesAOneStepStackBottomUp()
        {
            Studio.Common.StudioCommonInstaller.Install(_container);
            Studio.Connectivity.ConnectivityInstaller.Install(_container);
            _container.Bind<StudioPath.CustomConnectivityDirectory>().FromInstance(new StudioPath.CustomConnectivityDirectory(System.IO.Path.Combine(_work, "Connectivity")));
            _container.BindInterfacesTo<Studio.Application.Services.Physics.ConnectivityDatabaseService>().AsSingle();
            _container.BindInterfacesTo<Studio.Application.Services.Physics.ConnectivityCopier>().AsSingle();
            _container.BindInterfacesTo<BrickConnectivityService>().AsSingle();
            _container.BindInterfacesAndSelfTo<GlobalConnectivityManager>().AsSingle();
            var file = Open("onestep.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat",
                "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubParts).ToList();
            var database = _container.Resolve<Studio.Application.Services.Physics.IConnectivityDatabaseService>();
            database.Initialize();
            // Waits, with a limit of 20, until every part's physics data has loaded.
            EngineScene.RunFramesUntil(() => parts.All(part => database.IsPhysicsForModelLoaded(part.PartName)), 20);
            _container.Resolve<GlobalConnectivityManager>().Initialize();
            // Fired after Initialize, as in the connectivity test, so the manager sees the loaded
            // file.
            _container.Resolve<SignalBus>().Fire<Studio.Application.Signals.FileState.FileFullyLoadedSignal>();

            // The connectivity tool takes the service from the project's container, as the program binds it there.
            var project = ProjectContext.Instance.Container;
            project.Bind<IBrickConnectivityService>().FromInstance(_container.Resolve<IBrickConnectivityService>());
            System.Collections.Generic.List<System.Collections.Generic.List<LDrawPart>> steps;
            try
            {
                steps = Ins_StepEditor_Viewport_UI.DivideIntoSteps_ChunkByDownwardConnection(true, 5, false, parts);
            }
            finally
            {
                // Unbound in finally so later tests in the collection don't find it in the shared
                // project container.
                project.Unbind<IBrickConnectivityService>();
            }

            // Assert.Single fails unless every step holds exactly one part, and the bottom brick
            // must come first.
            Assert.Equal(new[] { parts[0], parts[1], parts[2] }, steps.Select(step => Assert.Single(step)).ToArray());
        }
    }
}
