/*
 * Writes model files in ASCII STL and OBJ form into the temporary folder and voxelizes them with
 * Import3DModel.Voxelize. It then checks the size and cell states of the world array that comes
 * back. Each test deletes its file in a finally block, so a failing assertion leaves nothing
 * behind.
 */
using System.Globalization;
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
            // The eight corners of an axis-aligned cube with edge length size, and twelve
            // triangles, two per face.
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
                // Every facet normal is written as 0 0 0, so the vertices are all the reader has
                // to go by.
                text.Append("facet normal 0 0 0\nouter loop\n");
                foreach (var index in face)
                {
                    // The interpolation formats with the current culture. Whole sizes such as 10
                    // contain no decimal mark, so the STL text does not depend on the culture.
                    text.Append($"vertex {corners[index][0]} {corners[index][1]} {corners[index][2]}\n");
                }
                text.Append("endloop\nendfacet\n");
            }
            text.Append("endsolid cube\n");
            var path = Path.Combine(Path.GetTempPath(), $"studio-cube-{System.Guid.NewGuid():N}.stl");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// An OBJ's coordinates are read with a point as the decimal mark whatever the user's
        /// culture: on a German system a 10 x 2.5 x 10 slab stays a slab (the world 5 cells high,
        /// as the import dialog's stud-up voxelizing makes it) and is not read as 10 x 25 x 10.
        /// </summary>
        [Fact]
        public void ObjCoordinatesAreReadWithAPointAsDecimalMarkInAnyCulture()
        {
            var corners = new[] { "0 0 0", "10 0 0", "10 2.5 0", "0 2.5 0", "0 0 10", "10 0 10", "10 2.5 10", "0 2.5 10" };
            var text = new StringBuilder();
            foreach (var corner in corners)
            {
                text.Append($"v {corner}\n");
            }
            // OBJ face indices count from 1, so f 1 3 2 is the triangle of corners 0, 2 and 1.
            text.Append("f 1 3 2\nf 1 4 3\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\nf 4 8 7\nf 4 7 3\nf 1 5 8\nf 1 8 4\nf 2 3 7\nf 2 7 6\n");
            var path = Path.Combine(Path.GetTempPath(), $"studio-slab-{System.Guid.NewGuid():N}.obj");
            File.WriteAllText(path, text.ToString());
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // German uses a comma as its decimal mark, so a parser that follows the culture
                // would not read 2.5 as two and a half.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var world = Import3DModel.Voxelize(path, worldSize: 10, studUpModel: true);

                Assert.NotNull(world);
                Assert.Equal(5, world.GetLength(1));
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is put back even when an assertion
                // fails.
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void StlCubeIsVoxelizedIntoSurfaceCellsWithOutsideAround()
        {
            var path = WriteCubeStl(10f);
            try
            {
                var world = Import3DModel.Voxelize(path, worldSize: 10);

                Assert.NotNull(world);
                // For a worldSize of 10 the array is 12 cells long on the first axis, and the
                // corner cell [0,0,0] lies outside the cube's surface.
                Assert.Equal(12, world.GetLength(0));
                // Cells may be null, so those are dropped before their states are read.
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
