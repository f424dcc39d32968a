/*
 * Declares a cleaner, marked with the Cleaner attribute, rooted at the Temp folder under
 * LocalAppData. Its one category links to ClearTempAsync. In analyze mode that method runs four
 * pattern scans through FileDeleter into a shared GarbageDirectoryService and returns it, or null
 * after a non-cancellation error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

[Cleaner]
public class TempCleaner : CleanerBase
{
    private readonly FileDeleter _helper;
    private readonly string _basePath;

    public TempCleaner()
    {
        _helper = new FileDeleter();
        // With a LocalAppData of X:\Local this gives X:\Local\Temp, the value RootPath reports.
        _basePath = string.Join(
            @"\",
            LocalAppData,
            "Temp"
        );
    }


    public override string RootPath => _basePath;
    public override string CategoryKey => "Temp";

    public override System.Collections.Generic.List<string> SearchPatterns => new() { "Temp", "Windows" };

    /// <summary>
    /// The menu icon is 32 by 32, while the category icon below is 24 by 24.
    /// </summary>
    public override MenuIcon Icon =>
        new()
        {
            Name = "TempCleaner.png",
            Width = 32,
            Height = 32,
        };

    public override List<GarbageCategory> BuildCategories(GarbageResult result) =>
        new()
        {
            new GarbageCategory
            {
                Name = "Temp",
                TitleName = LocService.GetString("Cleaners.TempCleaner.Name"),
                Description = LocService.GetString("Cleaners.TempCleaner.Description"),
                Icon = new MenuIcon
                {
                    Name = "Folder.png",
                    Height = 24,
                    Width = 24,
                },
                funcClearing = ClearTempAsync,
            },
        };

    public async Task<GarbageDirectoryService> ClearTempAsync(GarbageResult result)
    {
        var gcService = new GarbageDirectoryService(result);

        try
        {
            if (result.IsAnalizeMode)
            {
                // Only this call scans _basePath; the three that follow are rooted at UserProfile,
                // so RootPath does not bound everything this method collects.
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.tmp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    UserProfile,
                    "cache",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                // Here * is paired with DetectTemp rather than AllFiles, so which of the matched
                // files are picked depends on that mode.
                _helper.CheckDirAndAddToFileList(
                    UserProfile,
                    "*",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    UserProfile,
                    "*.temp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelling returns whatever the scans recorded before it, rather than null.
            return gcService;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Clearing Clearing");
            // Any other exception is logged and yields null, so the caller must check for it.
            return null;
        }

        return gcService;
    }
}
