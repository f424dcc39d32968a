using RalriNia.Controller.Extensions;
using Shared.Services;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application = System.Windows.Application;
namespace RalriNia.Model
{
    /// <summary>
    /// Category node whose size and counts come from its GarbageDirectory; the counts fall back to
    /// 0 while that directory is null.
    /// </summary>
    public class GarbageCategory : GarbageBase
    {
        /// <summary>
        /// Получение на то, что результат необходимо использовать именно этот метод, чтобы он создал результат очистки в нужной части фолдера
        /// </summary>
        public Func<GarbageResult, Task<GarbageDirectoryService>> funcClearing;

        /// <summary>
        /// Variable return's size directory
        /// </summary>
        public override long TotalSize
        {
            get
            {
                return CalculateTotalSize();
            }
        }

        public override long CountIsCheckedOrNullItems => GarbageDirectory?.CountIsCheckedOrNullItems ?? 0;

        public override long CountItems => GarbageDirectory?.CountItems ?? 0;


        /// <summary>
        /// No null fallback here, so GarbageDirectory must be set before children are read.
        /// </summary>
        public override List<GarbageBase> GetChild => GarbageDirectory.Items.Cast<GarbageBase>().ToList();

        /// <summary>
        /// Item's values in tree
        /// </summary>
        public GarbageDirectory GarbageDirectory { get; set; }

        /// <summary>
        /// A hidden category shows its files in place of its own node (when its app is hidden too).
        /// </summary>
        public bool IsVisible { get; set; } = true;

        private long CalculateTotalSize()
        {
            try
            {
                // When the parent app is visible, each checked or indeterminate direct file adds
                // its Size field; a subdirectory adds its TotalSize.
                if (Parent is GarbageApp garbageApp && garbageApp.IsVisible)
                {
                    long totalSize = 0;

                    foreach (var file in this.GetChild)
                    {
                        if (file is GarbageDirectory dir)
                            totalSize += dir.TotalSize;
                        else if (file is GarbageFile gf && gf.IsCheckedOrNull())
                            totalSize += gf.Size;
                    }

                    return totalSize;
                }
                else
                    return GarbageDirectory?.TotalSize ?? 0;
            }
            catch (Exception e)
            {
                // Any exception, including a null GarbageDirectory reaching GetChild, gives a size
                // of 0.
                return 0;
            }
        }
    }

    /// <summary>
    /// Derives from GarbageFile so a directory can sit inside another directory's Items.
    /// </summary>
    public class GarbageDirectory : GarbageFile
    {
        public override MenuIcon Icon { get; set; } = new MenuIcon() { Name = "GarbageDirectory", Width = 30, Height = 30 };
        /// <summary>
        /// Main data items
        /// Это уже выбранные файлы для передачи и очистки
        /// </summary>
        public List<GarbageFile> Items { get; set; } = new List<GarbageFile>();


        public override long TotalSize => CalculateTotalSize();

        /// <summary>
        /// Both counts use the same checked-only walk, so here CountItems equals
        /// CountIsCheckedOrNullItems.
        /// </summary>
        public override long CountIsCheckedOrNullItems => GetCountItems(Items);
        public override long CountItems => GetCountItems(Items);

        public override List<GarbageBase> GetChild => Items.Cast<GarbageBase>().ToList();
               
        /// <summary>
        /// Method for count sub items
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private long GetCountItems(List<GarbageFile> items)
        {
            try
            {
                long count = 0;

                // Each checked or indeterminate item counts 1, and a directory also adds its own
                // count. Example: a checked folder with 2 checked files plus 1 checked file beside
                // it gives 1 + 2 + 1 = 4. An unchecked folder is skipped together with its
                // contents.
                foreach (var item in items.Where(x => x.IsCheckedOrNull()))
                {
                    if (item is GarbageDirectory dir)
                    {
                        count++;
                        count += dir.CountIsCheckedOrNullItems;
                        continue;
                    }
                    count++;
                }

                return count;
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error in get count items");
                return 0;
            }
        }

        /// <summary>
        /// Calculate Size directories
        /// </summary>
        /// <returns></returns>
        private long CalculateTotalSize()
        {
            long totalSize = 0;

            if (this.Items.Count > 0)
            {
                foreach (var item in this.Items)
                {
                    // A subdirectory is added whatever its own check state; only its contents'
                    // checks decide its total.
                    if (item is GarbageDirectory subDir)
                    {
                        totalSize += subDir.TotalSize; // Суммарный размер вложенных папок
                    }
                    else if (item is GarbageFile file && file.IsCheckedOrNull())
                    {
                        totalSize += file.Size; // Размер отмеченных файлов
                    }
                }
            }
            else
            {                
                // An empty directory counts as a leaf and adds its own Size when checked or
                // indeterminate.
                if (IsCheckedOrNull())
                    totalSize += Size;
            }

            return totalSize; // Возвращаем общий размер
        }
    }

    public class GarbageFile : GarbageBase
    {
        public StatisticsMode mode;

        public override MenuIcon Icon { get; set; } = new MenuIcon() { Name = "GarbageFile", Width = 30, Height = 30 };

        public string Path { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Always 1; the parent filters on IsCheckedOrNull.
        /// </summary>
        public override long CountIsCheckedOrNullItems => 1;
    }
}
