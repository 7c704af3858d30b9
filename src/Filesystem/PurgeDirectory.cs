using System.IO;

namespace BaCommon.Filesystem
{
    /// <summary>
    /// Removes a directory and every file/subdirectory within it. Individual
    /// file-locked failures are swallowed ("best-effort") so a partial purge
    /// doesn't block an uninstall.
    /// </summary>
    public static class PurgeDirectory
    {
        public static bool Purge(string folderPath)
        {
            // A null or empty path counts as already purged.
            if (string.IsNullOrEmpty(folderPath)) return true;

            try
            {
                if (!Directory.Exists(folderPath)) return true;

                // Delete leaf files first, then directories, so a single
                // locked file doesn't cascade-fail the whole tree.
                foreach (var file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
                {
                    // Deleting files first leaves only empty or blocked directories for the next
                    // pass.
                    try { File.Delete(file); } catch { /* locked — move on */ }
                }

                // Listed parents come before children, so later entries may already be gone; the
                // catch absorbs that.
                foreach (var dir in Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories))
                {
                    try { Directory.Delete(dir, recursive: true); } catch { /* locked */ }
                }

                // If anything is still locked, this throws and the method returns false, even
                // though most content is gone.
                Directory.Delete(folderPath, recursive: true);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
