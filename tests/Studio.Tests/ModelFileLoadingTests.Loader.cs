/*
 * Tests that write small LDraw text files into a per-instance temp folder, open them through a
 * container set up like the program's reader installers, and check the resulting LDrawFile: header
 * lines, steps, part colours and transforms, sub-model links and .io zip archives. Load builds a
 * fresh container on each call, binds a part catalogue that answers every lookup with nothing,
 * resolves the loader factory and runs DoWork, taking the file from the callback. The writer tests
 * pass a loaded file through the installed .mpd writer, then either read the text back or search
 * it. The constructor creates the folder and Dispose deletes it recursively, so every file Write
 * makes goes with the instance.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Services;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Startup.StaticInstallers;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// Opens model files the test writes through the loader and readers as the installers bind
    /// them (LDrawReaderInstaller, and the BrickModelFileLoader factory binding of StudioInstaller).
    /// </summary>
    public partial class ModelFileLoadingTests : System.IDisposable
    {
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without hyphens; xUnit makes a new
        /// instance for each test, so no two tests share a folder.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "ModelFileLoadingTests_" + System.Guid.NewGuid().ToString("N"));

        public ModelFileLoadingTests()
        {
            // Write needs this folder to exist, because File.WriteAllLines does not create missing
            // directories.
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            // The recursive delete also removes archives the tests build here, such as boat.io.
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void Loader_ReadsTheStepsAndPartsOfAnLdrFile()
        {
            // Part lines read "1 colour x y z" followed by the nine matrix entries and the file
            // name; the first comment line becomes the Description, and each "0 STEP" closes a
            // step.
            var path = Write("house.ldr",
                "0 Little house",
                "0 Name: house.ldr",
                "0 Author: tester",
                "1 4 10 -8 20 1 0 0 0 1 0 0 0 1 3001.dat",
                "0 STEP",
                "1 15 0 -32 0 1 0 0 0 1 0 0 0 1 3003.dat",
                "0 STEP");

            var file = Load(path);

            Assert.Equal(path, file.FilePath);
            var model = file.ActiveModel;
            Assert.Equal("Little house", model.Description);
            Assert.Equal("tester", model.Author);
            Assert.Equal(2, model.Steps.Count);

            // OfType skips any non-part sub-primitives, and Assert.Single both requires exactly
            // one part in the step and returns it.
            var first = Assert.Single(model.Steps[0].SubPrimitives.OfType<LDrawPart>());
            Assert.Equal("3001.dat", first.PartName);
            Assert.Equal(4, first.ColorCode);
            // LDraw's Z axis is mirrored into the engine's.
            Assert.Equal(10f, first.TransformMatrix.m03);
            Assert.Equal(-8f, first.TransformMatrix.m13);
            // z = 20 on the part line reads back as -20, while x = 10 and y = -8 keep their signs.
            Assert.Equal(-20f, first.TransformMatrix.m23);

            var second = Assert.Single(model.Steps[1].SubPrimitives.OfType<LDrawPart>());
            Assert.Equal("3003.dat", second.PartName);
            Assert.Equal(15, second.ColorCode);
        }

        [Fact]
        public void Loader_EndsAStepAtARelativeRotationStep()
        {
            // The ROTSTEP line sits between the two parts, so two steps (colour 4, then 15) are
            // expected only if that line closes the first step just as STEP would.
            var model = Load(Write("turn.ldr",
                "0 Turn",
                "0 Name: turn.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat",
                "0 ROTSTEP 0 90 0 REL",
                "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat",
                "0 STEP")).ActiveModel;

            // Equal compares the sequences element by element, so both the number of steps and
            // their order are checked.
            Assert.Equal(new[] { 4, 15 }, model.Steps.Select(step => step.SubPrimitives.OfType<LDrawPart>().Single().ColorCode));
        }

        [Fact]
        public void Writer_EndsEachStepWithStep_SoAWrittenModelReadsBackWithItsSteps()
        {
            var file = Load(Write("steps.ldr",
                "0 Steps",
                "0 Name: steps.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat",
                "0 STEP",
                "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat",
                "0 STEP"));
            // The written text is written back to disk and loaded again, so steps survive only if
            // the writer marks their ends.
            var text = WrittenByTheInstalledWriter(file);

            // The whole text goes in as a single "line" that already holds its own line breaks;
            // WriteAllLines only adds one more at the end.
            var model = Load(Write("written.ldr", text)).ActiveModel;
            Assert.Equal(new[] { 4, 15 }, model.Steps.Select(step => step.SubPrimitives.OfType<LDrawPart>().Single().ColorCode));
        }

        [Fact]
        public void Writer_KeepsTheControlPointsOfAConditionalLine()
        {
            var file = Load(Write("edge.ldr",
                "0 Edge",
                "0 Name: edge.ldr",
                "5 24 1 2 3 4 5 6 7 8 9 10 11 12"));
            var text = WrittenByTheInstalledWriter(file);

            // The twelve coordinates must come out in their original order, each printed with
            // three decimals, and the line must end with CRLF.
            Assert.Contains("5 24 1.000 2.000 3.000 4.000 5.000 6.000 7.000 8.000 9.000 10.000 11.000 12.000\r\n", text);
        }

        /// <summary>The file as the program's installed .mpd writer writes it.</summary>
        private static string WrittenByTheInstalledWriter(LDrawFile file)
        {
            // Each call gets its own container, so no bindings carry over between tests.
            var container = new DiContainer();
            LDrawWriterInstaller.Install(container);
            // Only ids of the partner's format and colours by value reach these; the tests' files have neither.
            container.Bind<IColorLibrary>().FromInstance(null);
            container.Bind<Services.LDraw.ILDrawEmbeddingService>().FromInstance(null);
            // The writer's output is collected in memory, and no file is written.
            var text = new StringWriter();
            container.Resolve<Services.LDraw.Writer.ILDrawMpdFileWriter>().Write(file, text);
            return text.ToString();
        }

        [Fact]
        public void Loader_LinksAnMpdSubModelReferencedWithItsMixedCaseName()
        {
            // Each "0 FILE" to "0 NOFILE" block is one sub-model; the part line in Main.ldr names
            // Wheel.ldr with the same mixed case that its FILE line uses.
            var path = Write("car.mpd",
                "0 FILE Main.ldr",
                "0 Car",
                "0 Name: Main.ldr",
                "1 16 0 0 0 1 0 0 0 1 0 0 0 1 Wheel.ldr",
                "0 NOFILE",
                "0 FILE Wheel.ldr",
                "0 Wheel",
                "0 Name: Wheel.ldr",
                "1 0 0 0 0 1 0 0 0 1 0 0 0 1 3641.dat",
                "0 NOFILE");

            var file = Load(path);

            Assert.Equal(2, file.SubModels.Count);
            // The first sub-model read becomes the active model.
            Assert.Same(file.SubModels[0], file.ActiveModel);
            var wheelPart = Assert.Single(file.ActiveModel.Steps.SelectMany(s => s.SubPrimitives).OfType<LDrawPart>());
            // Assert.Same checks reference identity, so the part must point at the second
            // sub-model object itself.
            Assert.Same(file.SubModels[1], wheelPart.ModelWithoutCacheReval);
        }

        [Fact]
        public void Loader_ReadsTheModelInsideAProjectArchive()
        {
            // Only the copy inside the archive is read, because Load is given the .io path.
            var ldrPath = Write("model.ldr",
                "0 Boat",
                "0 Name: boat.ldr",
                "1 1 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat");
            var ioPath = Path.Combine(_directory, "boat.io");
            // Disposing the archive at the end of the using block finishes the zip before Load
            // opens it.
            using (var archive = ZipFile.Open(ioPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(ldrPath, "model.ldr");
            }

            var file = Load(ioPath);

            // FilePath is the archive's path, not the name of the entry inside it.
            Assert.Equal(ioPath, file.FilePath);
            Assert.Equal("Boat", file.ActiveModel.Description);
            var part = Assert.Single(file.ActiveModel.Steps.SelectMany(s => s.SubPrimitives).OfType<LDrawPart>());
            Assert.Equal(1, part.ColorCode);
        }

        internal string Write(string name, params string[] lines)
        {
            // The name is relative to the test's folder, and an existing file of that name is
            // overwritten.
            var path = Path.Combine(_directory, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Static, so other test classes can load files without an instance of their own, as
        /// ReferenceImageTests does.
        /// </summary>
        internal static LDrawFile Load(string path)
        {
            var container = new DiContainer();
            LDrawReaderInstaller.Install(container);
            container.Bind<IPartInfoService>().To<EmptyPartCatalogue>().AsSingle();
            // The loader is bound through its factory, so each Create gets the path and the
            // callback in its InitializationData.
            container.BindFactory<IBrickModelFileLoader.InitializationData, IBrickModelFileLoader, IBrickModelFileLoader.Factory>().To<BrickModelFileLoader>().AsSingle();

            LDrawFile loaded = null;
            var loader = container.Resolve<IBrickModelFileLoader.Factory>().Create(new IBrickModelFileLoader.InitializationData
            {
                Path = path,
                Callback = file => loaded = file
            });
            // The assertion right after DoWork expects the callback to have run by the time DoWork
            // returns; if it never runs, loaded stays null and the test fails.
            loader.DoWork();

            Assert.NotNull(loaded);
            return loaded;
        }

        /// <summary>
        /// A part catalogue that knows no parts, so model names stay as the files give them.
        /// </summary>
        private sealed class EmptyPartCatalogue : IPartInfoService
        {
            /// <summary>
            /// Every lookup returns empty, null or false, so no part name gets a mapping.
            /// </summary>
            public IEnumerable<string> GetKnownBLItemNos() => Enumerable.Empty<string>();
            public PartInfo GetFirstMappingInfoFromLDraw(string ldrawFileName) => null;
            public List<PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo) => new List<PartInfo>();
            public PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo) => null;
            public PartInfo GetMappingInfoFromStudioItemNo(string studioId) => null;
            public void LoadNewPartsUpdates() { }
            public string GetBLItemNoFromLDraw(string ldrawItemNo) => null;
            public bool TryGetPartColorInfo(string blItemNo, int blColorId, out PartColorInfo partColorInfo)
            {
                partColorInfo = null;
                return false;
            }
        }
    }
}
