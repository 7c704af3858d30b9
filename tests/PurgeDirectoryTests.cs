/*
 * Checks that Purge removes a tree with files at three depths and returns true. A folder that does
 * not exist, or an empty path, is also reported as purged (true).
 */
using System.IO;
using BaCommon.Filesystem;
using Xunit;

namespace BaCommon.Tests
{
    public class PurgeDirectoryTests
    {
        [Fact]
        public void PurgeRemovesANestedTree()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // CreateDirectory makes every missing level, so root, a, b and c all exist before the
            // files are written.
            Directory.CreateDirectory(Path.Combine(root, "a", "b", "c"));
            File.WriteAllText(Path.Combine(root, "top.txt"), "x");
            File.WriteAllText(Path.Combine(root, "a", "mid.txt"), "x");
            File.WriteAllText(Path.Combine(root, "a", "b", "c", "leaf.txt"), "x");

            Assert.True(PurgeDirectory.Purge(root));
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void MissingFolderAndEmptyPathCountAsPurged()
        {
            // The random name is never created, so Purge has nothing to remove and must still
            // return true.
            Assert.True(PurgeDirectory.Purge(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
            Assert.True(PurgeDirectory.Purge(""));
        }
    }
}
