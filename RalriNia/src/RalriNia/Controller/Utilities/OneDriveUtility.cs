using System.IO;
using System.Linq;
using RalriNia.Model;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Utilities
{
    /// <summary>
    /// OneDrive files are not deleted (that would delete them from the cloud too): clearing frees
    /// their local copies, as Explorer's "Free up space" does, and they stay online.
    /// </summary>
    public class OneDriveUtility
    {
        private const FileAttributes Pinned = (FileAttributes)0x80000;
        private const FileAttributes Unpinned = (FileAttributes)0x100000;
        private const FileAttributes RecallOnDataAccess = (FileAttributes)0x400000;

        /// <summary>
        /// True for a file stored locally that the user has not marked "always keep on this device".
        /// </summary>
        public bool CanFree(string path)
        {
            return (File.GetAttributes(path) & (Pinned | Unpinned | RecallOnDataAccess | FileAttributes.Offline)) == 0;
        }

        /// <summary>
        /// Empties the list first, so that the page's file deleter that runs after this never
        /// deletes them, then frees the checked items.
        /// </summary>
        public void ClearItems(GarbageResult garbageResult)
        {
            var items = garbageResult.garbageItems;
            garbageResult.garbageItems = new System.Collections.Generic.List<GarbageFile>();

            foreach (var item in items.Where(x => x.IsChecked == true && File.Exists(x.Path)))
            {
                File.SetAttributes(item.Path, (File.GetAttributes(item.Path) & ~Pinned) | Unpinned);
            }
        }
    }
}
