/*
 * Describes one cleaner category for files under a Microsoft\Windows folder below
 * RalriNiaData_Root, and supplies the routine that measures it. The constructor builds the folder
 * path once, and CategoryId exposes it. GetCategories hands out a single GarbageCategory whose
 * funcClearing points at AnalyzeCacheAsync. That routine makes a fresh GarbageDirectoryService on
 * each call and, only in analyze mode, passes it to two FileDeleter.AnalizeFileCount calls with
 * different patterns and DeleteMode values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

public class BrowserCacheCleaner : CleanerBase
{
    private readonly FileDeleter _commonFunc;
    private readonly string _applocalDataPath;
    public override string CategoryId => _applocalDataPath;

    public override string DisplayName => "BrowseHistoryDescription";

    public override List<string> Keywords => new List<string> { "browser" };

    public override MenuIcon Icon => new MenuIcon { Name = "BrowseHIstoryIcon", Height = 35, Width = 35 };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public BrowserCacheCleaner()
    {
        _commonFunc = new FileDeleter();
        // Joins with a backslash, so a root of C:\Data gives C:\Data\Microsoft\Windows with no
        // trailing separator. The patterns passed below add their own subfolder prefixes such as
        // Explorer\ and Recent\.
        _applocalDataPath = string.Join("\\", RalriNiaData_Root, @"Microsoft\Windows");

    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> GetCategories(GarbageResult result)
    {
        return new List<GarbageCategory>
        {
            new GarbageCategory { 
                Name = "Recent_download_files", TitleName = LocService.GetString("_DeleteOldSetupCache"), 
                Description = LocService.GetString("Recent_download_filesDescription"), 
                Icon = new MenuIcon { Name = "FolderIcon", Height = 25, Width = 20 }, funcClearing = AnalyzeCacheAsync }
        };
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeCacheAsync(GarbageResult result)
    {
        GarbageDirectoryService service = null;

        service = new GarbageDirectoryService(result, false);

        try
        {
            // Outside analyze mode no AnalizeFileCount call runs, and the service comes back as
            // constructed.
            if (result.IsAnalizeMode)
            {
                _commonFunc.AnalizeFileCount(_applocalDataPath, @"Explorer\iconcache*", DeleteMode.filedirectory, service);
                _commonFunc.AnalizeFileCount(_applocalDataPath, @"Recent\AutomaticDestinations\*.*", DeleteMode.directory, service);
            }
        }
        catch (OperationCanceledException) { return service; }
        catch (System.Exception ex)
        {
            // Any exception other than cancellation is logged and turns the result into null, so
            // whoever invokes funcClearing must handle null. Cancellation instead returns the same
            // service object.
            LoggerService.LogError(ex, "galdevex Cleaner Error :");
            return null;
        }

        return service;
    }
}
