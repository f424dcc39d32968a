using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Controller.Utilities.Prefetch;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RalriNia.Controller.Cleaners.ServiceGarbage
{
    /// <summary>
    /// This cleaner has no application path or process name. It covers system-wide locations, and
    /// each category method below fills a GarbageDirectoryService for its own category.
    /// </summary>
    [CleanerAttribute]
    public class WindowsTrash : BaseCleaner
    {
        private FileUtility fileUtility;
        private WindowsUtility windowsUtility;
        public WindowsTrash() : base()
        {
            fileUtility = new FileUtility();
            windowsUtility = new WindowsUtility();
        }

        public override string AppPath => "";

        public override string AppName => LocService.GetString("System");

        public override string ProcessName => "";

        /// <summary>
        /// The icon entry is a fixed name that the menu uses for this cleaner.
        /// </summary>
        public override MenuIcon Icon => new MenuIcon() { Name = "ChromeIcon" };

        public override bool IsVisible => true;

        /// <summary>
        /// Each category pairs a stable Name key with a localized title and a clearing delegate.
        /// The list is built fresh on each call, and its order is the order in which the categories
        /// appear.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new List<GarbageCategory>
            {
                new GarbageCategory
                {
                    Name = "oneDrive",
                    TitleName = "One Drive",
                    Description = LocService.GetString("OneDriveScan"),
                    funcClearing = c => ClearOneDrive(c)
                },
                new GarbageCategory
                {
                    Name = "sysLogs",
                    TitleName = LocService.GetString("SystemLogs"),
                    Description = LocService.GetString("SystemLogs"),
                    funcClearing = d => ClearSysLogs(d)
                },
                new GarbageCategory
                {
                    Name = "bagReports",
                    TitleName = LocService.GetString("BagReports"),
                    Description = LocService.GetString("BagReports"),
                    funcClearing = e => ClearBagReports(e)
                },
                new GarbageCategory
                {
                    Name = "etl",
                    TitleName = LocService.GetString("EventTrackingLogs"),
                    Description = LocService.GetString("EventTrackingLogs"),
                    funcClearing = p => ClearEventTraceLogs(p)
                },
                new GarbageCategory
                {
                    Name = "memDump",
                    TitleName = LocService.GetString("MemoryDumps"),
                    Description = LocService.GetString("MemoryDumps"),
                    funcClearing = s => ClearMemDump(s)
                },
                new GarbageCategory
                {
                    Name = "tempFolder",
                    TitleName = LocService.GetString("TempFiles"),
                    Description = LocService.GetString("TempFiles"),
                    funcClearing = x => ClearTempFolder(x)
                },
                new GarbageCategory
                {
                    Name = "muiCache",
                    TitleName = LocService.GetString("MUICache"),
                    Description = LocService.GetString("MUICache"),
                    funcClearing = y => ClearMUICache(y)
                },
                new GarbageCategory
                {
                    Name = "prefetch",
                    TitleName = LocService.GetString("PrefetchFiles"),
                    Description = LocService.GetString("PrefetchFiles"),
                    funcClearing = @as => ClearPrefetch(@as)
                }
            };
        }

        public async Task<GarbageDirectoryService> ClearOneDrive(GarbageResult garbageResult)
        {
            // In analysis mode the OneDrive folder is scanned into this collection. In clearing
            // mode the items are removed through a fresh OneDriveUtility from the GarbageResult
            // itself, so the returned collection stays empty.
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // The OneDrive folder is assumed to sit directly under the user profile. If it
                    // is absent, analysis reports nothing rather than failing.
                    string oneDrivePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive");
                    if (Directory.Exists(oneDrivePath))
                    {
                        this.fileUtility.OneDriveClearing(oneDrivePath, garbageCategoryDirectoryService, new OneDriveUtility());
                    }
                }
                else if (garbageResult.IsClearingMode)
                {
                    // Clearing works from the items recorded in garbageResult, not from a new
                    // scan, so it depends on an earlier analysis pass.
                    new OneDriveUtility().ClearItems(garbageResult);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while cleaning One Drive files");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearBagReports(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                // The work is done only in analysis mode. In any other mode this method returns an
                // empty collection, and the same holds for the other file-based categories below.
                if (garbageResult.IsAnalizeMode)
                {
                    // Error report archives and queues are gathered from both the per-user and the
                    // machine-wide locations. The "*" with clearDirectory targets the folder
                    // contents rather than the folders themselves.
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("Microsoft\\Windows\\WER\\ReportArchive", "*"), DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("Microsoft\\Windows\\WER\\ReportQueue", "*"), DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(ProgramData, Path.Combine("Microsoft\\Windows\\WER\\ReportArchive", "*"), DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(ProgramData, Path.Combine("Microsoft\\Windows\\WER\\ReportQueue", "*"), DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Bag Reports");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearEventTraceLogs(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // In "Logs\\*" the wildcard sits in the directory part, so .etl files one
                    // level below each subfolder of Logs are matched.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Logs\\*", "*.etl"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(ProgramData, Path.Combine("USOShared\\Logs\\User", "*.etl"), DeleteMode.glob, garbageCategoryDirectoryService);
                    // The "???" matches exactly three characters after "AitEventLog.etl.", so only
                    // these suffixed copies are matched.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\LogFiles\\AIT", "AitEventLog.etl.???"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\LogFiles\\WMI", "Terminal*.etl"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\LogFiles\\WMI\\RTBackup", "EtwRT.*etl"), DeleteMode.glob, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Event Trace Logs");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearSysLogs(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("Microsoft\\Internet Explorer", "brndlog.bak"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("Microsoft\\Internet Explorer", "brndlog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("Microsoft\\CLR_*", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(ProgramData, Path.Combine("Microsoft\\Internet Explorer", "brndlog.bak"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(ProgramData, Path.Combine("Microsoft\\Internet Explorer", "brndlog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    // Path.Combine with an empty first argument returns the second argument
                    // unchanged. The pattern therefore applies directly to the root folder given
                    // as the first argument.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Debug", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("security\\logs", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("security\\logs", "*.old"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Logs\\*", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("ServiceProfiles\\LocalService\\AppData\\Local\\Temp", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("ServiceProfiles\\NetworkService\\AppData\\Local\\Temp", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    // Wildcards in two directory levels reach the log files inside each versioned
                    // folder under every Framework* directory.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Microsoft.NET\\Framework*\\*", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Panther", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("SoftwareDistribution", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    // An empty file part makes this target the Logs folder itself in
                    // clearDirectory mode.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("SoftwareDistribution\\DataStore\\Logs", ""), DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "imsins.BAK"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "OEWABLog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "SchedLgU.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "ntbtlog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "setuplog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "REGLOCS.OLD"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Debug\\Setup", "UpdSh.log"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Debug\\UserMode", "*.log"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Debug\\UserMode", "ChkAcc.bak"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Debug\\UserMode", "userenv.bak"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("pchealth\\helpctr\\Logs", "hcupdate.log"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32", "TZLog.log"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\config\\systemprofile\\Application Data\\Microsoft\\Internet Explorer", "brndlog.bak"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\config\\systemprofile\\Application Data\\Microsoft\\Internet Explorer", "brndlog.txt"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    // The trailing "*" also catches rotated copies of the firewall log, not just
                    // the current file.
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\LogFiles\\Firewall", "pfirewall.log*"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\LogFiles\\Scm", "SCM.EVM*"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("system32\\wbem\\Logs", "*.lo_"), DeleteMode.glob, garbageCategoryDirectoryService);
                    // This path is passed as a literal string without Path.Combine. Its escaped
                    // backslashes are doubled in the string value itself.
                    this.fileUtility.DeleteByPath(WinDir, "system32\\\\wbem\\\\Logs\\\\*.log", DeleteMode.glob, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing System Logs");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearMemDump(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // Per-user crash dumps, the full system dump and minidumps are each matched
                    // separately. memory.dmp is a single named file, not a glob.
                    this.fileUtility.DeleteByPath(LocalApplicationData, Path.Combine("CrashDumps", "*.dmp"), DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("", "memory.dmp"), DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(WinDir, Path.Combine("Minidump", "*.dmp"), DeleteMode.glob, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Memory Dumps");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearTempFolder(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // Both the machine-level and the user-level TEMP variables are read from the
                    // registry-backed environment, not from this process's environment. Either may
                    // return null if it is not defined.
                    this.fileUtility.ClearTempFolder(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine), garbageCategoryDirectoryService);
                    this.fileUtility.ClearTempFolder(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User), garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Temp folders");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearMUICache(GarbageResult garbageResult)
        {
            // The second constructor argument is false here and in ClearOneDrive, but true in the
            // file-based categories.
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);
            try
            {
                // Both MUICache locations under HKEY_CURRENT_USER are handed to the registry
                // helper with an empty value name. There is no IsAnalizeMode or IsClearingMode
                // check here, so the same calls run in every mode.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageCategoryDirectoryService, "Software\\Microsoft\\Windows\\ShellNoRoam\\MUICache", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageCategoryDirectoryService, "Software\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\Shell\\MuiCache", "");
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while cleaning MUICache folders");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearPrefetch(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, true);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    string prefetchFolderPath = Path.Combine(WinDir, "Prefetch");
                    // This is the age threshold, in days, for the prefetch last-run time.
                    int daysOld = 30;
                    PrefetchParser prefetchParser = new PrefetchParser();
                    // Only files whose name ends in ".pf" are considered. The comparison is
                    // case-sensitive, so a name ending in ".PF" is not matched. Directory.GetFiles
                    // throws if the Prefetch folder is missing or unreadable, and the outer
                    // catches turn that into a null result.
                    List<string> files = Directory.GetFiles(prefetchFolderPath).Where((string x) => x.EndsWith(".pf")).ToList();
                    foreach (string file in files)
                    {
                        try
                        {
                            // The cancellation check runs before each file is parsed, so a cancel
                            // takes effect between files rather than partway through one.
                            AsyncHelper.ThrowIfCancellationRequested();
                            DateTime? lastRunTime = prefetchParser.Open(file);
                            if (lastRunTime.HasValue)
                            {
                                // A file is selected only when its last run time is more than
                                // daysOld days before now. For example, with daysOld = 30 and a
                                // current time of the 31st at noon, the cutoff is the 1st at noon.
                                // A file last run on the 1st at 11:00 is selected; one last run at
                                // 13:00 is kept. A parse that returns no time leaves the file in
                                // place.
                                if (lastRunTime.Value < DateTime.Now.AddDays(-daysOld))
                                {
                                    fileUtility.DeleteFile(file, garbageCategoryDirectoryService);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown instead of being swallowed by the general
                            // catch below. This stops the loop, and the outer handler then returns
                            // the results gathered so far.
                            throw;
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                        catch (IOException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Any other per-file failure is logged with the file path, and the
                            // loop continues.
                            LoggerService.LogError(ex, "Error clearing prefetch file" + file);
                        }
                    }
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Prefetch files");
                return null;
            }
        }
    }
}
