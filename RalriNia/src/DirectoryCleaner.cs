/*
 * Sets up a cleaner that builds registry-style paths at construction, loads a path list once
 * through GetRecentApps, and offers three garbage categories whose clearing callbacks are the
 * three Run methods. Each Run method creates a fresh GarbageDirectoryService for the given
 * GarbageResult. It walks the loaded paths and hands each one to the single shared FileDeleter
 * with that service, so all findings from a run go into one object. The IsAnalizeMode and
 * IsClearingMode flags on the result decide which calls run. Cancellation returns the partly
 * filled service, and any other exception is logged and turns into null.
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

/// <summary>
/// Holds one FileDeleter and one path list for its whole lifetime, and all three Run methods read
/// both. Nothing in this class changes the list after the constructor fills it.
/// </summary>
[Cleaner]
public class DirectoryCleaner : CleanerBase2
{
    private readonly string _registryPath;
    private readonly string _registryWow64Path;
    /// <summary>
    /// One instance is shared by every Run method and every call inside them, and the per-run
    /// results go to the service passed with each call.
    /// </summary>
    private readonly FileDeleter _fileDeleteService;
    /// <summary>
    /// The empty list from this initializer is created first and then replaced in the constructor
    /// by whatever GetRecentApps returns.
    /// </summary>
    private readonly List<string> _recentApps = new();

    public DirectoryCleaner()
    {
        _fileDeleteService = new FileDeleter();
        // string.Join places Delimiter only between parts, never at the ends, so for parts "A" and
        // "B" with "\" the result is "A\B".
        _registryPath = string.Join(Delimiter, Root, RegPath);
        _registryWow64Path = string.Join(Delimiter, Root, RegPathWow6432);
        // Runs once per instance, so a cleaner keeps working on the paths as they were when it was
        // created, however long it lives.
        _recentApps = GetRecentApps(_registryPath);
    }

    #region override поля

    /// <summary>
    /// Exposes the non-Wow64 path, which is the same one the Run methods pass to FileDeleter.
    /// </summary>
    public override string PrimaryPath => _registryPath;

    public override string Identifier => "DeepCleanUpRefactored";

    /// <summary>
    /// Each read builds a new list, so a caller can change the returned list without affecting
    /// later reads.
    /// </summary>
    public override List<string> TargetNames => new()
    {
        ".sln sln",
    };

    /// <summary>
    /// Like TargetNames, a new icon object is built on every read.
    /// </summary>
    public override MenuIcon Icon =>
        new()
        {
            Name = "iconPC_DeepCleanUp",
            Width = 65,
            Height = 69,
        };

    /// <summary>
    /// Builds three new categories on each call and looks up the localized strings at that moment.
    /// Each funcClearing is a method group bound to this instance, so invoking it uses this
    /// cleaner's path list and deleter. The pairing is RubbishRegistry to RunFullCleanAsync,
    /// RubbishAppBin to RunClearAndAnalyzeAsync, and RubbishEnvVar to RunAnalyzeAsync.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult result) =>
        new()
        {
            new GarbageCategory()
            {
                Name = "RubbishRegistry",
                TitleName = LocService.GetString("MethodRegistryJunkCleaning"),
                Description = LocService.GetString("FullNameRegistryJunkCleaner"),
                Icon = new MenuIcon
                {
                    Name = "registryCleaner_regedit",
                    Height = 65,
                    Width = 65,
                },
                funcClearing = RunFullCleanAsync,
            },
            new GarbageCategory()
            {
                Name = "RubbishAppBin",
                TitleName = LocService.GetString("MethodUninstallationAppData"),
                Description = LocService.GetString("FullNameRegistryJunkCleaner"),
                Icon = new MenuIcon
                {
                    Name = "registryCleaner_trash",
                    Height = 65,
                    Width = 65,
                },
                funcClearing = RunClearAndAnalyzeAsync,
            },
            new GarbageCategory()
            {
                Name = "RubbishEnvVar",
                TitleName = LocService.GetString("_MethodCleaningEnvironmentVariables"),
                Description = LocService.GetString("FullNameRegistryJunkCleaner"),
                Icon = new MenuIcon
                {
                    Name = "registryCleaner_regeditEnvVar",
                    Height = 65,
                    Width = 65,
                },
                funcClearing = RunAnalyzeAsync,
            },
        };
    #endregion

    #region override методы

    /// <summary>
    /// For each loaded path it makes the analysis-only Delete calls and then the DeleteByMask
    /// calls, and afterwards does the same for the registry path. The body has no await, so it runs
    /// entirely on the caller's thread before the returned task completes.
    /// </summary>
    public async Task<GarbageDirectoryService> RunFullCleanAsync(GarbageResult result)
    {
        // Only labels the second GarbageDirectoryService argument; the other two Run methods pass
        // the same false directly.
        const bool isDefaultObjectIconHeightWidth = false;
        var rubbish = new GarbageDirectoryService(result, isDefaultObjectIconHeightWidth);

        try
        {
            // With an empty path list, only the registry-path steps below run.
            foreach (var appPath in _recentApps)
            {
                if (result.IsAnalizeMode)
                {
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesByMask, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesByMask, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoriesByMask, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.Directory, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesByMaskRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.EmptyDirectories, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoriesRecursive, rubbish);
                }

                // These calls sit outside the IsAnalizeMode check, so they run in every mode,
                // clearing included.
                _fileDeleteService.DeleteByMask(appPath, "", "", rubbish);
                _fileDeleteService.DeleteByMask(appPath, "", "", rubbish);
                _fileDeleteService.DeleteByMask(appPath, "", "", rubbish);
            }

            // The registry path is handled only after every app path is done, so an exception from
            // an app path skips this step.
            if (result.IsAnalizeMode)
            {
                _fileDeleteService.Delete(_registryPath, "", DeleteMode.File, rubbish);
                _fileDeleteService.Delete(_registryPath, "", DeleteMode.DirectoriesByMask, rubbish);
                _fileDeleteService.Delete(_registryPath, "", DeleteMode.AllContent, rubbish);
            }

            _fileDeleteService.DeleteByMask(_registryPath, "", "", rubbish);
            _fileDeleteService.DeleteByMask(_registryPath, "", "", rubbish);

            return rubbish;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not treated as a failure: the caller gets the service with whatever
            // was recorded before the cancel.
            return rubbish;
        }
        catch (Exception ex)
        {
            // Any other failure is logged and becomes a null result, so whoever invokes
            // funcClearing must handle null.
            LoggerService.LogError(ex, "works in async mode RegistryCleanerService");
            return null;
        }
    }

    /// <summary>
    /// Does nothing unless IsAnalizeMode is set, and then only makes Delete calls per app path. It
    /// never touches the registry path or DeleteByMask, so with analysis off it returns an empty
    /// service.
    /// </summary>
    public async Task<GarbageDirectoryService> RunAnalyzeAsync(GarbageResult result)
    {
        var rubbish = new GarbageDirectoryService(result, false);

        try
        {
            if (result.IsAnalizeMode)
            {
                foreach (var appPath in _recentApps)
                {
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.Directory, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryRecursive, rubbish);
                }
            }

            return rubbish;
        }
        catch (OperationCanceledException)
        {
            // Same cancellation rule as RunFullCleanAsync: the partial service is returned.
            return rubbish;
        }
        catch (Exception ex)
        {
            // Logged with the same message as the other two methods, so the log alone does not
            // show which one failed.
            LoggerService.LogError(ex, "works in async mode RegistryCleanerService");
            return null;
        }
    }

    /// <summary>
    /// Combines both flags for each path: the inherited clearing calls first, then the analysis
    /// Delete calls, then one DeleteByMask that runs in every mode. After that comes a short
    /// analysis of the registry path.
    /// </summary>
    public async Task<GarbageDirectoryService> RunClearAndAnalyzeAsync(GarbageResult result)
    {
        var rubbish = new GarbageDirectoryService(result, false);

        try
        {
            foreach (var appPath in _recentApps)
            {
                // The clearing calls come before the analysis calls for the same path, so with
                // both flags set the analysis sees whatever state DeleteFolder and DeleteFile
                // leave.
                if (result.IsClearingMode)
                {
                    DeleteFolder(appPath, "");
                    DeleteFile(appPath, "");
                }

                if (result.IsAnalizeMode)
                {
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.ContentByMask, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.ContentByMask, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesByMaskRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.DirectoryContent, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.File, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.EmptyDirectories, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.ContentRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesRecursive, rubbish);
                    _fileDeleteService.Delete(appPath, "", DeleteMode.FilesRecursive, rubbish);
                }

                // Outside both flag checks, so it runs once per path even when neither mode is
                // set.
                _fileDeleteService.DeleteByMask(appPath, "", "", rubbish);
            }

            // Analyzes the registry path only after all app paths; unlike RunFullCleanAsync, this
            // method has no DeleteByMask call for it.
            if (result.IsAnalizeMode)
            {
                _fileDeleteService.Delete(_registryPath, "", DeleteMode.DirectoryContent, rubbish);
                _fileDeleteService.Delete(_registryPath, "", DeleteMode.File, rubbish);
            }

            return rubbish;
        }
        catch (OperationCanceledException)
        {
            return rubbish;
        }
        catch (Exception ex)
        {
            // Returns null rather than the partial service, so findings recorded before the error
            // are not passed to the caller.
            LoggerService.LogError(ex, "works in async mode RegistryCleanerService");
            return null;
        }
    }
    #endregion
}
