/*
 * Exposes two Thunderbird cleaning categories, cache and cookies. Each category's funcClearing
 * delegate calls a method that builds a GarbageDirectoryService from the given GarbageResult and
 * passes it to FileUtility.DeleteByPath for every path pattern. File work runs only while
 * IsAnalizeMode is set. A cancellation returns the service as it stands, and any other exception
 * is logged and yields null. The clear methods contain no await, so they run synchronously before
 * their task is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GlobExpressions;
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
    [Cleaner]
    public class Thunderbird : BaseCleaner
    {
        /// <summary>
        /// mainPath is the roaming Thunderbird folder reported as AppPath, and profile is its
        /// Profiles subfolder, the base for the patterns in both clear methods.
        /// </summary>
        private readonly string mainPath;
        private readonly string profile;

        private readonly FileUtility fileUtility;

        public Thunderbird()
        {
            fileUtility = new();
            mainPath = string.Join(@"\", AppData, "Thunderbird");
            profile = string.Join(@"\", AppData, @"Thunderbird\Profiles");
        }

        public override string AppPath => mainPath;

        public override string AppName => "Thunderbird";

        public override string ProcessName => "thunderbird";

        public override MenuIcon Icon => new MenuIcon { Name = "ThunderbirdIcon", Width = 30, Height = 30 };
        public override bool IsVisible => true;

        /// <summary>
        /// Category names "cache" and "cookies" identify the entries, and each funcClearing lambda
        /// forwards its GarbageResult to the matching method.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new()
            {
                new GarbageCategory()
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("MailThunderbirdScan"),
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
                    Name = "cookies",
                    TitleName = LocService.GetString("CookieFiles"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageBrowserCookie",
                        Height = 30,
                        Width = 30
                    },
                    Description = LocService.GetString("MailThunderbirdScan"),
                    funcClearing = (d) => ClearCookies(d)
                },
                
            };
        }

        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                // No DeleteByPath call runs unless IsAnalizeMode is true, so in any other mode the
                // returned service is left as constructed.
                if (garbageResult.IsAnalizeMode)
                {
                    // The first pattern is relative to the roaming Profiles folder. The next two
                    // start at LocalApplicationData, so cache2 and startupCache are looked for in
                    // the local profile copies.
                    fileUtility.DeleteByPath(profile, @"*\Cache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(LocalApplicationData, @"Thunderbird\Profiles\*\cache2", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(LocalApplicationData, @"Thunderbird\Profiles\*\startupCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                // A cancellation is not treated as an error: the service is returned with whatever
                // the completed calls gave it.
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cache in Thunderbird mail client");
                // Any other failure is logged and returns null, so callers have to handle a null
                // service.
                return null;
            }
        }

        // "Cookies": "%AppData%\\Thunderbird\\Profiles\\*\\cookies.sqlite",
        public async Task<GarbageDirectoryService> ClearCookies(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // DeleteMode.glob is used here, so the pattern targets cookies.sqlite files
                    // under every profile folder rather than clearing a directory.
                    fileUtility.DeleteByPath(profile, @"*\cookies.sqlite", DeleteMode.glob, garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cookies in Thunderbird email client");
                return null;
            }
        }
    }
}
