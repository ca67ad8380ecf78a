/*
 * Builds an .io zip by hand, holding the model, one image entry under ReferenceImages/ and a
 * referenceImages.json array with one serialised ReferenceImage. It then opens the archive through
 * ModelFileLoadingTests.Load and checks that each saved setting and the image's bytes come back.
 */
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Studio.DataModel.Model;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>A reference image kept in an .io as the save writes it comes back when the loader opens the file.</summary>
    public class ReferenceImageTests
    {
        [Fact]
        public void Loader_ReadsBackTheReferenceImagesOfAProjectArchive()
        {
            // Borrows the loader tests' temp folder and helpers; the using declaration deletes the
            // folder, archive included, when the test ends.
            using var files = new ModelFileLoadingTests();
            var ldrPath = files.Write("model.ldr", "0 Name: model.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat");
            var saved = new ReferenceImage { ImageName = "plan.png", IsOverlay = true, IsLocked = true, Opacity = 0.5f, Position = new Vector3(1, 2, 3) };
            // TextureData is compared with these bytes at the end, so the loader must return the
            // entry's bytes as stored.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47 };
            var ioPath = Path.Combine(Path.GetDirectoryName(ldrPath), "plan.io");
            using (var archive = ZipFile.Open(ioPath, ZipArchiveMode.Create))
            {
                // The entries BelleMex's save writes: the image under ReferenceImages/ and the JSON of each image.
                archive.CreateEntryFromFile(ldrPath, "model.ldr");
                using (var stream = archive.CreateEntry("ReferenceImages/plan.png").Open())
                {
                    stream.Write(png);
                }
                using (var writer = new StreamWriter(archive.CreateEntry("referenceImages.json").Open()))
                {
                    // The settings are wrapped in a JArray because the entry holds a list of
                    // images; here it has one.
                    writer.Write(new JArray(JToken.FromObject(saved)).ToString());
                }
            }

            // Assert.Single requires exactly one reference image to be read from the archive.
            var image = Assert.Single(ModelFileLoadingTests.Load(ioPath).ReferenceImages);

            Assert.Equal("plan.png", image.ImageName);
            Assert.True(image.IsOverlay && image.IsLocked);
            Assert.Equal(0.5f, image.Opacity);
            Assert.Equal(new Vector3(1, 2, 3), image.Position);
            Assert.Equal(png, image.TextureData);
        }
    }
}
