/*
 * Offers two Windows Mail cleanup categories, cache and attachments, each tied by GetCategories to
 * a clearing delegate. Both delegates build a GarbageDirectoryService from the GarbageResult they
 * receive and search under the same S0 profile root through FileUtility.DeleteByPath. They return
 * that service on success or cancellation, and null after logging any other exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Cleaners.Mails
{
    /// <summary>
    /// Windows Mail cleaner for the store app package; every account data folder is matched under
    /// the S0 directory.
    /// </summary>
    [Cleaner]
    public class WindowsMail : BaseCleaner
    {
        /// <summary>
        /// Reported only through AppPath; neither clearing method searches from it.
        /// </summary>
        private readonly string mainPath;
        /// <summary>
        /// Extends the package path down to LocalState\Files\S0 and is the root for both clearing
        /// methods, so their patterns are relative to it.
        /// </summary>
        private readonly string profile;

        private readonly FileUtility fileUtility;

        public WindowsMail()
        {
            fileUtility = new();
            // Both paths repeat the package folder name, so a change to it must be made in both
            // strings.
            mainPath = string.Join(@"\", LocalApplicationData, @"Packages\microsoft.windowscommunicationsapps_8wekyb3d8bbwe");
            profile = string.Join(@"\", LocalApplicationData, @"Packages\microsoft.windowscommunicationsapps_8wekyb3d8bbwe\LocalState\Files\S0");
        }

        public override string AppPath => mainPath;

        public override string AppName => "Windows Mail";

        /// <summary>
        /// Empty process name: no running process is checked before cleaning.
        /// </summary>
        public override string ProcessName => "";

        public override MenuIcon Icon => new MenuIcon { Name = "WindowsMessenger", Height = 30, Width = 30 };
        public override bool IsVisible => true;

        /// <summary>
        /// The garbageResult argument is not read here; each delegate gets its own result when it
        /// is invoked.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new()
            {
                new GarbageCategory()
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("MailWindowsScan"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageBrowserCache",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = (c) => ClearCache(c)
                },
                new GarbageCategory()
                {
                    Name = "attachments",
                    TitleName = LocService.GetString("AttachmentFiles"),
                    Description = LocService.GetString("MailWindowsScan"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageMailApps",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = (d) => ClearAttachments(d)
                },
            };
        }

        /// <summary>
        /// The body has no await, so the work runs synchronously and the returned task is already
        /// complete.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            // Created before the try so the cancellation handler can still return it.
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                // As in the other cleaners, files are collected only during analysis and handled
                // from the service afterwards.
                if (garbageResult.IsAnalizeMode)
                {
                    // The wildcard segment matches each account folder under S0; clearDirectory
                    // empties EFMData but leaves the folder in place.
                    fileUtility.DeleteByPath(profile, @"*\EFMData", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                // Cancellation keeps whatever entries were added to the service before it was
                // raised.
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cache in Windows Mail");
                // Null rather than an empty service tells the caller that this category failed.
                return null;
            }
        }

        // "Attachments": "%LocalAppData%\\Packages\\microsoft.windowscommunicationsapps_8wekyb3d8bbwe\\LocalState\\Files\\S0\\*\\Attachments"
        public async Task<GarbageDirectoryService> ClearAttachments(GarbageResult garbageResult)
        {
            // Same pattern as ClearCache: one service per call, built from the result passed in.
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);

            try
            {
                // Outside analysis mode this method adds nothing and returns the service as
                // constructed.
                if (garbageResult.IsAnalizeMode)
                {
                    // Attachment folders are emptied, not deleted, so the app still finds the
                    // expected layout afterwards.
                    fileUtility.DeleteByPath(profile, @"*\Attachments", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                // The message differs from ClearCache's, so the log shows which category failed.
                LoggerService.LogError(ex, "Error while cleaning attachment files in Windows Mail");
                return null;
            }
        }
    }
}
