/*
 * One test copies the stubbed back end's new-parts definitions into the working folder and reloads
 * the part service. It then collects, by reflection, every part name the mosaic tables offer and
 * every baseplate the window picks for sizes up to 50 by 50, and checks that each maps to a
 * catalog item with prices. MosaicTests, each with its own temp folder, checks that the
 * recent-pictures list survives a round trip through its string form with settings, and that
 * Refresh drops an entry whose file is gone while keeping the rest paired with their settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Studio.Application.Services;
using Xunit;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// The mosaic window waits until every part its tables offer has meta data and prices,
        /// so each maps (shipped part definitions, with the back end's new-parts updates applied
        /// over them) to an item the back end's catalog prices; so does each baseplate it places.
        /// </summary>
        [Fact]
        public void Mosaic_EveryCandidatePartMapsToAnItemTheBackEndPrices()
        {
            var parts = _container.Resolve<IPartInfoService>();
            var content = Path.Combine(s_Data, "..", "stubs", "Backend", "Content");
            // Each update folder's StudioPartDefinition2.txt is copied to a folder of the same
            // name under the work folder; File.Copy throws if the source is missing or the target
            // already exists.
            foreach (var update in Directory.GetDirectories(Path.Combine(content, "NewPartsRepository", "Updates")))
            {
                var folder = Directory.CreateDirectory(Path.Combine(_work, "Updates", Path.GetFileName(update))).FullName;
                File.Copy(Path.Combine(update, "StudioPartDefinition2.txt"), Path.Combine(folder, "StudioPartDefinition2.txt"));
            }
            // The update path list is invalidated before LoadNewPartsUpdates, so the reload reads
            // the folders copied above.
            _container.Resolve<Studio.Application.Configuration.Path.INewPartsUpdatePathList>().InvalidateCache();
            parts.LoadNewPartsUpdates();
            // Each entry of the catalog's "parts" array is matched by its "itemNumber" below, and
            // its "prices" object is checked.
            var catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(content, "catalog.json")))["parts"].AsArray();
            // Init fills the static candidate tables that are read by reflection next.
            MosaicCreator.Init();
            // These are the non-public static fields whose names start with "candidate", except
            // candidateInfoList; each is enumerated, and each element's partName property is read
            // through reflection, whatever its type.
            var candidates = typeof(MosaicCreator).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(field => field.Name.StartsWith("candidate") && field.Name != "candidateInfoList")
                .SelectMany(field => ((System.Collections.IEnumerable)field.GetValue(null)).Cast<object>())
                .Select(candidate => (string)candidate.GetType().GetProperty("partName").GetValue(candidate)).ToList();
            var window = new UnityEngine.GameObject().AddComponent<MosaicWindow>();
            var baseplate = typeof(MosaicWindow).GetMethod("GetPossibleToUseBasePlate", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invokes the private baseplate picker for all 2,500 width and height pairs from 1 to
            // 50; null results (no baseplate picked) are dropped, and Distinct keeps each name
            // once.
            var baseplates = Enumerable.Range(1, 50).SelectMany(width => Enumerable.Range(1, 50).Select(height =>
            {
                window.m_lastOpenedMosaicConfig = new MosaicConfig { Width = width, Height = height };
                return ((LDrawPart)baseplate.Invoke(window, null))?.PartName;
            })).Where(name => name != null).Distinct().ToList();

            // The counts pin the table sizes: 55 candidate names with duplicates kept, and 16
            // distinct baseplates.
            Assert.Equal(55, candidates.Count);
            Assert.Equal(16, baseplates.Count);
            candidates.AddRange(baseplates);
            foreach (var candidate in candidates)
            {
                var itemNo = parts.GetBLItemNoFromLDraw(candidate);
                var item = catalog.FirstOrDefault(part => (string)part["itemNumber"] == itemNo);
                // The candidate's name is the failure message, so a failing run shows which part
                // has no catalog item.
                Assert.True(item != null, candidate);
                // The prices object must hold at least one property.
                Assert.NotEmpty(item["prices"].AsObject());
            }
        }
    }

    /// <summary>The mosaic window's recent pictures: reopened with their settings, and the viewport's picture dropped once cleared.</summary>
    public class MosaicTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, deleted recursively in Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MosaicTests_" + Guid.NewGuid().ToString("N"));

        public MosaicTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>A picture's settings saved with the recent list come back when the list is read at the next start.</summary>
        [Fact]
        public void RecentPictureComesBackWithItsSettings()
        {
            var picture = Path.Combine(_folder, "pic.png");
            var recent = new RecentlyOpenedMosaics();
            var config = new MosaicConfig { Width = 6, Height = 6, BrickType = MosaicConfig.BrickTypeT.Tile, GenerateABase = false };
            recent.addMosaic(picture, config);

            // The list is rebuilt from its own string form, standing in for the next start.
            var read = new RecentlyOpenedMosaics(recent.ToString());

            Assert.Equal(new[] { picture }, read.RecentlyOpenedMosaicPathList);
            var settings = read.RecentlyOpenedMosaicConfigList.Single();
            Assert.Equal((6, 6, MosaicConfig.BrickTypeT.Tile, false), (settings.Width, settings.Height, settings.BrickType, settings.GenerateABase));
        }

        /// <summary>The viewport's picture, deleted when the mosaic is cleared, leaves the recent list; other pictures stay.</summary>
        [Fact]
        public void ClearedViewportPictureLeavesTheRecentList()
        {
            var picture = Path.Combine(_folder, "pic.png");
            var viewport = Path.Combine(_folder, "mosaic_viewport.png");
            // One-byte files are enough, since only whether each file exists matters.
            File.WriteAllBytes(picture, new byte[] { 1 });
            File.WriteAllBytes(viewport, new byte[] { 1 });
            var recent = new RecentlyOpenedMosaics();
            recent.addMosaic(picture, new MosaicConfig { Width = 6 });
            recent.addMosaic(viewport, new MosaicConfig { Width = 4 });

            File.Delete(viewport);
            // The path and settings lists must stay paired, so the Width 6 settings remain once
            // the viewport entry is dropped.
            recent.Refresh();

            Assert.Equal(new[] { picture }, recent.RecentlyOpenedMosaicPathList);
            Assert.Equal(6, recent.RecentlyOpenedMosaicConfigList.Single().Width);
        }
    }
}
