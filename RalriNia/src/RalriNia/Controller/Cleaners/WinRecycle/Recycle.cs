using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Cleaners.WinRecycle
{
    /// <summary>
    /// Recycle bin cleaner: the $I (information) and $R (content) entries in $Recycle.Bin of each
    /// fixed drive; deleting them empties the bin.
    /// </summary>
    [Cleaner]
    public class Recycle : BaseCleaner
    {
        private readonly FileUtility fileUtility = new();

        public override string AppPath => "";

        public override string AppName => LocService.GetString("RecycleTitle");

        public override string ProcessName => "";

        public override MenuIcon Icon => new MenuIcon { Name = "Recycle", Width = 30, Height = 30 };

        public override bool IsVisible => true;

        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new()
            {
                new GarbageCategory()
                {
                    Name = "recycle",
                    TitleName = LocService.GetString("RecycleTitle"),
                    Description = LocService.GetString("RecycleDesc"),
                    funcClearing = (c) => ClearRecycle(c)
                }
            };
        }

        public async Task<GarbageDirectoryService> ClearRecycle(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // One folder per user (SID) under $Recycle.Bin; other users' folders can't be
                    // read and are skipped. A deleted folder is a $R folder.
                    foreach (var drive in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady))
                    {
                        fileUtility.DeleteByPath(drive.RootDirectory.FullName, @"$Recycle.Bin\*\$*", DeleteMode.glob, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(drive.RootDirectory.FullName, @"$Recycle.Bin\*\$R*", DeleteMode.deleteDirectory, garbageCategoryDirectoryService);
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
                LoggerService.LogError(ex, "Error clearing the recycle bin");
                return null;
            }
        }
    }
}
