/*
 * Base class for per-application cleaners. A subclass supplies its categories through
 * GetCategories. ScanCategoriesAsync walks them in order: it announces each description, links the
 * category to the given app, and awaits the category's funcClearing delegate through
 * GetDirectoryAsync to build a directory model that points back to the category. Failures are
 * absorbed rather than thrown, so callers always get a list or a directory, possibly empty.
 * IsProcessRunning matches ProcessName against live processes.
 */
using Microsoft.Win32;
using Shared.Model;
using Shared.Model.ComponentModel;
using Shared.Model.Garbage;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using static RalriNia.View.Pages.Base.PageScaning;

public abstract class GarbageCleanerBase
{
    public readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    public readonly string LocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    public readonly string ProgramFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
    /// <summary>
    /// Read from the environment rather than a special folder, so this is null when TEMP is unset.
    /// </summary>
    public readonly string TempPath = Environment.GetEnvironmentVariable("TEMP");
    public readonly string CommonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    public abstract string DisplayName { get; }
    public abstract string Description { get; }
    public abstract string ProcessName { get; }
    public abstract bool IsSupported { get; }
    public abstract MenuIcon Icon { get; }
    public abstract List<GarbageCategory> GetCategories(GarbageResult result);
    public async Task<List<GarbageCategory>> ScanCategoriesAsync(GarbageResult result, GarbageApp app)
    {
        try
        {
            List<GarbageCategory> list = new List<GarbageCategory>();
            foreach (GarbageCategory item in GetCategories(result))
            {
                // When this returns true the loop stops and only the categories already processed
                // are returned.
                if (_Lb._HD())
                    break;
                UpdateCategoryName(item.Description);
                item.Parent = app;
                item.GarbageDirectory = await GetDirectoryAsync(item, result);
                item.GarbageDirectory.Parent = item;
                list.Add(item);
            }
            return list;
        }
        catch (Exception ex)
        {
            // Any exception, including one from a subclass's GetCategories, discards the partial
            // list; the error is logged under the runtime subclass name and an empty list is
            // returned.
            LoggerService.LogError(ex, $"{GetType().Name} _MI7");
            return new List<GarbageCategory>();
        }
    }
    public async Task<GarbageDirectory> GetDirectoryAsync(GarbageCategory category, GarbageResult result)
    {
        try
        {
            GarbageDirectoryService garbageDirectoryService = await category.funcClearing(result);
            // A null service or a null model falls back to an empty directory, so
            // ScanCategoriesAsync can set Parent without a null check.
            return garbageDirectoryService?.GetModel() ?? new GarbageDirectory();
        }
        catch (OperationCanceledException)
        {
            // Cancellation gets the same empty result as any other failure, and neither is logged.
            return new GarbageDirectory();
        }
        catch (Exception)
        {
            return new GarbageDirectory();
        }
    }
    public bool IsProcessRunning()
    {
        try
        {
            // A subclass with no process to watch can return an empty name and is then reported as
            // not running.
            if (string.IsNullOrEmpty(ProcessName))
            {
                return false;
            }
            Process[] processesByName = Process.GetProcessesByName(ProcessName);
            return System.Linq.Enumerable.Any(processesByName);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"AppChecker_{DisplayName}");
            return false;
        }
    }
}
