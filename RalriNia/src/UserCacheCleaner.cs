/*
 * Scans profile folders under a user-data root in the application data folder and adds cache, log
 * and storage locations to a GarbageDirectoryService for three cleaning categories. The
 * constructor builds the root path and takes one snapshot of its profile subfolders, and every
 * scan method reads that same list. GetCategories binds each category to a private wrapper that
 * forwards to one scan method, so the category the user picks decides which folders are visited.
 * Each scan reads the GarbageResult mode flags to decide which steps run, and all three share one
 * DirectoryCleaner instance.
 */
using Shared;
using Microsoft.Win32;

using Shared;
using Shared.Abstract;
using Shared.Interface;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Shared.Services;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using Shared.Model.Garbage;
using Shared.UI_Core;

using Glob;

/// <summary>
/// Gives the base ProfileCleaner a process name, an icon and the category list; IsSupported returns
/// true unconditionally, so this class makes no installation check of its own.
/// </summary>
[Cleaner]
public class UserCacheCleaner : ProfileCleaner
{
    /// <summary>
    /// Ends in a wildcard segment; it is used as is for profile enumeration and for the root-level
    /// file patterns, and is trimmed only where the bare folder is needed.
    /// </summary>
    private readonly string _userDataPath;
    private readonly string _recoveryManagerPath;
    /// <summary>
    /// One DirectoryCleaner serves all three scans; each call is handed the service being filled,
    /// so results from separate scans stay in separate GarbageDirectoryService objects.
    /// </summary>
    private readonly DirectoryCleaner _directoryCleaner;
    /// <summary>
    /// Replaced in the constructor by the result of GetSubDirectories, so the empty initializer
    /// never survives construction; profile folders created after that are not seen until a new
    /// instance is made.
    /// </summary>
    private readonly List<string> _profileDirectories = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public UserCacheCleaner()
    {
        _directoryCleaner = new DirectoryCleaner();

        // string.Join puts one backslash between the parts, so an AppDataPath of C:\Data gives
        // C:\Data\Asus\ZenTime\User Data\*.
        _userDataPath = string.Join(@"\", AppDataPath, @"Asus\ZenTime\User Data\*");
        _recoveryManagerPath = string.Join(@"\", AppDataPath, @"HP\HP Application Recovery Manager");
        // Profiles are listed only here, once; the scan methods loop over this snapshot and do no
        // listing of profiles themselves.
        _profileDirectories = GetSubDirectories(_userDataPath);
    }

    public override string DisplayName => _userDataPath;

    public override string Description
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => @"asus_zen.ico";
    }

    public override string ProcessName
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => @"Asus ZenTime";
    }

    public override MenuIcon Icon
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => new MenuIcon { Name = @"asus_zen.ico", Width = 24, Height = 24 };
    }

    public override Boolean IsSupported
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> GetCategories(GarbageResult b)
    {
        // Three categories are returned, and each funcClearing is a method group that points to
        // one of the wrappers at the end of the class; Name is the key, while TitleName and
        // Description are looked up through LocService.
        return new List<GarbageCategory>
        {
            new GarbageCategory
            {
                Name=@"Gemini",
                TitleName=LocService.GetString("M_DetectionCandidates_Gemini"),
                Description=LocService.GetString("D_DetectionCandidates_Gemini"),
                Icon=new MenuIcon
                {
                    Name="gemini.ico",
                    Height=16,
                    Width=24
                },
                funcClearing=ClearAllCategory
            },
            new GarbageCategory
            {
                Name="IndieLearning",
                TitleName=LocService.GetString("M_DetectionCandidates_IndieLearning"),
                Description=LocService.GetString("D_DetectionCandidates_IndieLearning"),
                Icon=new MenuIcon
                {
                    Name="exe.ico",
                    Height=24,
                    Width=24
                },
                funcClearing=ClearProfileCategory
            },
            new GarbageCategory
            {
                Name="HPApp",
                TitleName=LocService.GetString("M_DetectionCandidates_HpAppRecoveryManager"),
                Description=LocService.GetString("D_DetectionCandidates_Gemini"),
                Icon=new MenuIcon
                {
                    Name="hp.ico",
                    Height=16,
                    Width=16
                },
                funcClearing=ClearMediaCategory
            }
        };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> CleanAllAsync(GarbageResult b)
    {
        // A new service is made for each call to collect this scan's matches, and the same object
        // is returned on cancellation so partial results are kept.
        var directoryService = new GarbageDirectoryService(b, false);
        try
        {
            foreach (var item in _profileDirectories)
            {
                // Folder-level entries are added only in analyze mode, each with its own
                // DeleteMode, while the file-pattern calls below run in every mode.
                if (b.IsAnalizeMode)
                {
                    _directoryCleaner._jC(item, "Log", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Service Worker", DeleteMode._zC, directoryService);
                    _directoryCleaner._jC(item, "blob_storage", DeleteMode._qB, directoryService);
                    _directoryCleaner._jC(item, "Code Cache", DeleteMode._qB, directoryService);
                    _directoryCleaner._jC(item, @"Cache\Code Cache", DeleteMode._qB, directoryService);
                    _directoryCleaner._jC(item, @"Cache\Cache_Data", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, @"ShaderCache\GPUCache", DeleteMode._qB, directoryService);
                    _directoryCleaner._jC(item, @"Local Storage\leveldb", DeleteMode._zC, directoryService);
                    _directoryCleaner._jC(item, @"Local Storage\levelDB", DeleteMode._zC, directoryService);
                    _directoryCleaner._jC(item, "databases", DeleteMode._QB, directoryService);
                }

                // The pattern argument holds two patterns in one string, separated by a semicolon
                // and a space, and is passed on unchanged.
                _directoryCleaner._Pi(item, "CACHE", @"*.db; *.wal", directoryService);
                _directoryCleaner._Pi(item, @"Cache\Cache_Data", "data_*", directoryService);
                _directoryCleaner._Pi(item, @"Cache\Cache_Data", "f_*", directoryService);
            }

            if (b.IsAnalizeMode)
            {
                // TrimEnd strips every trailing asterisk, then every trailing backslash, so
                // C:\Data\Asus\ZenTime\User Data\* becomes C:\Data\Asus\ZenTime\User Data, the
                // folder that holds the profiles.
                var userDataRoot = _userDataPath.TrimEnd('*').TrimEnd('\\');
                _directoryCleaner._jC(userDataRoot, "Crashpad", DeleteMode._fA, directoryService);
                _directoryCleaner._jC(userDataRoot, "Local Storage", DeleteMode._qB, directoryService);
                _directoryCleaner._jC(userDataRoot, "webPlus", DeleteMode._IB, directoryService);
            }

            // These calls receive _userDataPath with the wildcard segment still attached, unlike
            // the trimmed root used just above.
            _directoryCleaner._Pi(_userDataPath, "*.log", "*.db-*", directoryService);
            _directoryCleaner._Pi(_userDataPath, @"IndexedDB\storage\metadata.sqlite", @"*.sqlite-*", directoryService);
            return directoryService;
        }
        catch (OperationCanceledException)
        {
            return directoryService;
        }
        catch (Exception exception)
        {
            // Any other failure is logged and null is returned in place of the partial service, so
            // callers must check for null before using the result.
            LoggerService.LogError(exception, "Detection of candidate files for the Chromium Series");
            return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeAsync(GarbageResult b)
    {
        var directoryService = new GarbageDirectoryService(b, false);
        try
        {
            // Without analyze mode nothing is visited and an empty service is returned, not null.
            if (b.IsAnalizeMode)
            {
                // Each profile gets the same eight subfolder entries; Photos, Cloud, Log and the
                // first three Cache subfolders share one DeleteMode, and the last two share
                // another.
                foreach (var item in _profileDirectories)
                {
                    _directoryCleaner._jC(item, "Photos", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Cloud", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Log", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Cache\http_crawler", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Cache\json_download", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Cache\tr_screenshot", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Cache\image_cache", DeleteMode._zC, directoryService);
                    _directoryCleaner._jC(item, @"Cache\image_process", DeleteMode._zC, directoryService);
                }
            }

            return directoryService;
        }
        catch (OperationCanceledException)
        {
            return directoryService;
        }
        catch (Exception exception)
        {
            LoggerService.LogError(exception, "Detection of candidate files for the BraveCrawler");
            return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> ClearAndAnalyzeAsync(GarbageResult b)
    {
        var directoryService = new GarbageDirectoryService(b, false);
        try
        {
            foreach (string item in _profileDirectories)
            {
                // These inherited helpers get only the profile folder and a name, not
                // directoryService, so nothing they do is recorded in the returned service.
                if (b.IsClearingMode)
                {
                    ProcessDatabaseFiles(item, "File_Cache");
                    ProcessPreferenceFiles(item, "GPUCache");
                }

                // The two mode checks are separate, so a GarbageResult with both flags set runs
                // the clearing helpers and then adds the analysis entries for the same profile.
                if (b.IsAnalizeMode)
                {
                    _directoryCleaner._jC(item, "Cache_Data", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Code Cache", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Cache\Code Cache", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Local Storage", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Session Storage", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, @"ShaderCache\GPUCache", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, "LocalStorage", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "key-value-storage", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "datareporting", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"storage\default\*", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"storage\permanent", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, "safebrowsing", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"Service Worker", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, "blob_storage", DeleteMode._QB, directoryService);
                    _directoryCleaner._jC(item, @"Local Storage\leveldb", DeleteMode._wB, directoryService);
                    _directoryCleaner._jC(item, @"Local Storage\levelDB", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "file_system", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "databases", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "IndexedDB", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, @"leveldb\index*", DeleteMode._fA, directoryService);
                    _directoryCleaner._jC(item, "Unresolved_Path_1", DeleteMode._QB, directoryService);
                    _directoryCleaner._jC(item, "Unresolved_Path_2", DeleteMode._IB, directoryService);
                    _directoryCleaner._jC(item, "Unresolved_Path_3", DeleteMode._QB, directoryService);
                    _directoryCleaner._jC(item, "Unresolved_Path_4", DeleteMode._zC, directoryService);
                    _directoryCleaner._jC(item, "Unresolved_Path_5", DeleteMode._IB, directoryService);
                }

                // Runs for every profile in every mode, with a wildcard folder name and two
                // patterns in one argument.
                _directoryCleaner._Pi(item, "Cache*", "data_*; index-dir", directoryService);
            }

            if (b.IsAnalizeMode)
            {
                // These root-level entries also receive _userDataPath with its trailing wildcard
                // segment and are added only after every profile has been handled.
                _directoryCleaner._jC(_userDataPath, "File_Cache", DeleteMode._fA, directoryService);
                _directoryCleaner._jC(_userDataPath, @"storage.sync-data\db", DeleteMode._wB, directoryService);
            }

            return directoryService;
        }
        catch (OperationCanceledException)
        {
            return directoryService;
        }
        catch (Exception exception)
        {
            LoggerService.LogError(exception, "Detection of candidate files for the GOMBrowser");
            return null;
        }
    }

    /// <summary>
    /// Gemini maps to CleanAllAsync through this wrapper; each category gets its own private
    /// forwarder that passes the GarbageResult on unchanged.
    /// </summary>
    private Task<GarbageDirectoryService> ClearAllCategory(GarbageResult b)
    {
        return CleanAllAsync(b);
    }

    /// <summary>
    /// IndieLearning maps to ClearAndAnalyzeAsync, the only scan that runs the clearing helpers.
    /// </summary>
    private Task<GarbageDirectoryService> ClearProfileCategory(GarbageResult b)
    {
        return ClearAndAnalyzeAsync(b);
    }

    /// <summary>
    /// HPApp maps to AnalyzeAsync, which does nothing outside analyze mode.
    /// </summary>
    private Task<GarbageDirectoryService> ClearMediaCategory(GarbageResult b)
    {
        return AnalyzeAsync(b);
    }
}
