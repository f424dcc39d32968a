using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Shared.Model.Enums;
using Shared.Services;
using RalriNia.Model;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Utilities
{
    /// <summary>
    /// File side of the cleaners: in analysis mode the matching files and folders are added to the
    /// service with their sizes, in clearing mode they are deleted. Patterns are relative paths
    /// with '\' separators; '*' and '?' (exactly one character) may stand in any segment.
    /// </summary>
    public class FileUtility
    {
        public void DeleteByPath(string root, string pattern, DeleteMode mode, GarbageDirectoryService service)
        {
            AsyncHelper.ThrowIfCancellationRequested();

            foreach (var path in Find(root, pattern))
            {
                bool isFile = File.Exists(path);
                switch (mode)
                {
                    case DeleteMode.deleteFile:
                    case DeleteMode.glob:
                        if (isFile) Take(path, service);
                        break;
                    case DeleteMode.deleteDirectory:
                        if (!isFile) Take(path, service);
                        break;
                    case DeleteMode.clearDirectory:
                        if (!isFile) Entries(path).ToList().ForEach(x => Take(x, service));
                        break;
                    case DeleteMode.clearFilesInDir:
                        if (!isFile) Entries(path).Where(File.Exists).ToList().ForEach(x => Take(x, service));
                        break;
                }
            }
        }

        public void DeleteFile(string path, GarbageDirectoryService service)
        {
            if (File.Exists(path)) Take(path, service);
        }

        public void ClearTempFolder(string path, GarbageDirectoryService service)
        {
            if (!string.IsNullOrEmpty(path)) DeleteByPath(path, "", DeleteMode.clearDirectory, service);
        }

        /// <summary>
        /// Only the locally stored OneDrive files that can be freed are listed; OneDriveUtility
        /// frees them when clearing.
        /// </summary>
        public void OneDriveClearing(string path, GarbageDirectoryService service, OneDriveUtility oneDriveUtility)
        {
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                AsyncHelper.ThrowIfCancellationRequested();
                if (oneDriveUtility.CanFree(file)) service.AddItem(new GarbageFile { Name = Path.GetFileName(file), Path = file, Size = new FileInfo(file).Length });
            }
        }

        /// <summary>
        /// Clearing mode only: removes the key (nested names separated by '\') from every JSON
        /// file the pattern matches.
        /// </summary>
        public void ClearJsonByKey(string root, string filePattern, string key, GarbageDirectoryService service)
        {
            if (!service.garbageResult.IsClearingMode) return;

            foreach (var file in Find(root, filePattern).Where(File.Exists))
            {
                try
                {
                    var json = JObject.Parse(File.ReadAllText(file));
                    var names = key.Split('\\');
                    var parent = names.Take(names.Length - 1).Aggregate((JToken)json, (node, name) => node?[name]) as JObject;
                    if (parent?.Remove(names.Last()) == true)
                        File.WriteAllText(file, json.ToString(Newtonsoft.Json.Formatting.None));
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, "Error clearing key " + key + " in " + file);
                }
            }
        }

        /// <summary>
        /// Deletes the checked files and, inside checked folders, the checked contents; a folder
        /// goes only once it is empty. Each file moves the progress bar by countOnePercent.
        /// </summary>
        public void GarbageClean(List<GarbageFile> items, GarbageResult garbageResult, GarbageDirectoryService service)
        {
            // Registry entries have no path: their category deletes them itself.
            foreach (var item in items.Where(x => x.IsCheckedOrNull() && x.Path != null))
            {
                Remove(item, garbageResult, service);

                if (garbageResult.progressBar != null)
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => garbageResult.progressBar.Value += garbageResult.countOnePercent);
            }
        }

        private void Remove(GarbageFile item, GarbageResult garbageResult, GarbageDirectoryService service)
        {
            try
            {
                if (item is GarbageDirectory directory)
                {
                    GarbageClean(directory.Items, garbageResult, service);
                    if (directory.IsChecked == true && !Directory.EnumerateFileSystemEntries(directory.Path).Any())
                        Directory.Delete(directory.Path);
                }
                else
                {
                    File.Delete(item.Path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A file in use or without access stays; the rest go on.
            }
        }

        private void Take(string path, GarbageDirectoryService service)
        {
            try
            {
                var item = ToItem(path, service);
                if (service.garbageResult.IsClearingMode)
                    Remove(item, service.garbageResult, service);
                else if (item != null)
                    service.AddItem(item);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// A file, or a folder with everything under it. With IsCheckingCanDelete a file that is
        /// open elsewhere (and so can't be deleted now) is left out, and gives null.
        /// </summary>
        private GarbageFile ToItem(string path, GarbageDirectoryService service)
        {
            AsyncHelper.ThrowIfCancellationRequested();

            if (File.Exists(path))
            {
                if (service.IsCheckingCanDelete && !service.garbageResult.IsClearingMode)
                {
                    try { using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) { } }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return null; }
                }
                return new GarbageFile { Name = Path.GetFileName(path), Path = path, Size = new FileInfo(path).Length };
            }

            var directory = new GarbageDirectory { Name = Path.GetFileName(path), Path = path };
            // A link to another folder is not followed, so nothing outside the path is touched.
            if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) == 0)
                directory.Items = Entries(path).Select(x => ToItem(x, service)).Where(x => x != null).ToList();
            directory.Size = directory.Items.Sum(x => x.Size);
            return directory;
        }

        private IEnumerable<string> Entries(string directory)
        {
            try
            {
                return Directory.GetFileSystemEntries(directory);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Existing paths under root that match the pattern segment by segment. An empty pattern
        /// gives root itself.
        /// </summary>
        private IEnumerable<string> Find(string root, string pattern)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return new string[0];

            IEnumerable<string> paths = new[] { root };
            foreach (var segment in pattern.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment.IndexOfAny(new[] { '*', '?' }) < 0)
                {
                    paths = paths.Select(x => Path.Combine(x, segment)).Where(x => File.Exists(x) || Directory.Exists(x)).ToList();
                    continue;
                }

                var regex = new Regex("^" + Regex.Escape(segment).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                paths = paths.Where(Directory.Exists).SelectMany(Entries).Where(x => regex.IsMatch(Path.GetFileName(x))).ToList();
            }

            return paths;
        }
    }
}
