/*
 * Writes .lxfml text to a temp file, loads it as XML and passes it to LxfmlReader, then checks the
 * bricks, parts, colours, bone placements, cameras and groups it builds. A round trip through
 * LxfmlWriter must read back the same content. Each test gets its own folder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PartnerTools.LxfmlReader.Runtime;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public class LxfmlReaderTests : IDisposable
    {
        /// <summary>
        /// Brick uuids, reused as brickRef in the Build and Group elements so the reader must link
        /// those entries to the same brick objects.
        /// </summary>
        private const string BrickA = "11111111-1111-1111-1111-111111111111";
        private const string BrickB = "22222222-2222-2222-2222-222222222222";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lxfml-" + Guid.NewGuid().ToString("N"));

        public LxfmlReaderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Two bricks, with the major version as a parameter. A transformation lists nine rotation
        /// values and then the position: brick A has the identity rotation at (0.8, 0.96, -1.6).
        /// Brick B's rows 0,0,-1 / 0,1,0 / 1,0,0 put it at (2, 0, 0), turned 90 degrees about y.
        /// </summary>
        private static string Model(string versionMajor) =>
            $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<LXFML versionMajor=""{versionMajor}"" versionMinor=""0"" name=""House"">
  <Cameras>
    <Camera fieldOfView=""80"" distance=""30"" transformation=""1,0,0,0,1,0,0,0,1,0,0,30"" />
  </Cameras>
  <Bricks>
    <Brick uuid=""{BrickA}"" designID=""3001;1"">
      <Part uuid=""aaaaaaaa-0000-0000-0000-000000000001"" designID=""3001"" partType=""rigid"" materials=""21:0"">
        <Bone uuid=""bbbbbbbb-0000-0000-0000-000000000001"" transformation=""1,0,0,0,1,0,0,0,1,0.8,0.96,-1.6"" />
      </Part>
    </Brick>
    <Brick uuid=""{BrickB}"" designID=""3003"">
      <Part uuid=""aaaaaaaa-0000-0000-0000-000000000002"" designID=""3003"" materials=""23,24"" decoration=""4321:top"">
        <Bone uuid=""bbbbbbbb-0000-0000-0000-000000000002"" transformation=""0,0,-1,0,1,0,1,0,0,2,0,0"" />
      </Part>
    </Brick>
  </Bricks>
  <Configurations>
    <Configuration type=""design"">
      <Build name=""Walls""><Brick brickRef=""{BrickA}"" /></Build>
    </Configuration>
  </Configurations>
  <GroupSystems>
    <BrickGroupSystem name=""UserSelectionSets"">
      <Group uuid=""cccccccc-0000-0000-0000-000000000001"" name=""Red""><Brick brickRef=""{BrickA}"" /></Group>
    </BrickGroupSystem>
  </GroupSystems>
</LXFML>";

        /// <summary>
        /// Every call writes the same file name, so the second file of a test replaces the first.
        /// </summary>
        private XmlDocument WriteAndLoad(string content)
        {
            string path = Path.Combine(_dir, "model.lxfml");
            File.WriteAllText(path, content);
            // With no resolver, loading fetches no outside resources.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            return doc;
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Positions are parsed from text, so they are compared within 1e-4 rather than
            // exactly.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        // An .lxfml file gives its bricks with their parts, colours and placements, and the
        // outline group and selection set that refer to them.
        [Fact]
        public void ReadsBricksPartsMaterialsAndTransforms()
        {
            Assert.True(LxfmlReader.TryRead(WriteAndLoad(Model("8")), out LxfmlDoc doc, verbose: false));

            Assert.Equal("House", doc.Name);
            Assert.Equal(new[] { "3001", "3003" }, doc.Bricks.Select(b => b.DesignId));
            // The short design id drops the ";1" part that the full id keeps.
            Assert.Equal("3001;1", doc.Bricks[0].DesignIdFull);

            LxfmlPart first = doc.Bricks[0].Parts.Single();
            Assert.Equal(PartType.Rigid, first.PartType);
            // "21:0" yields colour 21 for the one material.
            Assert.Equal(21, first.Materials.Single().ColorId);
            AssertNear(new Vector3(0.8f, 0.96f, -1.6f), first.Bones.Single().Position);
            Assert.True(Quaternion.Angle(Quaternion.identity, first.Bones[0].Rotation) < 0.01f);

            LxfmlPart second = doc.Bricks[1].Parts.Single();
            Assert.Equal(new[] { 23, 24 }, second.Materials.Select(m => m.ColorId));
            // "4321:top" splits at the colon into the image id and the surface name.
            Assert.Equal("4321", second.Decorations.Single().imageId);
            Assert.Equal("top", second.Decorations[0].surfaceName);
            AssertNear(new Vector3(2f, 0f, 0f), second.Bones[0].Position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), second.Bones[0].Rotation) < 0.01f);

            Assert.Equal(30f, doc.Cameras.Single().Distance);
            // The Build's brickRef and the group's brickRef both resolve to brick A itself, not to
            // a copy.
            Assert.Same(doc.Bricks[0], doc.ModelOutlinerRootGroups.Single().Bricks.Single());
            Assert.Same(doc.Bricks[0], doc.GroupSystems.Single().Groups.Single().Bricks.Single());
        }

        // Files older than version 5.6 are refused and give no document.
        [Fact]
        public void RefusesUnsupportedVersion()
        {
            // Version 4 is refused: TryRead returns false and leaves the document null.
            Assert.False(LxfmlReader.TryRead(WriteAndLoad(Model("4")), out LxfmlDoc doc, verbose: false));
            Assert.Null(doc);
        }

        // Files that number their bricks by refID (as LDD writes them) open one after another:
        // the second file's outline group finds its own brick by refID.
        [Fact]
        public void OpensTwoFilesNumberedByRefId()
        {
            // Bricks, parts and bones are numbered by refID "0", and the Build refers to the brick
            // as "0".
            const string numbered = @"<LXFML versionMajor=""6"" versionMinor=""0"">
  <Bricks>
    <Brick refID=""0"" designID=""3001""><Part refID=""0"" designID=""3001"" materials=""1""><Bone refID=""0"" transformation=""1,0,0,0,1,0,0,0,1,0,0,0"" /></Part></Brick>
  </Bricks>
  <Configurations><Configuration type=""design""><Build name=""Base""><Brick brickRef=""0"" /></Build></Configuration></Configurations>
</LXFML>";

            Assert.True(LxfmlReader.TryRead(WriteAndLoad(numbered), out LxfmlDoc first, verbose: false));
            Assert.True(LxfmlReader.TryRead(WriteAndLoad(numbered), out LxfmlDoc second, verbose: false));

            Assert.Same(second.Bricks.Single(), second.ModelOutlinerRootGroups.Single().Bricks.Single());
            // Reading the same file again makes new brick objects, so the second document's group
            // points at its own brick.
            Assert.NotSame(first.Bricks.Single(), second.Bricks.Single());
        }

        // What the writer exports reads back as the same bricks, colours and placements.
        [Fact]
        public void WrittenModelReadsBack()
        {
            Assert.True(LxfmlReader.TryRead(WriteAndLoad(Model("8")), out LxfmlDoc doc, verbose: false));

            Assert.True(LxfmlWriter.TryWrite(doc, out string written, true, verbose: false));
            // The writer is the version 9 export's: the file says so.
            Assert.Contains("versionMajor=\"9\"", written);
            // The written text goes through the same file and load path as the originals.
            Assert.True(LxfmlReader.TryRead(WriteAndLoad(written), out LxfmlDoc again, verbose: false));

            // Brick uuids keep their order through the write and the read.
            Assert.Equal(doc.Bricks.Select(b => b.Uuid), again.Bricks.Select(b => b.Uuid));
            Assert.Equal(new[] { 23, 24 }, again.Bricks[1].Parts[0].Materials.Select(m => m.ColorId));
            AssertNear(new Vector3(2f, 0f, 0f), again.Bricks[1].Parts[0].Bones[0].Position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), again.Bricks[1].Parts[0].Bones[0].Rotation) < 0.01f);
            Assert.Equal("Walls", again.ModelOutlinerRootGroups.Single().Name);
            Assert.Equal("Red", again.GroupSystems.Single().Groups.Single().Name);
        }
    }
}
