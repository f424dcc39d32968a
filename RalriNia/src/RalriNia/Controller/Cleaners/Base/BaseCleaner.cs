/*
 * Shared base for per-application cleaners. Subclasses supply paths, names, an icon and a list of
 * garbage categories. ExecutorCategoryFuncs runs each category's funcClearing in turn through
 * ConditionalExecutor, then sets the parent links so callers get an app, category and directory
 * tree. IsInstalled and IsRunning check for the application on disk and among running processes,
 * logging errors and answering false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.ComponentModel;
using RalriNia.Model.Garbage;
using RalriNia.View.Pages.Base;

namespace RalriNia.Controller.Cleaners.Base
{
    public abstract class BaseCleaner
    {
        /// <summary>
        /// Each instance resolves these folders once, when it is constructed. ProgramData comes
        /// from the environment variable and is null if that variable is not set.
        /// </summary>
        public readonly string LocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public readonly string UserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public readonly string ProgramData = Environment.GetEnvironmentVariable("ProgramData");
        public readonly string WinDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        public abstract string AppPath { get; }

        public abstract string AppName { get; }

        public abstract string ProcessName { get; }

        public abstract bool IsVisible { get; }

        public abstract MenuIcon Icon { get; }

        /// <summary>
        /// Runs categories one at a time in GetCategories order, awaiting each before starting the
        /// next. A cancellation request stops the loop and returns the categories finished so far:
        /// cancelling after the first of three gives a one-item list. Any exception is logged and
        /// yields an empty list, which discards the categories already finished.
        /// </summary>
        public async Task<List<GarbageCategory>> ExecutorCategoryFuncs(GarbageResult garbageResult, GarbageApp garbageApp)
        {
            try
            {
                List<GarbageCategory> categories = new List<GarbageCategory>();
                foreach (var category in this.GetCategories(garbageResult))
                {
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    PageScaning.UpdateCategoryName(category.Description);
                    category.Parent = garbageApp;
                    // ConditionalExecutor never returns null, so setting Parent on the next line
                    // always has a directory to work on.
                    category.GarbageDirectory = await this.ConditionalExecutor(category, garbageResult);
                    category.GarbageDirectory.Parent = category;

                    categories.Add(category);
                }

                return categories;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error determining categories selected for execution");
                return new List<GarbageCategory>();
            }
        }

        /// <summary>
        /// Awaits the category's clearing function and converts the returned service to a model. A
        /// null service, a null model, cancellation or any other exception all become an empty
        /// GarbageDirectory, with nothing logged.
        /// </summary>
        public async Task<GarbageDirectory> ConditionalExecutor(GarbageCategory garbageCategory, GarbageResult garbageResult)
        {
            try
            {
                var directoryService = await garbageCategory.funcClearing(garbageResult);

                return directoryService?.GetModel() ?? new GarbageDirectory();
            }
            catch (OperationCanceledException)
            {
                return new GarbageDirectory();
            }
            catch (Exception)
            {
                return new GarbageDirectory();
            }
        }

        public bool IsInstalled()
        {
            try
            {
                // A null or empty AppPath counts as installed, so such cleaners are always
                // offered. Otherwise either an existing file or an existing directory at that path
                // is accepted.
                if (string.IsNullOrEmpty(AppPath))
                {
                    return true;
                }

                return File.Exists(AppPath) || Directory.Exists(AppPath);
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, $"Error detecting the presence of the application in the system {AppPath}");
                return false;
            }
        }

        public bool IsRunning()
        {
            try
            {
                // Process.GetProcessesByName matches on the name without extension, so any process
                // with that name counts, whatever its path. An empty name is treated as not
                // running.
                if (!string.IsNullOrEmpty(ProcessName))
                {
                    return System.Diagnostics.Process.GetProcessesByName(ProcessName).Any();
                }
                return false;
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, $"Error detecting the presence of the application in the system {AppPath}");
                return false;
            }
        }

        public abstract List<GarbageCategory> GetCategories(GarbageResult garbageResult);
    }
}
