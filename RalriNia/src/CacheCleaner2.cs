/*
 * Declares a cleaner rooted at the Cache folder under LocalAppData. In analyze mode it passes that
 * folder to a FileDeleter once for each file pattern or subfolder name, each time with a delete
 * mode. BuildCategories hands out one category whose clearing delegate is ClearCacheAsync, so that
 * category is the entry point to the scan. All scan calls share one GarbageDirectoryService built
 * from the incoming result. That service is what the method returns, or null after an error other
 * than cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

public class CacheCleaner2 : CleanerBase
{
    /// <summary>
    /// One instance serves every scan call in ClearCacheAsync for the lifetime of the cleaner.
    /// </summary>
    private readonly FileDeleter _helper;
    private readonly string _basePath;

    public CacheCleaner2()
    {
        _helper = new FileDeleter();
        // Joined with a backslash, so a LocalAppData of X:\Local yields X:\Local\Cache;
        // string.Join treats a null element as empty, so a null LocalAppData would leave just
        // \Cache.
        _basePath = string.Join(
            @"\",
            LocalAppData,
            "Cache"
        );
    }

    public override string RootPath => _basePath;

    public override string CategoryKey => "Cache";

    /// <summary>
    /// The list is built anew on each read, so a caller that edits the returned list changes
    /// nothing the next reader sees.
    /// </summary>
    public override System.Collections.Generic.List<string> SearchPatterns =>
        new() { "Cache", "Windows", "Temp", "Code Cache", "CacheStorage", "ScriptCache", "GPUCache" };

    public override MenuIcon Icon =>
        new()
        {
            Name = "CacheCleaner.png",
            Width = 24,
            Height = 24,
        };

    /// <summary>
    /// The category carries ClearCacheAsync, bound to this instance, as funcClearing, so clearing
    /// the category scans with this cleaner's _basePath and _helper.
    /// </summary>
    public override List<GarbageCategory> BuildCategories(GarbageResult result) =>
        new()
        {
            new GarbageCategory
            {
                Name = "Cache",
                TitleName = LocService.GetString("Cleaners.Files.Title"),
                Description = LocService.GetString("Cleaners.CacheCleaner.Description"),
                Icon = new MenuIcon
                {
                    Name = "CacheCleaner.png",
                    Height = 24,
                    Width = 24,
                },
                funcClearing = ClearCacheAsync,
            },
        };

    public async Task<GarbageDirectoryService> ClearCacheAsync(GarbageResult result)
    {
        // Created before the try so the cancellation handler can still return it with whatever the
        // earlier calls recorded.
        var gcService = new GarbageDirectoryService(result);

        try
        {
            // Scans run only in analyze mode; otherwise the empty service made above is returned
            // unchanged.
            if (result.IsAnalizeMode)
            {
                // Every call scans the same root with a different pattern or subfolder and its own
                // DeleteMode, and all of them hand gcService over to receive what they find.
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.tmp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "cache",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*",
                    DeleteMode.AllFiles,
                    gcService
                );
                // Subfolder paths are given relative to _basePath with a backslash, the same
                // separator used to build the root.
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    @"Service Worker\CacheStorage",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    @"Service Worker\ScriptCache",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    @"Code Cache\js",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.temp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.cache",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.old",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.bak",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.log",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "GPUCache",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "Code Cache",
                    DeleteMode.DetectTemp,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "Cache_Data",
                    DeleteMode.AllFiles,
                    gcService
                );
                _helper.CheckDirAndAddToFileList(
                    _basePath,
                    "*.dmp",
                    DeleteMode.ExtensionOnly,
                    gcService
                );
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not treated as an error: the partly filled service goes back to the
            // caller instead of null.
            return gcService;
        }
        catch (Exception ex)
        {
            // This handler must stay after the cancellation one, since a catch of Exception placed
            // first would make the narrower catch unreachable and the code would not compile.
            LoggerService.LogError(ex, "Clearing Clearing");
            // Callers of funcClearing must therefore handle a null result for any failure other
            // than cancellation.
            return null;
        }

        return gcService;
    }
}
