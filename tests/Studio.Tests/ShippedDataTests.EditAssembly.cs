using System.Linq;
using Services.LDraw;
using Studio.Application.Services;
using Xunit;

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
    }
}
