/*
 * Describes a cleaner category for setup-related files in a Cleaner folder under
 * RalriNiaData_Root. The constructor fixes that folder once, and CategoryId returns it.
 * GetCategories builds one GarbageCategory whose funcClearing is AnalyzeLogsAsync. That method
 * creates a new GarbageDirectoryService for each call. In analyze mode only, it has FileDeleter
 * count five name patterns into that service in a fixed order: four in the Cleaner folder and one
 * directly in the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared.Model.Garbage;
using Shared.Model;
using Shared.Model.Enums;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Services;

public class LogFileCleaner : CleanerBase
{
    private readonly FileDeleter _commonFunc;
    private readonly string _cleanarSubPath;       

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public LogFileCleaner()
    {
        _commonFunc = new FileDeleter();
        // With a root of C:\Data this yields C:\Data\Cleaner, with no trailing separator.
        _cleanarSubPath = string.Join(@"\", RalriNiaData_Root, "Cleaner");
    }

    public override string CategoryId => _cleanarSubPath;

    public override string DisplayName => "_DeleteSetupCacheDescription";

    /// <summary>
    /// Each read builds a new list, so changes made to a returned list are not kept.
    /// </summary>
    public override List<string> Keywords => new List<string> { "log" };

    public override MenuIcon Icon => new MenuIcon { Name = "HistoryIcon", Height = 25, Width = 20 };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> GetCategories(GarbageResult result)
    {
        return new List<GarbageCategory>
        {
            new GarbageCategory {Name = "Obsolete_File",
                TitleName = LocService.GetString("_DeleteOldSetupCache"),
                Description = LocService.GetString("_DeleteOldSetupCacheDescription"), Icon = new MenuIcon { Name = "FastIcon", Height = 30, Width = 25 }, funcClearing = AnalyzeLogsAsync }
        };
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeLogsAsync(GarbageResult result)
    {
        GarbageDirectoryService service = null;

        service = new GarbageDirectoryService(result, false);

        try
        {
            // The method contains no await, so all counting runs synchronously on the caller's
            // thread before the completed task is returned. Outside analyze mode nothing is
            // counted.
            if (result.IsAnalizeMode)
            {
                _commonFunc.AnalizeFileCount(_cleanarSubPath, "SetupOld*", DeleteMode.file, service);
                _commonFunc.AnalizeFileCount(_cleanarSubPath, "SetupLog*", DeleteMode.file, service);
                _commonFunc.AnalizeFileCount(_cleanarSubPath, "SetupSize*", DeleteMode.file, service);
                _commonFunc.AnalizeFileCount(_cleanarSubPath, "SetupTime*", DeleteMode.directory, service);
                // Searches RalriNiaData_Root itself, not the Cleaner subfolder used by the four
                // calls above.
                _commonFunc.AnalizeFileCount(RalriNiaData_Root, "setup.txt", DeleteMode.directory, service);
            }
        }
        catch (OperationCanceledException) { return service; }
        catch (System.Exception ex)
        {
            // Failures other than cancellation are logged, and null is returned in place of a
            // service.
            LoggerService.LogError(ex, "galdevex Cleaner Error:");
            return null;
        }

        return service;
    }
}
