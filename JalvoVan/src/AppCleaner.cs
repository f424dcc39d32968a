/*
 * Scans a connected Android device over ADB for app folders that hold data and groups the results
 * into one AppGroup. For each path from ReadLinesAsync, it appends each of the four names in
 * _junkFolders and keeps only folders that pass the base class checks. Apps with at least one kept
 * folder get package and icon details from GetAppInfoAsync, which runs a shell command and hands
 * the chosen APK path to ApkLoader. GetDeviceStatusAsync catches every exception, so callers
 * always get the group, possibly holding only the apps found before a stop.
 */
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Receivers;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using RalriNia_UI_Core.Model.ComponentModel;

public class AppCleaner : ShellCommandBase
{
    /// <summary>
    /// The four folder names are set once in the constructor and appended to every app path in
    /// ScanAppsAsync, so each app gets at most one entry per name.
    /// </summary>
    private readonly string[] _junkFolders;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AppCleaner(DeviceViewModel viewModel) : base(viewModel)
    {
        // ScanAppsAsync loops over folders.Length, so changing the array size here changes how
        // many paths are probed for each app.
        var folders = new string[4];
        folders[0] = Module.at<string>(-1113575417);
        folders[1] = Module.at<string>(-1968819104);
        folders[2] = Module.at<string>(1452155644);
        folders[3] = Module.at<string>(-877255304);
        this._junkFolders = folders;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override async Task<AppGroup> GetDeviceStatusAsync(CancellationToken cancellationToken)
    {
        // The group is built before the try so that every branch returns the same object,
        // including cancellation and unexpected errors.
        AppGroup group = new AppGroup { Name = Module.av<string>(-1837111499), TitleName = LocService.GetString(Module.at<string>(1478741907)), Description = LocService.GetString(Module.at<string>(-1518635279)) };
        try
        {
            OnStatusChanged(LocService.GetString(Module.au<string>(103519822)));
            await ScanItemsAsync(group, cancellationToken);
            // This catches a cancellation request that arrives after the scan ends; the catch
            // below still returns the group, so callers cannot tell a cancelled scan from a
            // finished one.
            cancellationToken.ThrowIfCancellationRequested();
            return group;
        }
        catch (OperationCanceledException)
        {
            return group;
        }
        catch (Exception)
        {
            return group;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private async Task ScanItemsAsync(AppGroup group, CancellationToken cancellationToken)
    {
        await ScanAppsAsync(group, cancellationToken);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private async Task ScanAppsAsync(AppGroup group, CancellationToken cancellationToken)
    {
        // This prefix is the fallback used when no entry of CommandPrefixes passes
        // ContainsTextAsync. Otherwise the first passing entry wins, so the order of
        // CommandPrefixes sets the priority.
        string commandPrefix = Module.au<string>(-403080627);
        try
        {
            foreach (string prefix in this.CommandPrefixes)
            {
                if (await this.ContainsTextAsync(prefix, cancellationToken))
                {
                    commandPrefix = prefix;
                    break;
                }
            }

            // Each returned line is treated as one app path and is reported through OnNameReported
            // before its folders are probed.
            List<string> appPaths = await this.ReadLinesAsync(commandPrefix, cancellationToken);
            foreach (string appPath in appPaths)
            {
                OnNameReported(appPath);
                List<FileEntry> files = new List<FileEntry>();
                string[] folders = this._junkFolders;
                for (int num = 0; num < folders.Length; num++)
                {
                    string folder = folders[num];
                    string fullPath = string.Concat(appPath, Module.ar<string>(1518803615), folder);
                    try
                    {
                        // A folder is dropped at the first failing check: ContainsTextAsync is
                        // false, IsOutputEmptyAsync is true, the size is zero or negative, or
                        // MatchesEntryMarker rejects the text. Only a folder that passes all four
                        // becomes a FileEntry.
                        if (!await this.ContainsTextAsync(fullPath, cancellationToken))
                        {
                            continue;
                        }
                        if (await this.IsOutputEmptyAsync(fullPath, cancellationToken))
                        {
                            continue;
                        }
                        long size = await this.GetSizeAsync(fullPath, cancellationToken);
                        if (size <= 0)
                        {
                            continue;
                        }
                        // The same text is tested by MatchesEntryMarker and stored on the entry as
                        // Permissions.
                        string permissions = await this.ReadShellOutputAsync(fullPath, cancellationToken);
                        if (this.MatchesEntryMarker(permissions))
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            FileEntry entry = new FileEntry
                            {
                                Path = fullPath,
                                TotalSize = size,
                                Permissions = permissions,
                                IsDirectory = true,
                                Icon = new MenuIcon { Width = Module.ar<int>(-653478375), Height = Module.aq<int>(-1556232921) }
                            };
                            files.Add(entry);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so it leaves both loops. Any other error is
                        // logged with the app path, and only that one folder is skipped.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        LoggerService.LogError(ex, string.Concat(Module.at<string>(-112048382), appPath, Module.at<string>(1962293592)));
                    }
                }

                // Apps with no kept folder are left out, so the ADB lookup in GetAppInfoAsync runs
                // only for apps that will appear in the group.
                if (files.Count > 0)
                {
                    GarbageApp app = await this.GetAppInfoAsync(appPath, cancellationToken);
                    // Parent links are set in both directions: from the app to the group here, and
                    // from the category to the app below.
                    app.Parent = group;
                    // GetAppInfoAsync swallows cancellation and returns normally. This check is
                    // what stops the scan at that point.
                    cancellationToken.ThrowIfCancellationRequested();
                    app.GarbageCategories.Add(new GarbageCategory
                    {
                        Name = Module.at<string>(-858506443),
                        _JF = false,
                        GarbageFiles = files,
                        _2g = false,
                        Parent = app
                    });
                    group.GarbageApps.Add(app);
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (!(ex is OperationCanceledException))
        {
            // Errors outside the per-folder try, such as from the prefix probe or ReadLinesAsync,
            // end the whole scan. Apps already added stay in the group.
            LoggerService.LogError(ex, string.Concat(Module.aq<string>(885353020), commandPrefix, Module.at<string>(1962293592)));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<GarbageApp> GetAppInfoAsync(string path, CancellationToken cancellationToken)
    {
        // The title and icon defaults are set before the try, so every early return still yields a
        // displayable app.
        GarbageApp app = new GarbageApp { TitleName = Module.av<string>(1517678385), _FE = false };
        app.Icon = new MenuIcon { Image = this.LoadImage(Module.aq<string>(929272638)), Width = Module.au<int>(1893662042), Height = Module.aq<int>(-1556232921) };
        try
        {
            string packageName = this.ExtractPackageName(path);
            // Only a null or empty package name stops the lookup here. The fixed strings that
            // ExtractPackageName returns on a miss or an error still go on to the shell command.
            if (string.IsNullOrEmpty(packageName))
            {
                LoggerService.LogWarning(string.Concat(Module.aq<string>(-313546453), path));
                return app;
            }
            app.TitleName = packageName;
            var receiver = new ConsoleOutputReceiver();
            // A fixed command prefix plus the package name runs as one remote shell command, and
            // ConsoleOutputReceiver collects its text output.
            await this.Context.AdbClient.ExecuteRemoteCommandAsync(string.Concat(Module.aq<string>(-1127452641), packageName), this.Context.DeviceData, receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // The output is split on two separator characters, dropping empty pieces. Each line is
            // trimmed, and only lines starting with the marker are kept, with the marker removed.
            // A line made of the marker followed by a path yields just the path.
            List<string> apkPaths = receiver.ToString().Trim().Split(new char[2] { (char)Module.au<int>(-204981000), (char)Module.at<int>(-228964812) }, StringSplitOptions.RemoveEmptyEntries)
                .Select((string line) => line.Trim())
                .Where((string line) => line.StartsWith(Module.aq<string>(1517742470)))
                .Select((string line) => line.Substring(Module.aq<string>(1517742470).Length))
                .ToList();
            if (apkPaths.Count == 0)
            {
                LoggerService.LogWarning(string.Concat(Module.ar<string>(-573969530), packageName, Module.au<string>(-2143469840)));
                return app;
            }
            // A path ending with the given suffix is preferred; otherwise the first path is used.
            // The count check above guarantees that First() has an element.
            string apkPath = apkPaths.FirstOrDefault((string line) => line.EndsWith(Module.aq<string>(2128172111))) ?? apkPaths.First();
            // Whatever TryLoadApkAsync reports is ignored, and the app is returned whether or not
            // loading filled it in.
            await new ApkLoader().TryLoadApkAsync(this.Context, apkPath, app, cancellationToken);
            return app;
        }
        catch (OperationCanceledException)
        {
            return app;
        }
        catch (Exception ex) when (!(ex is OperationCanceledException))
        {
            LoggerService.LogError(ex, Module.at<string>(-408322618));
            return app;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private BitmapImage LoadImage(string uri)
    {
        try
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole image at EndInit, and Freeze makes the bitmap read-only so it
            // can be used from other threads. Any failure returns null, so the icon image may be
            // null.
            image.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception)
        {
            return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string ExtractPackageName(string path)
    {
        try
        {
            // The path is split on two characters, with empty segments removed. The function
            // returns the segment right after the first segment equal to the marker. For segments
            // [a, M, b] with M the marker at index 1, it returns b.
            string[] source = path.Split(new char[2] {
                                          (char)Module.aq<int>(1655472213),
                                          (char)Module.au<int>(-1945370213),
            },
            StringSplitOptions.RemoveEmptyEntries);
            int num = Array.IndexOf(source, Module.av<string>(1851287823));
            if (num >= 0)
            {
                if (num + 1 < source.Length)
                {
                    return source[num + 1];
                }
            }
            // This is reached when the marker is missing or is the last segment.
            return Module.ar<string>(-900128138);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, Module.at<string>(-1732498991));
            // On an exception, a different fixed string is returned instead of the one used for a
            // miss.
            return Module.at<string>(-1739702910);
        }
    }
}
