/*
 * Builds the navigation and cleaning configuration, creating new group objects and looking up
 * localized titles and descriptions on every call. Each group carries a Tag from EnumCleanerMenu
 * that callers match on. Garbage groups also list cleaner types that the runner instantiates.
 * GetAllMenuGroups combines the garbage, application and file lists into titled menu sections.
 * GetRecommendedItems refers to groups and categories only by name, so its names must stay in step
 * with those used here and by the cleaners.
 */
using RalriNia.Controller.Cleaners.Browsers;
using RalriNia.Controller.Cleaners.Mails;
using RalriNia.Controller.Cleaners.ServiceGarbage;
using RalriNia.Controller.Cleaners.WinDownloads;
using RalriNia.Controller.Cleaners.WinRecycle;
using Shared.Services;
using RalriNia.Model;
using RalriNia.Model.Base;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Uninstaller;
using Shared.Model.Files.Duplicates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalriNia.Controller.Cleaners
{
    /// <summary>
    /// The only state is the language dictionary. Every other member builds new objects, so two
    /// calls never share group instances.
    /// </summary>
    public class ConfigCleaner
    {
        /// <summary>
        /// Keys are culture names offered as interface languages; values are the names shown for
        /// them.
        /// </summary>
        public readonly Dictionary<string, string> dictAvailableUILangs = new Dictionary<string, string>
        {
            { "ru-RU", "Русский" },
            { "en-EN", "English" },
            { "es-ES", "Español" },
            { "fr-FR", "Français" },
            { "it-IT", "Italiano" },
            { "pt-BR", "Português" },
        };
        /// <summary>
        /// Builds the cleaning groups fresh on every call. Each group's types lists the cleaner
        /// classes that the runner instantiates by reflection, so each type must derive from
        /// BaseCleaner and have a parameterless constructor. SmartScan has no types of its own; the
        /// runner instead picks the other groups enabled for it in settings.
        /// </summary>
        public List<IGroup> GetGabageGroups()
        {
            // A new list and new groups on every call let the runner assign GarbageApp results to
            // these objects without touching groups held by the menu or other callers.
            var gabageGroups = new List<IGroup>();

            #region SmartScan

            // Tag is what the runner matches on and what smart scan settings are keyed by, so it
            // must stay unique per group.
            var smartScan = new GarbageGroup
            {
                Name = "SmartScan",
                TitleName = LocService.GetString("SmartScanTitle"),
                Description = LocService.GetString("SmartScanDesc"),
                Icon = new MenuIcon { Name = "SmartScreen", Width = 21, Height = 21 },
                HoverIcon = new MenuIcon { Name = "HoverSmartScreen", Width = 21, Height = 21 },
                Tag = EnumCleanerMenu.SmartScan,
                types = new List<Type>()
            };
            // List order matters: in smart scan the runner filters this list and scans the
            // remaining groups in this order. Smart scan comes first and leaves IsShowInSettings
            // unset, unlike the cleaning groups below.
            gabageGroups.Add(smartScan);

            #endregion

            #region Windows            
            // Both Windows cleaners run under one group. The icon and hover icon keep the same
            // size so swapping them on hover does not shift the layout.
            var windowsGroup = new GarbageGroup
            {
                Name = "WindowsTrash",
                TitleName = LocService.GetString("WinTrashTitle"),
                Description = LocService.GetString("WinTrashDesc"),
                Icon = new MenuIcon { Name = "WindowsTrash", Width = 22, Height = 20 },
                HoverIcon = new MenuIcon { Name = "HoverWindowsTrash", Width = 22, Height = 20 },
                IsShowInSettings = true,
                Tag = EnumCleanerMenu.WindowsTrash,
                types = new List<Type> { typeof(WindowsTrash), typeof(WinExplorer) }
            };
            gabageGroups.Add(windowsGroup);
            #endregion

            #region Browsers
            // The runner skips any cleaner whose IsInstalled returns false. For example, with only
            // two of these five browsers present, the group reports two apps.
            var browsersGroup = new GarbageGroup
            {
                Name = "Browsers",
                TitleName = LocService.GetString("BrowsersTitle"),
                Description = LocService.GetString("BrowsersDesc"),
                Icon = new MenuIcon { Name = "Browsers", Width = 22, Height = 22 },
                HoverIcon = new MenuIcon { Name = "HoverBrowsers", Width = 22, Height = 22 },
                IsShowInSettings = true,
                Tag = EnumCleanerMenu.Browsers,
                types = new List<Type> { typeof(GoogleChrome), typeof(MicrosoftEdge), typeof(Opera), typeof(YandexBrowser), typeof(FireFox) }
            };
            gabageGroups.Add(browsersGroup);
            #endregion

            #region Mails
            // Mail cleaners follow the same pattern. Adding a client here only requires a
            // BaseCleaner subclass with a parameterless constructor.
            var mailsGroup = new GarbageGroup
            {
                Name = "Mails",
                TitleName = LocService.GetString("MailsTilte"),
                Description = LocService.GetString("MailDesc"),
                Icon = new MenuIcon { Name = "Mails", Width = 22, Height = 18 },
                HoverIcon = new MenuIcon { Name = "HoverMails", Width = 22, Height = 18 },
                IsShowInSettings = true,
                Tag = EnumCleanerMenu.Mails,
                types = new List<Type> { typeof(WindowsMail), typeof(Thunderbird) }
            };
            gabageGroups.Add(mailsGroup);
            #endregion

            #region Downloads

            // Name "Downloads" is also the name GetRecommendedItems uses for its recommended
            // group, so renaming one without the other drops that recommendation.
            var downloadsGroup = new GarbageGroup
            {
                Name = "Downloads",
                TitleName = LocService.GetString("DownloadsTitle"),
                Description = LocService.GetString("DownloadsDesc"),
                Icon = new MenuIcon { Name = "Downloads", Width = 22, Height = 22 },
                HoverIcon = new MenuIcon { Name = "HoverDownloads", Width = 22, Height = 22 },
                IsShowInSettings = true,
                Tag = EnumCleanerMenu.Downloads,
                types = new List<Type> { typeof(DownloadsFolder) }
            };
            gabageGroups.Add(downloadsGroup);
            #endregion

            #region Recycle

            // The single cleaner type here is the Recycle class from the WinRecycle namespace, not
            // this group variable.
            var recycleGroup = new GarbageGroup
            {
                Name = "Recycle",
                TitleName = LocService.GetString("RecycleTitle"),
                Description = LocService.GetString("RecycleDesc"),
                Icon = new MenuIcon { Name = "Recycle", Width = 22, Height = 22 },
                HoverIcon = new MenuIcon { Name = "HoverRecycle", Width = 22, Height = 22 },
                IsShowInSettings = true,
                Tag = EnumCleanerMenu.Recycle,
                types = new List<Type> { typeof(Recycle) }
            };
            gabageGroups.Add(recycleGroup);
            #endregion

            // Six groups are returned. GetAllMenuGroups removes smart scan from them, leaving five
            // for the menu.
            return gabageGroups;
        }

        /// <summary>
        /// These groups have no cleaner type list. The runner's RunGroups accepts only GarbageGroup
        /// instances from GetGabageGroups, and the runner has separate methods for installed apps
        /// and startup entries.
        /// </summary>
        public List<IGroup> GetAppGroups()
        {
            var appGroups = new List<IGroup>();

            #region Uninstaller

            // UninstallerGroup is a different group type from GarbageGroup. Its Tag UninstallerApp
            // is what identifies the section.
            var appGroup = new UninstallerGroup
            {
                Name = "UninstallerApp",
                TitleName = LocService.GetString("UninstallerAppTitle"),
                Description = LocService.GetString("UninstallerAppDesc"),
                Icon = new MenuIcon { Name = "UninstallerApp", Width = 20, Height = 20 },
                HoverIcon = new MenuIcon { Name = "HoverUninstallerApp", Width = 20, Height = 20 },
                Tag = EnumCleanerMenu.UninstallerApp
            };
            appGroups.Add(appGroup);
            #endregion

            #region StartUp

            // Startup uses the generic CleanerMenuGroup type with only menu data: name, title,
            // description, icons and Tag.
            var startUpGroup = new CleanerMenuGroup
            {
                Name = "StartUp",
                TitleName = LocService.GetString("StartUpTitle"),
                Description = LocService.GetString("StartUpDesc"),
                Icon = new MenuIcon { Name = "StartUp", Width = 20, Height = 20 },
                HoverIcon = new MenuIcon { Name = "HoverStartUp", Width = 20, Height = 20 },
                Tag = EnumCleanerMenu.StartUp
            };
            appGroups.Add(startUpGroup);
            #endregion

            return appGroups;
        }

        /// <summary>
        /// The file section currently holds only the duplicate finder.
        /// </summary>
        public List<IGroup> GetFileGroups()
        {
            var fileGroups = new List<IGroup>();

            #region DuplicateFiles

            // DuplicateFileGroup sets no IsShowInSettings, so it follows the same default as smart
            // scan and the application groups.
            var duplicateGroup = new DuplicateFileGroup
            {
                Name = "DuplicateFiles",
                TitleName = LocService.GetString("DuplicateFilesTitle"),
                Description = LocService.GetString("DuplicateFilesDesc"),
                Icon = new MenuIcon { Name = "DuplicateFiles", Width = 22, Height = 22 },
                HoverIcon = new MenuIcon { Name = "HoverDuplicateFiles", Width = 22, Height = 22 },
                Tag = EnumCleanerMenu.DuplicateFiles
            };
            fileGroups.Add(duplicateGroup);
            #endregion

            return fileGroups;
        }

        /// <summary>
        /// The settings entry is a MainMenuItem, not an IGroup, and has no Tag or Description. For
        /// that reason it is returned separately instead of appearing in GetAllMenuGroups.
        /// </summary>
        public MainMenuItem GetSettingMenuItem()
        {
            return new MainMenuItem
            {
                Name = "Settings",
                TitleName = LocService.GetString("Settings"),
                Icon = new MenuIcon { Name = "SettingGear", Width = 22, Height = 22 },
                HoverIcon = new MenuIcon { Name = "HoverSettingGear", Width = 22, Height = 22 }
            };
        }

        /// <summary>
        /// Smart scan is left out of the menu sections because it spans the other groups rather
        /// than being its own cleaning section. The localized section titles are used as keys, so
        /// two titles translating identically would throw on construction.
        /// </summary>
        public Dictionary<string, List<IGroup>> GetAllMenuGroups()
        {
            // Each call rebuilds all three group lists. Dictionary order here gives the section
            // order Clearing, Applications, Files. For example, the six garbage groups reduce to
            // five under Clearing once smart scan is filtered by Tag.
            return new Dictionary<string, List<IGroup>>
            {
                { LocService.GetString("Clearing"), GetGabageGroups().Where(x => x.Tag != EnumCleanerMenu.SmartScan).ToList() },
                { LocService.GetString("Applications"), GetAppGroups() },
                { LocService.GetString("Files"), GetFileGroups() }
            };
        }

        /// <summary>
        /// Names here must match group Name values and category names used by the cleaners for the
        /// recommendation to take effect.
        /// </summary>
        public List<RecommendedGroup> GetRecommendedItems()
        {
            // There are two entries. Downloads is the only one flagged IsApplyForSmartScan.
            // Browsers names just one category, "history", so its other cleaner categories are not
            // recommended through this list. Category names compare with whatever the cleaners
            // emit, so casing must match theirs.
            return new List<RecommendedGroup>
            {
                new RecommendedGroup { Name = "Downloads", IsApplyForSmartScan = true, IsApplyForAllSubItems = true,  recommendedApps = new List<RecommendedApp>{ new RecommendedApp { IsApplyForAllSubItems = false, recommendedCategories = new List<RecommendedCategory>{ new RecommendedCategory { Name = "Downloads" }} } } },

                new RecommendedGroup { Name = "Browsers", IsApplyForAllSubItems = true, recommendedApps = new List<RecommendedApp>{ new RecommendedApp { IsApplyForAllSubItems = false,  recommendedCategories = new List<RecommendedCategory>{ new RecommendedCategory { Name = "history" }} } } },
            };
        }
    }
}
