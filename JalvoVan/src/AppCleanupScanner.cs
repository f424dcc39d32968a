/*
 * Builds an AppGroup of removable files on a connected device from adb shell listings.
 * GetDeviceStatusAsync picks a storage root and then runs four scans in a fixed order: thumbnails,
 * cache, packages and logs. Each scan gets a FileEntry list from one of three listing helpers,
 * wraps it in a GarbageCategory inside a GarbageApp, and appends that app to the shared group. The
 * helpers send a concatenated shell command through Context.AdbClient and split the captured
 * output into lines. Each line becomes a FileEntry via GetEntryAsync and is kept only if its
 * permissions pass MatchesEntryMarker. Cancellation and failures are absorbed at both levels, so
 * the built group comes back with whatever apps and entries were gathered.
 */
using AdvancedSharpAdbClient.DeviceCommands;
using AdvancedSharpAdbClient.Exceptions;
using AdvancedSharpAdbClient.Receivers;
using RalriNia_UI_Core.Model.ComponentModel;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Scans the device storage for leftover app data (thumbnails, cache, packages, logs).
/// </summary>
public class AppCleanupScanner : ShellCommandBase
{
    /// <summary>
    /// Group identity; the title and description keys go through LocService when the group is
    /// created.
    /// </summary>
    private const string GroupName = "";
    private const string GroupTitleKey = "";
    private const string GroupDescriptionKey = "";

    /// <summary>
    /// Storage root candidates are probed in this order, and DefaultStorageRoot is used only when
    /// neither probe succeeds.
    /// </summary>
    private const string PrimaryStorageCandidate = "";
    private const string SecondaryStorageCandidate = "";
    private const string DefaultStorageRoot = "";

    /// <summary>
    /// Localization keys for the status messages reported before each scan step.
    /// </summary>
    private const string ThumbnailStatusKey = "";
    private const string CacheStatusKey = "";
    private const string PackageStatusKey = "";
    private const string LogStatusKey = "";
    private const string ScanErrorMessage = "";

    private const string ThumbnailCategoryName = "";
    /// <summary>
    /// Pattern list that ListDirectoryAsync splits on PatternSeparator, prefixing each item with
    /// PatternPrefix.
    /// </summary>
    private const string ThumbnailPatterns = "";
    private const string ThumbnailAppName = "";
    private const string ThumbnailTitleKey = "";
    private const string ThumbnailDescriptionKey = "";
    private const string ThumbnailIconName = "";
    private const int ThumbnailIconWidth = 24;
    private const int ThumbnailIconHeight = 24;

    private const string CacheCategoryName = "";
    private const string CachePatterns = "";
    private const string CacheAppName = "";
    private const string CacheTitleKey = "";
    private const string CacheDescriptionKey = "";
    private const string CacheIconName = "";
    private const int CacheIconWidth = 24;
    private const int CacheIconHeight = 24;

    private const string PackageCategoryName = "";
    private const string PackageAppName = "";
    private const string PackageTitleKey = "";
    private const string PackageDescriptionKey = "";
    private const string PackageIconName = "";
    private const int PackageIconWidth = 24;
    private const int PackageIconHeight = 24;

    private const string LogCategoryName = "";
    private const string LogAppName = "";
    private const string LogTitleKey = "";
    private const string LogDescriptionKey = "";
    private const string LogIconName = "";
    private const int LogIconWidth = 24;
    private const int LogIconHeight = 24;

    /// <summary>
    /// Separator for pattern lists; empty items between separators are dropped, so doubled or
    /// trailing separators add no pattern.
    /// </summary>
    private const char PatternSeparator = ',';
    private const string PatternPrefix = "";
    private const string PatternJoinSeparator = "";
    /// <summary>
    /// The directory command is assembled as Start + directory + Middle + filter + End.
    /// </summary>
    private const string DirectoryListCommandStart = "";
    private const string DirectoryListCommandMiddle = "";
    private const string DirectoryListCommandEnd = "";
    private const string DirectoryListErrorMessage = "";

    /// <summary>
    /// Assembled as Start + directory + Middle + directory + End, so the directory appears twice.
    /// </summary>
    private const string EntryListCommandStart = "";
    private const string EntryListCommandMiddle = "";
    private const string EntryListCommandEnd = "";

    private const string RecursiveListCommandStart = "";
    private const string RecursiveListCommandMiddle = "";
    private const string RecursiveListCommandEnd = "";

    /// <summary>
    /// Splitting on both characters with RemoveEmptyEntries means CRLF output yields no blank lines
    /// to parse.
    /// </summary>
    private static readonly char[] LineSeparators = { '\r', '\n' };

    public AppCleanupScanner(DeviceViewModel device) : base(device)
    {
    }

    /// <summary>
    /// Fills the group step by step, so a scan that stops early still leaves earlier apps in the
    /// group.
    /// </summary>
    public override async Task<AppGroup> GetDeviceStatusAsync(CancellationToken token)
    {
        var group = new AppGroup
        {
            Name = GroupName,
            TitleName = LocService.GetString(GroupTitleKey),
            Description = LocService.GetString(GroupDescriptionKey)
        };

        try
        {
            // The first candidate for which ContainsTextAsync returns true wins, and the loop
            // breaks. For example, if the primary probe fails and the secondary succeeds, all four
            // scans use the secondary root.
            var candidates = new List<string> { PrimaryStorageCandidate, SecondaryStorageCandidate };
            string storageRoot = DefaultStorageRoot;
            foreach (string candidate in candidates)
            {
                if (await ContainsTextAsync(candidate, token))
                {
                    storageRoot = candidate;
                    break;
                }
            }

            // The listing helpers swallow cancellation and return partial lists. These explicit
            // checks between steps are what stop the sequence before the next scan starts.
            OnStatusChanged(LocService.GetString(ThumbnailStatusKey));
            await ScanThumbnailsAsync(group, storageRoot, token);
            token.ThrowIfCancellationRequested();

            OnStatusChanged(LocService.GetString(CacheStatusKey));
            await ScanCacheAsync(group, storageRoot, token);
            token.ThrowIfCancellationRequested();

            OnStatusChanged(LocService.GetString(PackageStatusKey));
            await ScanPackagesAsync(group, storageRoot, token);
            token.ThrowIfCancellationRequested();

            // There is no cancellation check after the last scan, so the group is returned
            // directly.
            OnStatusChanged(LocService.GetString(LogStatusKey));
            await ScanLogsAsync(group, storageRoot, token);

            return group;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns the partly filled group instead of propagating to the caller.
            return group;
        }
        catch (Exception ex)
        {
            // Any other failure is logged and the partly filled group is still returned.
            LoggerService.LogError(ex, ScanErrorMessage);
            return group;
        }
    }

    private async Task ScanThumbnailsAsync(AppGroup group, string directory, CancellationToken token)
    {
        // Uses ListDirectoryAsync's default showHidden of true, and leaves IsChecked at its
        // default on both category and app.
        var category = new GarbageCategory
        {
            Name = ThumbnailCategoryName,
            IsExpanded = false,
            GarbageFiles = await ListDirectoryAsync(directory, ThumbnailPatterns, token)
        };

        var app = new GarbageApp
        {
            Name = ThumbnailAppName,
            TitleName = LocService.GetString(ThumbnailTitleKey),
            Description = LocService.GetString(ThumbnailDescriptionKey),
            GarbageCategories = new List<GarbageCategory> { category },
            Icon = new MenuIcon { Name = ThumbnailIconName, Width = ThumbnailIconWidth, Height = ThumbnailIconHeight },
            Parent = group
        };
        // The back-link is set after the app exists, because the app's initializer needs the
        // category list first. This completes the two-way tree of group, app and category.
        category.Parent = app;
        group.GarbageApps.Add(app);
    }

    private async Task ScanCacheAsync(AppGroup group, string directory, CancellationToken token)
    {
        // Unlike the thumbnail scan, this passes showHidden false and sets IsChecked false
        // explicitly. The app is also created expanded.
        var category = new GarbageCategory
        {
            Name = CacheCategoryName,
            IsExpanded = false,
            IsChecked = false,
            GarbageFiles = await ListDirectoryAsync(directory, CachePatterns, token, false)
        };

        var app = new GarbageApp
        {
            Name = CacheAppName,
            TitleName = LocService.GetString(CacheTitleKey),
            Description = LocService.GetString(CacheDescriptionKey),
            GarbageCategories = new List<GarbageCategory> { category },
            Icon = new MenuIcon { Name = CacheIconName, Width = CacheIconWidth, Height = CacheIconHeight },
            Parent = group,
            IsChecked = false,
            IsExpanded = true
        };
        category.Parent = app;
        group.GarbageApps.Add(app);
    }

    private async Task ScanPackagesAsync(AppGroup group, string directory, CancellationToken token)
    {
        // Packages use ListEntriesAsync, which has no pattern filter, so every line that passes
        // the permission check is kept.
        var category = new GarbageCategory
        {
            Name = PackageCategoryName,
            IsExpanded = false,
            IsChecked = false,
            GarbageFiles = await ListEntriesAsync(directory, token, false)
        };

        var app = new GarbageApp
        {
            Name = PackageAppName,
            TitleName = LocService.GetString(PackageTitleKey),
            Description = LocService.GetString(PackageDescriptionKey),
            GarbageCategories = new List<GarbageCategory> { category },
            Icon = new MenuIcon { Name = PackageIconName, Width = PackageIconWidth, Height = PackageIconHeight },
            Parent = group,
            IsChecked = false,
            IsExpanded = true
        };
        category.Parent = app;
        group.GarbageApps.Add(app);
    }

    private async Task ScanLogsAsync(AppGroup group, string directory, CancellationToken token)
    {
        // Logs come from the recursive listing, which also drops directories whose output probe is
        // empty.
        var category = new GarbageCategory
        {
            Name = LogCategoryName,
            IsExpanded = false,
            GarbageFiles = await ListRecursiveAsync(directory, token)
        };

        var app = new GarbageApp
        {
            Name = LogAppName,
            TitleName = LocService.GetString(LogTitleKey),
            Description = LocService.GetString(LogDescriptionKey),
            GarbageCategories = new List<GarbageCategory> { category },
            Icon = new MenuIcon { Name = LogIconName, Width = LogIconWidth, Height = LogIconHeight },
            Parent = group
        };
        category.Parent = app;
        group.GarbageApps.Add(app);
    }

    /// <summary>
    /// Pattern example: the path "a,,b" splits into ["a","b"], giving a filter of PatternPrefix+"a"
    /// + PatternJoinSeparator + PatternPrefix+"b". That filter sits between the middle and end
    /// command pieces.
    /// </summary>
    private async Task<List<FileEntry>> ListDirectoryAsync(string directory, string path, CancellationToken token, bool showHidden = true)
    {
        var entries = new List<FileEntry>();
        try
        {
            string[] patterns = path.Split(new[] { PatternSeparator }, StringSplitOptions.RemoveEmptyEntries);
            string filter = string.Join(PatternJoinSeparator, patterns.Select(pattern => PatternPrefix + pattern));

            var receiver = new ConsoleOutputReceiver();
            await Context.AdbClient.ExecuteShellCommandAsync(
                Context.DeviceData,
                DirectoryListCommandStart + directory + DirectoryListCommandMiddle + filter + DirectoryListCommandEnd,
                receiver,
                token);
            // Cancellation is checked again after the shell call returns, before any output is
            // parsed.
            token.ThrowIfCancellationRequested();

            foreach (string line in receiver.ToString().Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                // Checks before and after each GetEntryAsync call let a long listing stop between
                // lines.
                token.ThrowIfCancellationRequested();
                FileEntry entry = await GetEntryAsync(line, token, showHidden);
                token.ThrowIfCancellationRequested();
                // Null results from GetEntryAsync and entries failing MatchesEntryMarker are
                // skipped silently.
                if (entry != null && MatchesEntryMarker(entry.Permissions))
                {
                    entries.Add(entry);
                }
            }
            return entries;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns the entries collected so far.
            return entries;
        }
        catch (AdbException)
        {
            // An adb failure also returns the entries collected so far.
            return entries;
        }
        catch (Exception ex)
        {
            // Unexpected errors are logged with the pattern list, and a new empty list is
            // returned, discarding any entries already collected.
            LoggerService.LogError(ex, DirectoryListErrorMessage + path);
            return new List<FileEntry>();
        }
    }

    /// <summary>
    /// Same parse loop as ListDirectoryAsync, but the command takes the directory twice and no
    /// pattern filter.
    /// </summary>
    private async Task<List<FileEntry>> ListEntriesAsync(string directory, CancellationToken token, bool showHidden)
    {
        var entries = new List<FileEntry>();
        try
        {
            var receiver = new ConsoleOutputReceiver();
            await Context.AdbClient.ExecuteShellCommandAsync(
                Context.DeviceData,
                EntryListCommandStart + directory + EntryListCommandMiddle + directory + EntryListCommandEnd,
                receiver,
                token);
            token.ThrowIfCancellationRequested();

            foreach (string line in receiver.ToString().Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                token.ThrowIfCancellationRequested();
                FileEntry entry = await GetEntryAsync(line, token, showHidden);
                token.ThrowIfCancellationRequested();
                if (entry != null && MatchesEntryMarker(entry.Permissions))
                {
                    entries.Add(entry);
                }
            }
            return entries;
        }
        catch (OperationCanceledException)
        {
            return entries;
        }
        catch (AdbException)
        {
            return entries;
        }
        catch
        {
            // Unexpected errors return an empty list without logging, unlike ListDirectoryAsync.
            return new List<FileEntry>();
        }
    }

    /// <summary>
    /// Always passes showHidden true to GetEntryAsync, so the caller cannot choose hidden-entry
    /// handling here.
    /// </summary>
    private async Task<List<FileEntry>> ListRecursiveAsync(string directory, CancellationToken token)
    {
        var entries = new List<FileEntry>();
        try
        {
            var receiver = new ConsoleOutputReceiver();
            await Context.AdbClient.ExecuteShellCommandAsync(
                Context.DeviceData,
                RecursiveListCommandStart + directory + RecursiveListCommandMiddle + directory + RecursiveListCommandEnd,
                receiver,
                token);
            token.ThrowIfCancellationRequested();

            foreach (string line in receiver.ToString().Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                token.ThrowIfCancellationRequested();
                FileEntry entry = await GetEntryAsync(line, token, true);
                token.ThrowIfCancellationRequested();
                if (entry == null || !MatchesEntryMarker(entry.Permissions))
                {
                    continue;
                }

                // The && short-circuit means only directories trigger IsOutputEmptyAsync, one
                // extra shell round trip each. A directory is dropped when that probe returns
                // true.
                if (entry.IsDirectory && await IsOutputEmptyAsync(entry.Path, token))
                {
                    continue;
                }

                entries.Add(entry);
            }
            return entries;
        }
        catch (OperationCanceledException)
        {
            return entries;
        }
        catch (AdbException)
        {
            return entries;
        }
        catch
        {
            // Any other exception yields an empty list, dropping partial results, while
            // cancellation and adb errors keep them.
            return new List<FileEntry>();
        }
    }
}
