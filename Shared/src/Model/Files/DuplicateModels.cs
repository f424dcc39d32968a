using Shared.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Shared.Model.Files.Duplicates
{
    /// <summary>
    /// The duplicate groups found under one selected folder.
    /// </summary>
    public class FolderDuplicateModel : BaseViewModel
    {
        private bool _isChecked;
        private bool _isExpanded = true;

        public string FullName { get; set; }

        public ObservableCollection<DuplicateFileGroupModel> DuplicateGroups { get; } = new();

        /// <summary>
        /// Checking the folder ticks every copy but the first of each group, so one copy of each file stays.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (!SetField(ref _isChecked, value))
                    return;
                foreach (var file in DuplicateGroups.SelectMany(g => g.Files.Skip(1)))
                    file.IsChecked = value;
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetField(ref _isExpanded, value);
        }
    }

    /// <summary>
    /// Files with the same content.
    /// </summary>
    public class DuplicateFileGroupModel : BaseViewModel
    {
        private bool _isExpanded;

        public DuplicateFileGroupModel(IEnumerable<DuplicateFileInfo> files)
        {
            Files = new ObservableCollection<DuplicateFileInfo>(files);
        }

        public ObservableCollection<DuplicateFileInfo> Files { get; }

        public string Header => Files.FirstOrDefault()?.Name;

        public long FullTotalSize => Files.Sum(f => f.Size);

        public string FullTotalSizeText => FullTotalSize.FormatFileSize();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetField(ref _isExpanded, value);
        }
    }

    public class DuplicateFileInfo : BaseViewModel
    {
        private bool _isChecked;

        public DuplicateFileInfo(FileInfo file)
        {
            FullName = file.FullName;
            Name = file.Name;
            Size = file.Length;
        }

        public string FullName { get; }
        public string Name { get; }
        public long Size { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetField(ref _isChecked, value);
        }

        /// <summary>
        /// Set once the file is gone from the disk after a delete.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
