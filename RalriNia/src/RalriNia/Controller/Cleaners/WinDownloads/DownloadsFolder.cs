using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Cleaners.WinDownloads
{
    /// <summary>
    /// Downloads folder cleaner: only what interrupted downloads leave behind.
    /// </summary>
    [Cleaner]
    public class DownloadsFolder : BaseCleaner
    {
        private readonly FileUtility fileUtility = new();

        public override string AppPath => "";

        public override string AppName => LocService.GetString("DownloadsTitle");

        public override string ProcessName => "";

        public override MenuIcon Icon => new MenuIcon { Name = "Downloads", Width = 30, Height = 30 };

        public override bool IsVisible => true;

        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new()
            {
                new GarbageCategory()
                {
                    // The recommended-items list in ConfigCleaner names this category.
                    Name = "Downloads",
                    TitleName = LocService.GetString("DownloadsTitle"),
                    Description = LocService.GetString("DownloadsDesc"),
                    funcClearing = (c) => ClearDownloads(c)
                }
            };
        }

        public async Task<GarbageDirectoryService> ClearDownloads(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    foreach (var pattern in new[] { "*.tmp", "*.crdownload", "*.part", "*.partial", "*.download" })
                    {
                        fileUtility.DeleteByPath(UserProfile, @"Downloads\" + pattern, DeleteMode.glob, garbageCategoryDirectoryService);
                    }
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing the Downloads folder");
                return null;
            }
        }
    }
}
