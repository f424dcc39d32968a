using RalriNia.Model.Base;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Shared.Model.Files.Duplicates
{
    /// <summary>
    /// The duplicate-files menu group: the folders the user chose and the duplicates found in them.
    /// </summary>
    public class DuplicateFileGroup : BaseViewModel, IGroup
    {
        public string Name { get; set; }
        public string TitleName { get; set; }
        public string Description { get; set; }
        public MenuIcon Icon { get; set; }
        public MenuIcon HoverIcon { get; set; }
        public EnumCleanerMenu Tag { get; set; }

        public ObservableCollection<SelectedFolderModel> SelectedFolders { get; } = new();

        public ObservableCollection<FolderDuplicateModel> Duplicates { get; } = new();

        /// <summary>
        /// True when every folder is selected, false when none is, null when only some are.
        /// </summary>
        public bool? IsAllFoldersSelected => SelectedFolders.All(f => f.IsSelected) ? true : SelectedFolders.Any(f => f.IsSelected) ? (bool?)null : false;

        public bool AreAllDuplicatesSelected => Duplicates.All(d => d.IsChecked);

        /// <summary>
        /// Adds the folder, selected. Its subfolders are searched with it, so folders already listed
        /// inside it are dropped, and a folder inside a listed one is not added.
        /// </summary>
        public void AddWithChildren(DirectoryInfo directory)
        {
            string WithTrailingSeparator(string path) => path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var newFolderPath = WithTrailingSeparator(directory.FullName);
            if (SelectedFolders.Any(f => newFolderPath.StartsWith(WithTrailingSeparator(f.FullName), StringComparison.OrdinalIgnoreCase)))
                return;
            foreach (var child in SelectedFolders.Where(f => WithTrailingSeparator(f.FullName).StartsWith(newFolderPath, StringComparison.OrdinalIgnoreCase)).ToList())
                SelectedFolders.Remove(child);

            var folder = new SelectedFolderModel(directory.FullName);
            folder.PropertyChanged += (s, e) => OnPropertyChanged(nameof(IsAllFoldersSelected));
            SelectedFolders.Add(folder);
            OnPropertyChanged(nameof(IsAllFoldersSelected));
        }

        /// <summary>
        /// Takes one group of identical files found under a selected folder
        /// (DuplicateScanController.DuplicatesFound).
        /// </summary>
        public void AddDuplicates(SelectedFolderModel folder, IEnumerable<DuplicateFileInfo> files)
        {
            var folderDuplicates = Duplicates.FirstOrDefault(d => d.FullName == folder.FullName);
            if (folderDuplicates == null)
                Duplicates.Add(folderDuplicates = new FolderDuplicateModel { FullName = folder.FullName });
            folderDuplicates.DuplicateGroups.Add(new DuplicateFileGroupModel(files));
        }

        public void ResetFolders()
        {
            SelectedFolders.Clear();
            CleanFound();
            OnPropertyChanged(nameof(IsAllFoldersSelected));
        }

        public void CleanFound()
        {
            Duplicates.Clear();
        }
    }
}
