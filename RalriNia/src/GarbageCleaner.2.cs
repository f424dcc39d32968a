/*
 * Plugs Microsoft Word cleanup into the profile cleaner framework. The constructor fixes the Word
 * folder under AppDataPath and lists its subdirectories once. GetCategories exposes three
 * categories whose funcClearing delegates point at the three async scan methods. Each scan method
 * builds a fresh GarbageDirectoryService from the caller's GarbageResult, hands it to the shared
 * DirectoryCleaner helper for every file mask it checks, and returns it, or null on a non-cancel
 * failure. Most mask checks run only when IsAnalizeMode is set, while the DeleteFilesInSubDir
 * calls run in either mode.
 */
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


[Cleaner]
public class GarbageCleaner : ProfileCleaner
{
    /// <summary>
    /// Despite its name, holds the Word folder itself, AppDataPath joined with Word by a backslash;
    /// DisplayName and the root-level checks use it.
    /// </summary>
    private readonly string _logName;
    private readonly string _logPath;
    /// <summary>
    /// One helper instance serves every mask and subfolder call in all three scan methods.
    /// </summary>
    private readonly DirectoryCleaner _garbageDirectoryFileHelper;
    /// <summary>
    /// The constructor replaces the initializer's empty list with the subdirectories of the Word
    /// folder; if that list is empty, the scan loops do nothing and only the root-level calls run.
    /// </summary>
    private readonly List<string> _wordPaths = new List<string>();

    public GarbageCleaner() : base()
    {
        _garbageDirectoryFileHelper = new DirectoryCleaner();

        // With an AppDataPath of X:\Data, the join gives X:\Data\Word.
        string[] logPathParts = new string[] { AppDataPath, "Word" };
        _logName = string.Join("\\", logPathParts);

        string[] logNamePathParts = new string[] { AppDataPath, @"Word\ИнформацияИжурнал" };
        _logPath = string.Join("\\", logNamePathParts);

        // Must follow the assignment of _logName, since it lists that folder; the list is taken
        // once per instance, so folders created later are not visited.
        _wordPaths = GetSubDirectories(_logName);
    }
    /// <summary>
    /// Shows the full Word folder path rather than a fixed label.
    /// </summary>
    public override string DisplayName => _logName;

    public override string Description => "Microsoft.Word";

    public override string ProcessName => "Office.MicrosoftWord";

    public override MenuIcon Icon => new MenuIcon { Name = "W.png", Width = 48, Height = 48 };
    
    /// <summary>
    /// Reports support unconditionally, without checking that the Word folder exists.
    /// </summary>
    public override bool IsSupported => true;
    /// <summary>
    /// Builds a new list on each call. The temporary-files entry is bound to AnalyzeAllAsync, the
    /// logs entry to CleanAllAsync and the open-files-history entry to ScanLogsAsync. All three
    /// share one localized description.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
    {
        return new List<GarbageCategory>
        {
            new GarbageCategory
            {
                Name = "Microsoft.Word.TemporaryFiles",
                TitleName = LocService.GetString("OfficeMicrosoftWord.TemporaryFiles.Title"),
                Description = LocService.GetString("OfficeMicrosoftWord.Description"),
                Icon = new MenuIcon
                {
                    Name = "283-icons8-clock-80.png",
                    Height = 48,
                    Width = 48
                },
                funcClearing = AnalyzeAllAsync
            },
            new GarbageCategory
            {
                Name = "Microsoft.Word.Logs",
                TitleName = LocService.GetString("OfficeMicrosoftWord.Logs.Title"),
                Description = LocService.GetString("OfficeMicrosoftWord.Description"),
                Icon = new MenuIcon
                {
                    Name = "258-icons8-scroll-80.png",
                    Height = 48,
                    Width = 48
                },
                funcClearing = CleanAllAsync
            },
            new GarbageCategory
            {
                Name = "Microsoft.Word.OpenFilesHistory",
                TitleName = LocService.GetString("OfficeMicrosoftWord.OpenFilesHistory.Title"),
                Description = LocService.GetString("OfficeMicrosoftWord.Description"),
                Icon = new MenuIcon
                {
                    Name = "308-icons8-document-80.png",
                    Height = 48,
                    Width = 48
                },
                funcClearing = ScanLogsAsync
            }
        };
    }

    /// <summary>
    /// Gathers temporary Word files into a fresh result object. For each subdirectory, the mask
    /// checks run only in analyze mode, while the three DeleteFilesInSubDir calls run in either
    /// mode. The Word folder itself then gets three mask checks in analyze mode and the 2052_warTMP
    /// calls in either mode. There is no await, so all work happens before the returned task
    /// completes.
    /// </summary>
    public async Task<GarbageDirectoryService> AnalyzeAllAsync(GarbageResult garbageResult)
    {
        // The second constructor argument is false in all three scan methods; this one instance
        // collects the results of every helper call below.
        GarbageDirectoryService garbageDirectory = new(garbageResult, false);

        try
        {
            foreach (var path in _wordPaths)
            {
                if (garbageResult.IsAnalizeMode)
                {
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "~$*.doc*", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "MSO*.tmp", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.tmp", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "WRS*.tmp", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wasemptypaste.temp", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wasupdatedatachange.temp", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wasbgrntscale.temp", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wasupdatedata.temp", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "main", DeleteMode.ByMaskRecursive, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "~WRL*.tmp", DeleteMode.OnlyFiles, garbageDirectory);
                }

                // Runs outside the analyze-mode check, so these subfolder calls also happen in
                // clearing mode; Временный is visited twice, first with * and then with *.tmp.
                _garbageDirectoryFileHelper.DeleteFilesInSubDir(path, "Временный", "*", garbageDirectory);
                _garbageDirectoryFileHelper.DeleteFilesInSubDir(path, "105_warTMP", "*", garbageDirectory);
                _garbageDirectoryFileHelper.DeleteFilesInSubDir(path, "Временный", "*.tmp", garbageDirectory);
            }

            if (garbageResult.IsAnalizeMode)
            {
                // These masks target the Word folder itself rather than each subdirectory.
                _garbageDirectoryFileHelper.DeleteFilesInDir(_logName, "~WRD*.tmp", DeleteMode.OnlyByMask, garbageDirectory);
                _garbageDirectoryFileHelper.DeleteFilesInDir(_logName, "~$*.dot*", DeleteMode.OnlyFiles, garbageDirectory);
                _garbageDirectoryFileHelper.DeleteFilesInDir(_logName, "*.wbk", DeleteMode.OnlyFiles, garbageDirectory);
            }

            // 2052_warTMP is looked for only directly under the Word folder, whereas 105_warTMP is
            // looked for inside each subdirectory.
            _garbageDirectoryFileHelper.DeleteFilesInSubDir(_logName, "2052_warTMP", "*", garbageDirectory);
            _garbageDirectoryFileHelper.DeleteFilesInSubDir(_logName, "2052_warTMP", "*.tmp", garbageDirectory);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not treated as an error: the result object is returned with whatever
            // the calls before the cancel had added.
            return garbageDirectory; // Иногда решается пользователем
        }
        catch (Exception ex)
        {
            // Any other failure is logged under a fixed tag and yields null instead of a partial
            // result, so callers must handle a null task result.
            LoggerService.LogError(ex, "MicrosoftWordGarbageBehavior.TemporaryFilesClearing");
            return null;
        }
        return garbageDirectory;
    }

    /// <summary>
    /// Despite its name, checks recent-file and history records and backs the open-files-history
    /// category. All eight masks run per subdirectory and only in analyze mode, so in clearing mode
    /// it returns the fresh result object without any helper call. Nothing is checked in the Word
    /// folder itself.
    /// </summary>
    public async Task<GarbageDirectoryService> ScanLogsAsync(GarbageResult garbageResult)
    {
        GarbageDirectoryService garbageDirectory = new(garbageResult, false);

        try
        {
            if (garbageResult.IsAnalizeMode)
            {
                foreach (var path in _wordPaths)
                {
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wrdrf2s.reg", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wordrf2.reg", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "future.recentfiles.plist", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "Recent.recentfiles.plist", DeleteMode.OnlyFiles, garbageDirectory);
                    // The two history names differ only by an underscore, and each is checked
                    // separately.
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "MicrosoftWord_History.history.plist", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "Microsoft_Word_History.history.plist", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "FilesInScheduler.dat", DeleteMode.OnlyFiles, garbageDirectory);
                    // g_choice.dag is the only mask in this method passed with ByMaskRecursive.
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "g_choice.dag", DeleteMode.ByMaskRecursive, garbageDirectory);
                }
            }
        }
        catch (OperationCanceledException)
        {
            return garbageDirectory; // Иногда решается пользователем
        }
        catch (Exception ex)
        {
            // As in the other scan methods, a non-cancel failure is logged and null is returned.
            LoggerService.LogError(ex, "MicrosoftWordGarbageBehavior.OpenFilesHistoryFilesClearing");
            return null;
        }
        return garbageDirectory;
    }

    /// <summary>
    /// Backs the logs category. In clearing mode it calls ProcessDatabaseFiles and
    /// ProcessPreferenceFiles for each subdirectory with the *.sqlite and *.plist masks. In analyze
    /// mode it checks 25 masks per subdirectory. The Create subfolder call runs for each
    /// subdirectory in either mode, and the Word folder itself gets *.wiz and *.log checks in
    /// analyze mode.
    /// </summary>
    public async Task<GarbageDirectoryService> CleanAllAsync(GarbageResult garbageResult)
    {
        GarbageDirectoryService garbageDirectory = new(garbageResult, false);

        try
        {
            foreach (var path in _wordPaths)
            {
                // The clearing and analyze checks are separate ifs, so with both flags set both
                // blocks run for the same path, clearing first.
                if (garbageResult.IsClearingMode)
                {
                    // These two calls are not passed garbageDirectory, unlike the helper calls.
                    ProcessDatabaseFiles(path, "*.sqlite");
                    ProcessPreferenceFiles(path, "*.plist");
                }

                if (garbageResult.IsAnalizeMode)
                {
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "ofread*.wbk", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "ofice.log", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "bsinfo.ini", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "itemdata.msocache", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "itemdata.olk", DeleteMode.All, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "backup.wiz", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "globaldot.dot", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "global.sgc", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "normal.wiz", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wdfnhelp.pnf", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "wrdfindr.iny", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "olattmp.olk", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.mso", DeleteMode.OnlyByMask, garbageDirectory);
                    // Under standard file wildcards, the seven question marks match only
                    // seven-character names; the broader *.prf mask with DeleteMode.All follows
                    // further down.
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "???????.prf", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "gdrpc.log", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "GDSrpc*.log", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.wml", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "door43.tmp", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "build.log", DeleteMode.OnlyByMask, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "ooxmlcs.log", DeleteMode.OnlyFiles, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "mruexcel.dat", DeleteMode.All, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "sygnaturki.dat", DeleteMode.All, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.wbk", DeleteMode.All, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.prf", DeleteMode.All, garbageDirectory);
                    _garbageDirectoryFileHelper.DeleteFilesInDir(path, "*.sgc", DeleteMode.All, garbageDirectory);
                }

                // Runs for each subdirectory whatever the mode flags, matching only .log files in
                // its Create subfolder.
                _garbageDirectoryFileHelper.DeleteFilesInSubDir(path, "Create", "*.log", garbageDirectory);
            }

            if (garbageResult.IsAnalizeMode)
            {
                // Only *.wiz and *.log are checked directly in the Word folder; every other mask
                // in this method applies inside the subdirectories.
                _garbageDirectoryFileHelper.DeleteFilesInDir(_logName, "*.wiz", DeleteMode.OnlyFiles, garbageDirectory);
                _garbageDirectoryFileHelper.DeleteFilesInDir(_logName, "*.log", DeleteMode.OnlyByMask, garbageDirectory);
            }
        }
        catch (OperationCanceledException)
        {
            return garbageDirectory; // Иногда решается пользователем
        }
        catch (Exception ex)
        {
            // The tag names log-file clearing, matching the category this method backs rather than
            // the method name.
            LoggerService.LogError(ex, "MicrosoftWordGarbageBehavior.LogFilesClearing");
            return null;
        }
        return garbageDirectory;
    }
}
