using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;
using Directory = System.IO.Directory;
using IOException = System.IO.IOException;
using Path = System.IO.Path;

[Cleaner]
public class GarbageCleaner3 : CleanerBase
{
    private FileDeleter _fileDeleter;
    private WindowsSystemHelper _systemHelper;

    public GarbageCleaner3()
    {
        _fileDeleter = new FileDeleter();
        _systemHelper = new WindowsSystemHelper();
    }

    public override string CategoryKey => "General-Software";

    public override string Title => LocService.GetString("L_Cleaner_General_Software_Title");

    public override MenuIcon Icon => new MenuIcon
    {
        Name = "General-Software"
    };

    public override List<GarbageCategory> BuildCategories(GarbageResult b)
    {
        return new List<GarbageCategory>
        {
            new GarbageCategory
            {
                Name = "OfficeRecentmruStorage",
                TitleName = "qh ",
                Description = LocService.GetString("Cleaner_General-Software_CategoryOfficeRecent_Description"),
                funcClearing = ClearOfficeRecentCategory
            },
            new GarbageCategory
            {
                Name = "FREE",
                TitleName = LocService.GetString("Cleaner_General_CategoryFree_Title"),
                Description = LocService.GetString("Cleaner_General_CategoryFree_Title"),
                funcClearing = ClearFreeCategory
            },
            new GarbageCategory
            {
                Name = "RegEdit",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryRegEdit_Title"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryRegEdit_Description"),
                funcClearing = ClearRegEditCategory
            },
            new GarbageCategory
            {
                Name = "OfficeCache",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryOfficeCache_Title"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryOfficeCache_Description"),
                funcClearing = ClearOfficeCacheCategory
            },
            new GarbageCategory
            {
                Name = "WindowsUpdate",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryWindowsUpdates_Title_0"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryWindowsUpdates_Description"),
                funcClearing = ClearWindowsUpdateCategory
            },
            new GarbageCategory
            {
                Name = "OfficeFileCache",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryOfficeFileCache_Title"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryOfficeFileCache_Description"),
                funcClearing = ClearOfficeFileCacheCategory
            },
            new GarbageCategory
            {
                Name = "WindowsError",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryWindowsError_Title"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryWindowsError_Description"),
                funcClearing = ClearWindowsErrorCategory
            },
            new GarbageCategory
            {
                Name = "GALDEVEX",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryJw_Title"),
                Description = LocService.GetString("Cleaner_General-Software_CategoryJw_Description"),
                funcClearing = ClearProductCategory
            },
            new GarbageCategory
            {
                Name = "Code",
                TitleName = LocService.GetString("Cleaner_General-Software_CategoryVSCode_Title"),
                Description = LocService.GetString("cleaner_General-Software_CategoryVSCode_Description"),
                funcClearing = ClearCodeCategory
            }
        };
    }

    private async Task<GarbageDirectoryService> ScanLogFolder(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                var recenceFilesFolder = Path.Combine(_2F, @"Microsoft\Office\Recent");
                _fileDeleter._FD(recenceFilesFolder, a, true);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean OfficeRecentmru");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ClearTempFolder(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, false);
        try
        {
            if (b.IsAnalizeMode)
            {
                var tempFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
                if (Directory.Exists(tempFolder))
                {
                    _fileDeleter._5B(tempFolder, a, new CacheWiper());
                }
            }
            else if (b.IsClearingMode)
            {
                new CacheWiper()._wq(b);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean Temp");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ScanBrowserCaches(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                _fileDeleter._8l(_cR, "Microsoft\\Office\\16.0\\OfficeFileCache",
                    DeleteMode.AllFilesWithSubdirectories, a);
                _fileDeleter._8l(_cR, "Microsoft\\Office\\16.0\\Wef\\webview2",
                    DeleteMode.AllFilesAndEmptySubdirectories, a);


                _fileDeleter._8l(_6O, "Microsoft\\Windows\\INetCache\\Low", DeleteMode.AllFilesWithSubdirectories, a);
                _fileDeleter._8l(_6O, "Microsoft\\Windows\\INetCache\\IE", DeleteMode.AllFilesWithSubdirectories, a);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean OfficeRegedit");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ScanSystemCaches(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                _fileDeleter._8l(_2F, "_Capture",
                    DeleteMode.EmptySubdirectories,
                    a);
                _fileDeleter._8l(_6O, "Microsoft\\mrt_",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
                _fileDeleter._8l(_2F, "Microsoft\\Windows\\WER",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
                _fileDeleter._8l(_2F, "Microsoft\\Windows\\Recent",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
                _fileDeleter._8l(_2F, "wuaucltFile",
                    DeleteMode.EmptySubdirectories,
                    a);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean WinError");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ScanAppCaches(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                _fileDeleter._8l(_cR, "Microsoft\\Edge\\temp",
                    DeleteMode.EmptySubdirectories,
                    a);
                _fileDeleter._8l(_cR, "Microsoft\\Edge\\Temp_",
                    DeleteMode.AllFilesAndEmptySubdirectories,
                    a);
                _fileDeleter._8l(_cR, "Microsoft\\EdgeUpdate\\Download",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
                _fileDeleter._8l(_6O, "Microsoft\\Edge\\temp",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_6O,
                    @"Microsoft\..\_ms",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Mozilla\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Vault\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Credentials\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Protect\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\HomeGroup\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\SystemCertificates\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\Libraries\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Recovery\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Network\\",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Feeds Cache\\",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Identities\\",
                    DeleteMode.AllFilesAndEmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\CLR_",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Crypto\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\Microsoft.Windows.Cortana\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Internet Explorer",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Macromedia",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Adobe",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Opera Software",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\Microsoft.AccountsControl_",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\MicrosoftCorp\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\Microsoft.Windows.ShellExperienceHost_",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Search\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\microsoft.windowscommunicationsapps_",
                    DeleteMode.AllFilesAndEmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\Microsoft.Windows.Search_",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\Recent\\",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\clipboard",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Packages\\microsoft.windows.cortana_",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\One_e",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);

                _fileDeleter._8l(_2F, "Microsoft\\Windows\\Tether\\",
                    DeleteMode.EmptySubdirectories,
                    a);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean Other");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ScanThumbnailCaches(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                _fileDeleter._8l(_cR, "User Data\\Default\\GPUCache",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
                _fileDeleter._8l(_2F, "FileZilla\\Logs",
                    DeleteMode.EmptySubdirectories,
                    a);

                _fileDeleter._8l(_2F, "FileZilla\\Cache",
                    DeleteMode.AllFilesWithSubdirectories,
                    a);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean FileZilla");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ScanEnvironmentTemp(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                _fileDeleter._UG(
                    Environment.GetEnvironmentVariable("TEMP",
                        EnvironmentVariableTarget.Machine), a);

                _fileDeleter._UG(
                    Environment.GetEnvironmentVariable("TMP",
                        EnvironmentVariableTarget.User), a);
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean Env");
            return null;
        }
    }

    public async Task<GarbageDirectoryService> ClearOldFiles(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, true);
        try
        {
            if (b.IsAnalizeMode)
            {
                var folder = Path.Combine(_2F, @"Microsoft\Office-_");
                var maxAgeDays = 30;
                var dateReader = new FileDateReader();
                var files = Directory.GetFiles(folder).Where(f => f.EndsWith(".log")).ToList();

                foreach (var file in files)
                {
                    try
                    {
                        CancellationManager.ThrowIfCancellationRequested();
                        var date = dateReader._7Q(file);
                        if (date.HasValue && date.Value < DateTime.Now.AddDays(-maxAgeDays))
                        {
                            _fileDeleter._qQ(file, a);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception e)
                    {
                        LoggerService.LogError(e, "Err Clean old file " + file);
                    }
                }
            }

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (UnauthorizedAccessException)
        {
            return null;
        }
        catch (IOException)
        {
            return null;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean Jingle");
            return null;
        }
    }

    private Task<GarbageDirectoryService> ClearOfficeRecentCategory(GarbageResult b)
    {
        return ClearTempFolder(b);
    }

    private Task<GarbageDirectoryService> ClearFreeCategory(GarbageResult b)
    {
        return ScanAppCaches(b);
    }

    private Task<GarbageDirectoryService> ClearRegEditCategory(GarbageResult b)
    {
        return ScanBrowserCaches(b);
    }

    private Task<GarbageDirectoryService> ClearOfficeCacheCategory(GarbageResult b)
    {
        return ScanSystemCaches(b);
    }

    private Task<GarbageDirectoryService> ClearWindowsUpdateCategory(GarbageResult b)
    {
        return ScanThumbnailCaches(b);
    }

    private Task<GarbageDirectoryService> ClearOfficeFileCacheCategory(GarbageResult b)
    {
        return ScanEnvironmentTemp(b);
    }

    private Task<GarbageDirectoryService> ClearWindowsErrorCategory(GarbageResult b)
    {
        return ClearRegistryTraces(b);
    }

    public async Task<GarbageDirectoryService> ClearRegistryTraces(GarbageResult b)
    {
        GarbageDirectoryService a = new GarbageDirectoryService(b, false);
        try
        {
            _systemHelper.Probe._SB(Registry.CurrentUser, a,
                "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RecentDocs",
                "FREE_recent_docs");

            _systemHelper.Probe._SB(Registry.CurrentUser, a,
                "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\TypedPaths",
                "FREE_paths");

            return a;
        }
        catch (OperationCanceledException)
        {
            return a;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "Err Clean FREE");
            return null;
        }
    }

    private Task<GarbageDirectoryService> ClearProductCategory(GarbageResult b)
    {
        return ClearOldFiles(b);
    }

    private Task<GarbageDirectoryService> ClearCodeCategory(GarbageResult b)
    {
        return ScanLogFolder(b);
    }
}
