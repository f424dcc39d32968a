/*
 * Declares a cleaner rooted at the Downloads folder under UserProfile. In analyze mode it passes
 * that folder to a FileDeleter once per unfinished-download extension. Its single category links
 * to ClearDownloadsAsync, which collects results in one GarbageDirectoryService. It returns that
 * service, the partial service on cancellation, or null on any other error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

public class DownloadCleaner : CleanerBase
{
    private readonly FileDeleter _helper;
    private readonly string _basePath;

    public DownloadCleaner()
    {
        _helper = new FileDeleter();
        // With a UserProfile of X:\Home this gives X:\Home\Downloads, which RootPath reports.
        _basePath = string.Join(
            @"\",
            UserProfile,
            "Downloads"
        );
    }

    public override string RootPath => _basePath;
    public override string CategoryKey => "Downloads";

    public override System.Collections.Generic.List<string> SearchPatterns => new() { "Downloads", "Windows" };

    /// <summary>
    /// A fresh MenuIcon is built on each read; the category below uses Folder.png rather than this
    /// image.
    /// </summary>
    public override MenuIcon Icon => new MenuIcon
    {
        Name = "DownloadCleaner.png",
        Width = 24,
        Height = 24,
    };

    public override List<GarbageCategory> BuildCategories(GarbageResult result) =>
        new()
        {
            new GarbageCategory
            {
                Name = "Downloads",
                TitleName = LocService.GetString("Cleaners.Files.Title"),
                Description = LocService.GetString("Cleaners.DownloadCleaner.Description"),
                Icon = new MenuIcon
                {
                    Name = "Folder.png",
                    Height = 24,
                    Width = 24,
                },
                funcClearing = ClearDownloadsAsync,
            },
        };

    public async Task<GarbageDirectoryService> ClearDownloadsAsync(GarbageResult result)
    {
        // Made outside the try so both the normal and the cancellation paths return the same
        // instance.
        var gcService = new GarbageDirectoryService(result);

        try
        {
            if (result.IsAnalizeMode)
            {
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.tmp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                // The extensions use different modes: .tmp and .part go with ExtensionOnly, while
                // .crdownload, .partial and .download go with DetectTemp.
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.crdownload",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.part",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.partial",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.download",
                    DeleteMode.DetectTemp,
                    gcService
                );
            }
        }
        catch (OperationCanceledException)
        {
            // Returns whatever the scans recorded before cancellation.
            return gcService;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Clearing Clearing");
            // Null marks failure for the caller, as distinct from the empty service returned when
            // analyze mode is off.
            return null;
        }

        return gcService;
    }
}
