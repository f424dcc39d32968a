/*
 * Deletes the checked files of a duplicate search and then shows the outcome. When the page loads,
 * the deletion runs on a worker thread through Main. MainClear deletes each checked file and
 * advances the progress bar. CleanRemoved then prunes deleted files and emptied groups from the
 * shared _fileGroup on the UI thread. Only after that work ends does the page navigate to the
 * finish page, passing the pruned group, a details page if any groups remain, and the total
 * checked size.
 */
using RalriNia.View.Pages.Files;
using Shared.Model;
using RalriNia.Model.ComponentModel;
using Shared.Model.Files.Duplicates;
using RalriNia.Model.Garbage;
using RalriNia.Model;
using RalriNia.Controller.Utilities;
using Shared.Model.Enums;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RalriNia.View.Pages
{
    /// <summary>
    /// Логика взаимодействия для DuplicatesPageClearing.xaml
    /// </summary>
    public partial class DuplicatesPageClearing : Page
    {
        private DuplicateFileGroup _fileGroup;
        /// <summary>
        /// Stays null unless groups remain after pruning; it is created in Main on the UI thread.
        /// </summary>
        private DuplicatedFileSearchDetails duplicatesDetailsPage;
        /// <summary>
        /// Sum of the sizes of every checked file, set in MainClear before any deletion; stays 0
        /// when nothing is checked.
        /// </summary>
        private long TotalSize = 0;
        public DuplicatesPageClearing(DuplicateFileGroup fileGroup)
        {
            InitializeComponent();
            _fileGroup = fileGroup;
            this.CustomProgressBar.Value = 0;
            // Cleaning starts on Loaded rather than in the constructor, once the page is part of
            // the visual tree.
            Loaded += PageGarbageScaning_Loaded;
            Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LottieAnimation.StopAnimation();
        }

        async private void PageGarbageScaning_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Main logs and swallows exceptions, so navigation to the finish page happens even
            // when cleaning failed partway.
            await DuplicatesCleaning();
            NavigationService?.Navigate(new DuplicatesPageFinish(_fileGroup, duplicatesDetailsPage, TotalSize));
        }

        async private Task DuplicatesCleaning()
        {
            // Runs on a thread-pool thread, so every UI access inside goes through the dispatcher.
            await Task.Run(Main);
        }

        async private Task MainClear()
        {
            // Получаем все отмеченные файлы
            var checkedFiles = _fileGroup.Duplicates
                .SelectMany(x => x.DuplicateGroups)
                .SelectMany(x => x.Files)
                .Where(x => x.IsChecked)
                .ToList();
            // With nothing checked, TotalSize stays 0 and no result row is shown.
            if (checkedFiles.Count == 0)
            {
                return;
            }
            TotalSize = checkedFiles.Sum(x => x.Size);
            var resultRows = new ObservableCollection<ResultClearingStruct>();
            resultRows.Add(new ResultClearingStruct
            {
                TitleName = _fileGroup.TitleName,
                Icon = _fileGroup.Icon,
                Size = TotalSize,
            });
            // ItemsPanel belongs to the UI thread, while this method runs on a worker thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.ItemsPanel.ItemsSource = resultRows;
            });
            // всего файлов
            var count = checkedFiles.Count;
            // Если нет файлов, то удаляем не нужен
            if (count > 0)
            {
                //шаг прогресса
                var countOnePercent = 100.0 / count;

                // Progress step per file: with 4 checked files each deletion adds 25, so the bar
                // reaches 100 after the last one.
                var garbageResult = new GarbageResult(GaldeVexMode.Clearing) { countOnePercent = countOnePercent, progressBar = this.CustomProgressBar };
                var fileUtility = new FileUtility();
                var garbageDirectoryService = new GarbageDirectoryService(garbageResult)
                {
                    IsCheckingCanDelete = true
                };
                // Deletion is sequential, and the IsDeleted flag set on each file is what
                // CleanRemoved later uses to prune the groups.
                foreach (var item in checkedFiles)
                {
                    //Задаем значение прогрессбару

                    // Если мы попали сюда, удаляем файл
                    fileUtility.DeleteFile(item.FullName, garbageDirectoryService);
                    // A copy already gone before the delete counts as deleted too.
                    item.IsDeleted = !File.Exists(item.FullName);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        garbageResult.progressBar.Value += countOnePercent;
                    });
                    // The list holds a single row, so this finds that same row for every file; it
                    // is marked deleted after the first file, whatever that file's result.
                    var resultRow = resultRows.Where(x => x.TitleName.Equals(_fileGroup.TitleName)).FirstOrDefault();
                    if (resultRow != null)
                    {
                        resultRow.IsDeleted = true;
                    }
                    resultRow = null;
                }
                garbageResult = null;
                fileUtility = null;
                garbageDirectoryService = null;
            }

            checkedFiles = null;
        }

        /// <summary>
        /// Removals are gathered into lists and applied after each loop, so no collection is
        /// changed while it is being enumerated. A duplicate group left with one file or none is no
        /// longer a duplicate and is dropped: three copies with two deleted leave one, so the group
        /// goes. A folder entry whose duplicate groups are all gone is dropped as well.
        /// </summary>
        void CleanRemoved()
        {
            var groupsRemove = new List<FolderDuplicateModel>();
            foreach (var group in _fileGroup.Duplicates)
            {
                var duplicateGroupRemove = new List<DuplicateFileGroupModel>();
                foreach (var duplicateGroup in group.DuplicateGroups)
                {
                    var files = duplicateGroup.Files.Where(x => x.IsDeleted).ToList();
                    foreach (var file in files)
                    {
                        duplicateGroup.Files.Remove(file);
                    }
                    if (duplicateGroup.Files.Count <= 1)
                    {
                        duplicateGroupRemove.Add(duplicateGroup);
                    }
                }
                foreach (var duplicateGroup in duplicateGroupRemove)
                {
                    group.DuplicateGroups.Remove(duplicateGroup);
                }
                if (group.DuplicateGroups.Count == 0)
                {
                    groupsRemove.Add(group);
                }
            }
            foreach (var group in groupsRemove)
            {
                _fileGroup.Duplicates.Remove(group);
            }
        }

        private async Task Main()
        {
            try
            {
                await MainClear();
                // Pruning and building the details page happen on the UI thread, after MainClear
                // has finished every deletion.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    CleanRemoved();
                    // If every group was emptied, duplicatesDetailsPage stays null, and the finish
                    // page receives null.
                    if (_fileGroup.Duplicates.Count > 0)
                    {
                        duplicatesDetailsPage = new DuplicatedFileSearchDetails(_fileGroup);
                    }
                });

            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Ошибка при очистке");
            }
        }

        /// <summary>
        /// One summary row per cleared group; only IsDeleted raises change notifications, so the
        /// other properties must be set before the row is bound.
        /// </summary>
        public class ResultClearingStruct : INotifyPropertyChanged
        {
            public string TitleName { get; set; }
            public MenuIcon Icon { get; set; }
            public long Size { get; set; }
            private bool _isDeleted;

            public bool IsDeleted
            {
                get => _isDeleted;
                set
                {
                    if (_isDeleted != value)
                    {
                        _isDeleted = value;
                        OnPropertyChanged(nameof(IsDeleted));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
