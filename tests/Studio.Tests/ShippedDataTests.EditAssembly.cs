using System.Linq;
using Script.Services;
using Services.LDraw;
using Studio.Application.Services;
using Studio.Application.Services.Physics;
using Studio.Application.Signals.FileState;
using Studio.Connectivity;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        [Fact]
        public void EditAssembly_TheAssemblysOwnMeshLeavesItsSubPartsToTheirElements()
        {
            var file = Open("assy.ldr", "1 16 0 0 0 1 0 0 0 1 0 0 0 1 hingeassy.dat");
            var assembly = file.ActiveModel.SubLDrawPartsList.Single();
            var meshes = new LDrawModelMeshService(_container.Resolve<IColorLibrary>(), new LDrawModelFlattener());

            // A pick inside the assembly under edit lands on hingetop's element, not on a copy of it in the assembly's collider mesh.
            Assert.Null(meshes.GetMeshSetForModel(assembly.Model).FaceMesh);
            var top = assembly.Model.SubLDrawPartsList.Single(p => p.PartName == "hingetop.dat");
            Assert.NotNull(meshes.GetMeshSetForModel(top.Model).FaceMesh);
        }

        [Fact]
        public void EditAssembly_ItsPartsFillTheConnectionMapSoTheTopTurnsOnItsHinge()
        {
            BindConnectivity();
            _container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle();
            _container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
            _container.BindInterfacesTo<LDrawCopier>().AsSingle();
            _container.Bind<SelectionManager>().FromInstance(null);
            _container.Bind<BelleMexWrapper>().FromInstance(null);
            var file = Open("assy.ldr", "1 16 0 0 0 1 0 0 0 1 0 0 0 1 hingeassy.dat");
            var database = _container.Resolve<IConnectivityDatabaseService>();
            database.Initialize();
            EngineScene.RunFramesUntil(() => database.IsPhysicsForModelLoaded("hingebase.dat") && database.IsPhysicsForModelLoaded("hingetop.dat"), 20);
            var manager = _container.Resolve<GlobalConnectivityManager>();
            manager.Initialize();
            _container.Resolve<SignalBus>().Fire<FileFullyLoadedSignal>();
            var assemblies = _container.Resolve<AssemblyManager>();

            // Edit in place (the assembly palette's button, BelleMexWrapper.EditAssemblyBrick): the map takes the parts of its copy.
            assemblies.EditingPart = file.ActiveModel.SubLDrawPartsList.Single();

            // The rotation tool's pivot for the selected top: its hinge on the base, turning the top alone.
            var top = assemblies.EditingPart.Model.SubLDrawPartsList.Single(p => p.PartName == "hingetop.dat");
            var hinge = top.CachedConnectivityList.OfType<Hinge>().Single();
            Assert.Single(manager.getDirectlyConnectedConnectivitiesWithRotatible(hinge));
            Assert.Equal(new[] { top }, manager.getConnectedPartsForRotation(hinge));
        }
    }
}
