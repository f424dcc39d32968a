/*
 * Describes a cleaner with two font-cache categories, each backed by its own analysis method. The
 * constructor builds both stored paths from RalriNiaData_Root with the same Microsoft\Windows\
 * suffix, so they hold equal strings; CategoryId exposes one, and both analysis methods search the
 * other. GetCategories returns the categories in a fixed order, current then past, wiring
 * AnalyzeCacheAsync and AnalyzeAlternateAsync as their funcClearing. Each method creates its own
 * GarbageDirectoryService and counts one pattern, but only in analyze mode. On failure it logs and
 * returns null; on cancellation it returns the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO;
using Shared.Model.Garbage;
using Shared.Model;
using Shared.Model.Enums;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Services;

/// <summary>
/// 캐시 관리 플러그인
/// </summary>
[Cleaner]
public class SystemCacheCleaner2 : CleanerBase
{
    private readonly FileDeleter _commonFunc;
    private readonly string _applocalDataPath;
    private readonly string _roamingDataPath;

    public override string CategoryId => _applocalDataPath;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public SystemCacheCleaner2()
    {
        _commonFunc = new FileDeleter();
        // The suffix ends in a backslash, so a root of C:\Data gives C:\Data\Microsoft\Windows\
        // including the trailing separator.
        _applocalDataPath = string.Join("\\", RalriNiaData_Root, @"Microsoft\Windows\");
        _roamingDataPath = string.Join("\\", RalriNiaData_Root, @"Microsoft\Windows\");
    }

    public override string DisplayName => "FontDescription";

    public override MenuIcon Icon => new MenuIcon { Name = "HistoryIcon", Height = 25, Width = 30 };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> GetCategories(GarbageResult result)
    {
        return new List<GarbageCategory>
        {
            new GarbageCategory { Name = "Current_font_cache", TitleName = LocService.GetString("GALDEVEX 정보"), Description = LocService.GetString("Current_font_cacheDescription"), Icon = new MenuIcon { Name = "HistoryIcon", Height = 20, Width = 30 }, funcClearing = AnalyzeCacheAsync },
            new GarbageCategory { Name = "Past_font_cache", TitleName = LocService.GetString("_DeleteOldFontCache"), Description = LocService.GetString("_DeleteOldFontCacheDescription"), Icon = new MenuIcon { Name = "HistoryIcon", Height = 25, Width = 25 }, funcClearing = AnalyzeAlternateAsync }
        };
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeCacheAsync(GarbageResult result)
    {
        GarbageDirectoryService service = null;

        service = new GarbageDirectoryService(result, false);

        try
        {
            if (result.IsAnalizeMode)
            {
                // Passes the exact name FontCache with no wildcard, unlike the FontCache88*
                // pattern used by AnalyzeAlternateAsync.
                _commonFunc.AnalizeFileCount(_roamingDataPath, "FontCache", DeleteMode.file, service);
            }
        }
        catch (OperationCanceledException) { return service; }
        catch (System.Exception ex)
        {
            // Both analysis methods log under the same FontCleaner prefix, so the log entry alone
            // does not show which category failed.
            LoggerService.LogError(ex, "FontCleaner Error:");
            return null;
        }

        return service;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeAlternateAsync(GarbageResult result)
    {
        GarbageDirectoryService service = null;

        service = new GarbageDirectoryService(result, false);

        try
        {
            if (result.IsAnalizeMode)
            {
                // Path.Combine given a single argument returns it unchanged, so this searches the
                // same folder as AnalyzeCacheAsync, only with the FontCache88* pattern.
                _commonFunc.AnalizeFileCount(Path.Combine(_roamingDataPath), "FontCache88*", DeleteMode.file, service);
            }
        }
        catch (OperationCanceledException) { return service; }
        catch (System.Exception ex)
        {
            LoggerService.LogError(ex, "FontCleaner Error:");
            return null;
        }

        return service;
    }

}
