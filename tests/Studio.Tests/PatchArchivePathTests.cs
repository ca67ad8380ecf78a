/*
 * Checks SafePathUtility against archive entry names. A relative entry is joined under the root's
 * full path, with backslashes taken as separators. A parent-directory step, a rooted path and a
 * drive-relative path are all refused.
 */
using System.IO;
using Studio.Utility;
using Xunit;

namespace Studio.Tests
{
    // Entries of a patch or palette archive must land inside the folder they are unpacked to.
    public class PatchArchivePathTests
    {
        [Fact]
        public void EntryInsideTheFolderIsCombinedAndEscapesAreRefused()
        {
            string root = Path.Combine(Path.GetTempPath(), "studio-tests-root");
            Assert.True(SafePathUtility.TryCombineWithinDirectory(root, "parts\\3001.dat", out string path));
            Assert.Equal(Path.Combine(Path.GetFullPath(root), "parts", "3001.dat"), path);

            Assert.False(SafePathUtility.TryCombineWithinDirectory(root, "../outside.dat", out _));
            Assert.False(SafePathUtility.TryCombineWithinDirectory(root, "/etc/passwd", out _));
            Assert.False(SafePathUtility.TryCombineWithinDirectory(root, "C:evil.dat", out _));
            // "./" counts as the root folder itself.
            Assert.True(SafePathUtility.RefersToDirectoryItself("./"));
        }
    }
}
