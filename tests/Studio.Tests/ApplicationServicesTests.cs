/*
 * Tests FileSystemService.UnzipFileAsync on real zip archives written to a temporary folder. xUnit
 * makes a new instance for every test, so each test gets its own folder: the constructor creates
 * it and Dispose deletes it with everything in it. MakeZip writes the archive into that folder,
 * and each test unpacks into an "out" folder beside it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Studio.Application.Services;
using Xunit;

namespace Studio.Tests
{
    // The file-system service that the update and palette jobs unpack their archives with.
    public class ApplicationServicesTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives each test instance a folder name no other instance uses.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "studio-appservices-" + Guid.NewGuid().ToString("N"));

        public ApplicationServicesTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // The recursive delete removes the archive and whatever was extracted, including
            // anything written outside "out" but still under the folder.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes each (entry, text) pair as one entry of a new archive. Entry names go in exactly
        /// as given, "../" included, so a test can build an archive that the service has to refuse.
        /// </summary>
        private string MakeZip(string name, params (string entry, string text)[] entries)
        {
            string zipPath = Path.Combine(_root, name);
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var (entry, text) in entries)
                {
                    // The writer is disposed at the end of each pass, which flushes the text into
                    // the entry. In Create mode ZipArchive allows only one entry open at a time,
                    // so the next CreateEntry needs the previous entry closed.
                    using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                    writer.Write(text);
                }
            }

            return zipPath;
        }

        [Fact]
        public async Task UnzipFileAsyncExtractsEveryEntryUnderTheDestination()
        {
            // Entries in two subfolders and one at the root check that the folder layout is
            // rebuilt under the destination.
            string zipPath = MakeZip("parts.zip", ("parts/3001.dat", "brick"), ("p/stud.dat", "stud"), ("readme.txt", "hi"));
            string destination = Path.Combine(_root, "out");

            await new FileSystemService().UnzipFileAsync(zipPath, destination);

            Assert.Equal("brick", File.ReadAllText(Path.Combine(destination, "parts", "3001.dat")));
            Assert.Equal("stud", File.ReadAllText(Path.Combine(destination, "p", "stud.dat")));
            Assert.Equal("hi", File.ReadAllText(Path.Combine(destination, "readme.txt")));
        }

        [Fact]
        public async Task UnzipFileAsyncRefusesAnArchiveWithAnEntryOutsideTheDestinationAndWritesNothing()
        {
            // The harmless entry comes before the escaping one, so the check below that good.txt
            // is absent shows that every entry is checked before any is written.
            string zipPath = MakeZip("evil.zip", ("good.txt", "fine"), ("../escaped.txt", "bad"));
            string destination = Path.Combine(_root, "out");

            await Assert.ThrowsAsync<IOException>(async () => await new FileSystemService().UnzipFileAsync(zipPath, destination));

            // escaped.txt would land in _root, one level above "out", if the "../" in its name
            // were followed.
            Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "good.txt")));
        }
    }
}
