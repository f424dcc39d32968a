/*
 * Provides a cleaner with two garbage categories, each wired to a method that scans directories
 * through one shared DirectoryCleaner. Each method collects its results into a
 * GarbageDirectoryService built from the incoming GarbageResult. The paths are fixed once in the
 * constructor from LocalAppDataPath and are reused on every call. Scanning happens only in
 * analysis mode; in any other mode each method returns an empty collector. Cancellation returns
 * whatever was gathered, while any other exception is logged and becomes a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Shared.Model;
using Shared.Services;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Garbage;

using Microsoft.Win32;


[Cleaner]
public class FileGarbageCleaner : GarbageCleanerBase
{
    /// <summary>
    /// Built once in the constructor and returned unchanged by DisplayName.
    /// </summary>
    private readonly string _displayName;
    private readonly string _workingPath;
    /// <summary>
    /// One instance is shared by both category methods, so every _jC call from this class goes
    /// through it.
    /// </summary>
    private readonly DirectoryCleaner _directoryCleaner;
    
    public FileGarbageCleaner()
    {
        _directoryCleaner = new DirectoryCleaner();
        
        // _displayName joins LocalAppDataPath and a fixed name with ":", giving
        // "<LocalAppDataPath>:<name>"; _workingPath combines them into a directory path passed to _jC.
        _displayName = string.Join(":", LocalAppDataPath, "M18a965970b1c443c9320d524ea2a6a39");
        _workingPath = System.IO.Path.Combine(LocalAppDataPath, "M486f835469914a90ab87ce3cfb6fef1b");
    }
    
    public override string DisplayName => _displayName;
    public override string Description => "_CBCF";
    public override string ProcessName => "_427A";
    /// <summary>
    /// A new MenuIcon is created on each read, so callers never share one instance.
    /// </summary>
    public override MenuIcon Icon => new MenuIcon { Name = "service", Width = 24, Height = 24 };
    public override bool IsSupported => true;

    /// <summary>
    /// The b argument is not read; each call builds a fresh list whose entries point funcClearing
    /// at this instance's methods.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult b) => new List<GarbageCategory>
    {
        new GarbageCategory
        {
            Name = "M2df14e7d4c4f4e3c95e916bc701a5360",
            TitleName = LocService.GetString("_E7AC"),
            Description = LocService.GetString("_D3D6"),
            Icon = new MenuIcon
            {
                Name = "service_module_setting",
                Height = 24,
                Width = 24
            },
            funcClearing = CleanTempFilesAsync
        },
        new GarbageCategory { Name = "M201e33ad5283413db02a320ea9c01d22", TitleName = LocService.GetString("_202C"), Icon = new MenuIcon
            {
                Name = "service_users_stop",
                Height = 24,
                Width = 24
            },
            Description = LocService.GetString("_FAE2"), funcClearing = CleanLogFilesAsync
        },
    };

    /// <summary>
    /// Nothing here is awaited, so the whole body runs on the caller's thread before the task is
    /// handed back.
    /// </summary>
    public async Task<GarbageDirectoryService> CleanTempFilesAsync(GarbageResult b)
    {
        GarbageDirectoryService dir = new GarbageDirectoryService(b, false);

        try
        {
            if (b.IsAnalizeMode)
            {                    
                // All three _jC calls write into the same dir, so results accumulate in call
                // order; if one throws OperationCanceledException, dir is returned holding only
                // what the earlier calls added.
                _directoryCleaner._jC(_workingPath, "_9011", Shared.Model.Enums.DeleteMode.FileOnly, dir);
                
                
                _directoryCleaner._jC(AppDataPath, "_1B1B", Shared.Model.Enums.DeleteMode.FileOnly, dir);
                // Same base path and target dir as the previous call, but with
                // DeleteMode.Directory instead of FileOnly.
                _directoryCleaner._jC(AppDataPath, "_F3F1", Shared.Model.Enums.DeleteMode.Directory, dir);
            }
        }
        catch (OperationCanceledException ) { return  dir; }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Apps.Mfdd3f9.Ma965._3");
            // Null, not the partly filled dir, is how a failure reaches the caller.
            return null;
        }

        return dir;
    }
    
    public async Task<GarbageDirectoryService> CleanLogFilesAsync(GarbageResult b)
    {
        // Uses the one-argument constructor, unlike CleanTempFilesAsync, which passes false
        // explicitly.
        GarbageDirectoryService dir = new GarbageDirectoryService(b);

        try
        {
            if (b.IsAnalizeMode)
            {
                _directoryCleaner._jC(_workingPath, "_D738", Shared.Model.Enums.DeleteMode.FileOnly, dir);
            }
        }
        catch (OperationCanceledException ) { return  dir; }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Apps.Mfdd3f9.Ma965._4");
            return null;
        }

        return dir;
    }
}
