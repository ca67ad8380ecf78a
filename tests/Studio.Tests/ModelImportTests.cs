using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Studio.Tests
{
    // Import of a 3D model (sculpture import): an STL is read and voxelized into a brick world.
    public class ModelImportTests
    {
        private static string WriteCubeStl(float size)
        {
            var corners = new[]
            {
                new[] { 0f, 0f, 0f }, new[] { size, 0f, 0f }, new[] { size, size, 0f }, new[] { 0f, size, 0f },
                new[] { 0f, 0f, size }, new[] { size, 0f, size }, new[] { size, size, size }, new[] { 0f, size, size },
            };
            var faces = new[]
            {
                new[] { 0, 2, 1 }, new[] { 0, 3, 2 }, new[] { 4, 5, 6 }, new[] { 4, 6, 7 },
                new[] { 0, 1, 5 }, new[] { 0, 5, 4 }, new[] { 3, 7, 6 }, new[] { 3, 6, 2 },
                new[] { 0, 4, 7 }, new[] { 0, 7, 3 }, new[] { 1, 2, 6 }, new[] { 1, 6, 5 },
            };
            var text = new StringBuilder("solid cube\n");
            foreach (var face in faces)
            {
                text.Append("facet normal 0 0 0\nouter loop\n");
                foreach (var index in face)
                {
                    text.Append($"vertex {corners[index][0]} {corners[index][1]} {corners[index][2]}\n");
                }
                text.Append("endloop\nendfacet\n");
            }
            text.Append("endsolid cube\n");
            var path = Path.Combine(Path.GetTempPath(), $"studio-cube-{System.Guid.NewGuid():N}.stl");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        [Fact]
        public void StlCubeIsVoxelizedIntoSurfaceCellsWithOutsideAround()
        {
            var path = WriteCubeStl(10f);
            try
            {
                var world = Import3DModel.Voxelize(path, worldSize: 10);

                Assert.NotNull(world);
                Assert.Equal(12, world.GetLength(0));
                var states = world.Cast<WorldInfo>().Where(cell => cell != null).Select(cell => cell.state).ToList();
                Assert.Contains(WorldStateT.Surface, states);
                Assert.Contains(WorldStateT.ESurface, states);
                Assert.Equal(WorldStateT.Outside, world[0, 0, 0].state);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
