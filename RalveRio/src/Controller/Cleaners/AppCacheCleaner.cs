/*
 * Scans an Android device over ADB for per-app cache folders under the external Android/data
 * directory, and groups the non-empty, user-deletable ones by app into a GarbageGroup tree.
 * RunSearch creates the root group and passes it down to ScanCacheInDataDirAsync. That method
 * picks a storage root, lists the app folders and probes each one's candidate cache subfolders.
 * Only for apps with at least one hit does it call GetAppInfoAsync to build an app node from the
 * package name, dumpsys output and the APK. Cancellation or an error ends the scan early, but the
 * apps collected so far are still returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Receivers;
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Model.Garbage;
using RalriNia.Model.ComponentModel;
using Shared.Services;

namespace RalveRio.Controller.Cleaners;

public class AppCacheCleaner : BaseCleaner
{
    // 应用中可能的缓存目录
    private readonly string[] _cacheDirectories = new[]
    {
        "cache",
        "code_cache",
        "app_webview",
        "files/cache",
    };

    public AppCacheCleaner(JDevice device) : base(device)
    {
    }

    public override async Task<GarbageGroup> RunSearch(CancellationToken cancellationToken)
    {
        // The root is created outside the try so that both catch blocks can return it with
        // whatever apps were already added.
        var categoryRoot = new GarbageGroup
        {
            Name = "app_cache",
            TitleName = LocService.GetString("appCache"),
            Description = LocService.GetString("cleanAppCacheFiles")
        };

        try
        {
            // 设置当前执行的项目名，但不要清零UI
            OnCategoryChanged(LocService.GetString("scanning"));

            await SearchCacheAsync(categoryRoot, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            return categoryRoot;
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns the partial tree instead of throwing, so a caller needs its own
            // token to tell that the result is incomplete.
            return categoryRoot;
        }
        catch (Exception)
        {
            return categoryRoot;
        }
    }

    private async Task SearchCacheAsync(GarbageGroup categoryRoot, CancellationToken cancellationToken)
    {
        await ScanCacheInDataDirAsync(categoryRoot, cancellationToken);
    }

    private async Task ScanCacheInDataDirAsync(GarbageGroup categoryRoot, CancellationToken cancellationToken)
    {
        // 实际存在的数据目录
        string actualDataDir = "/sdcard/Android/data";
        try
        {
            // The apps' data folder of the first storage path that exists wins; if none exists,
            // the default data folder above is scanned.
            foreach (var path in PathsToDeviceStorage)
            {
                // The order of PathsToDeviceStorage decides which root wins, because the loop
                // stops at the first path that exists.
                if (await IsDirectoryExistsAsync(path, cancellationToken))
                {
                    actualDataDir = path + "/Android/data";
                    break;
                }
            }

            // 获取应用列表
            var appPaths = await this.ListDirectoriesAsync(actualDataDir, cancellationToken);

            // 处理每个应用
            foreach (var appPath in appPaths)
            {
                // 更新当前正在处理的项目
                OnCurrentItemChanged(appPath);

                // 为每个应用创建缓存项
                var appFiles = new List<GarbageFile>();

                // Each app folder is probed for every entry of _cacheDirectories, and a failure on
                // one subfolder is logged below before the next is tried, so one unreadable folder
                // does not drop the whole app.
                foreach (var cacheDir in _cacheDirectories)
                {
                    try
                    {
                        // Each entry in appPaths is used as a path prefix, so it must be the app's
                        // full directory path.
                        var fullCachePath = $"{appPath}/{cacheDir}";

                        // 跳过不存在或为空的目录
                        if (await IsDirectoryExistsAsync(fullCachePath, cancellationToken)
                            && !await IsDirectoryEmptyAsync(fullCachePath, cancellationToken))
                        {
                            // 计算目录大小
                            long size = await CalculateExactDirectorySize(fullCachePath, cancellationToken);
                            if (size > 0)
                            {
                                // 获取权限信息
                                string permissions = await GetPermissionsAsync(fullCachePath, cancellationToken);

                                // 判断是否为用户可删除的目录
                                if (CanUserDelete(permissions))
                                {
                                    // Checked before adding, so a cancelled scan stops without
                                    // appending another entry.
                                    cancellationToken.ThrowIfCancellationRequested();

                                    // For example, a du size of 2048 KiB is stored as 2,097,152
                                    // bytes.
                                    appFiles.Add(new GarbageFile
                                    {
                                        Path = fullCachePath,
                                        TotalSize = size * 1024, // du gives KiB
                                        Permissions = permissions,
                                        IsDirectory = true,
                                        Icon = new MenuIcon
                                        {
                                            Width = 24,
                                            Height = 24
                                        }
                                    });
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so the catch-all below cannot swallow cancellation; it then
                        // passes the outer rethrow and ends in RunSearch.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        LoggerService.LogError(ex, $"Error processing cache directory for app {appPath}");
                    }
                }

                // Apps with no qualifying cache folder get no node, which also spares the dumpsys
                // and APK calls for them.
                if (appFiles.Count > 0)
                {
                    // 获取应用信息
                    var appItem = await this.GetAppInfoAsync(appPath, cancellationToken);
                    appItem.Parent = categoryRoot;

                    cancellationToken.ThrowIfCancellationRequested();

                    // The app's files sit in one hidden, collapsed category, and the Parent links
                    // make the tree navigable upward from category to app to root.
                    appItem.GarbageCategories.Add(new GarbageCategory
                    {
                        Name = "possible_cache",
                        IsExpanded = false,
                        GarbageFiles = appFiles,
                        IsVisible = false,
                        Parent = appItem
                    });

                    // The app is attached to the root only after its category is complete, so an
                    // exception before this point leaves no half-built app in the tree.
                    categoryRoot.GarbageApps.Add(appItem);
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // An error while listing apps ends the scan here, but apps already added to the root
            // stay in it.
            LoggerService.LogError(ex, $"Error scanning for cache in {actualDataDir}");
        }
    }

    /// <summary>
    /// Always returns a GarbageApp and catches every exception; the placeholder title and icon are
    /// overwritten step by step as each lookup succeeds.
    /// </summary>
    public async Task<GarbageApp> GetAppInfoAsync(string pathToApp, CancellationToken cancellationToken)
    {
        // 获取应用图标和名称
        var appItem = new GarbageApp
        {
            TitleName = "未知应用",
            IsExpanded = false
        };
        appItem.Icon = new MenuIcon
        {
            Image = CreateBitmapImageFromIcon("pack://application:,,,/Resources/default_app_icon.png"),
            Width = 24,
            Height = 24
        };

        try
        {
            var packageName = GetPackageNameFromPath(pathToApp);
            if (string.IsNullOrEmpty(packageName))
            {
                LoggerService.LogWarning($"无法从路径获取包名: {pathToApp}");
                return appItem;
            }

            appItem.TitleName = packageName;

            var receiver = new ConsoleOutputReceiver();

            // Each single quote in the name becomes '\'' (close the quote, add an escaped quote,
            // reopen), so the name stays one shell argument.
            await jDevice.AdbClient.ExecuteRemoteCommandAsync(
                $"dumpsys package '{packageName.Replace("'", "'\\''")}'",
                jDevice.DeviceData,
                receiver,
                cancellationToken);

            // Checked explicitly, so a command that ended while cancellation was requested is not
            // parsed; the catch below still returns the item.
            cancellationToken.ThrowIfCancellationRequested();

            // The output is split into trimmed lines, and every codePath= value is kept, since
            // dumpsys can list more than one.
            var output = receiver.ToString().Trim();

            // 匹配 "codePath=/data/app/pkg-xyz==/base.apk" 这样的行
            var paths = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .Where(line => line.StartsWith("codePath="))
                .Select(line => line.Substring("codePath=".Length))
                .ToList();

            if (paths.Count == 0)
            {
                LoggerService.LogWarning($"未找到应用的安装路径信息: {packageName}");
                return appItem;
            }

            // 尝试查找任何可能的APK路径; since Android 5 codePath is the app's folder, which holds base.apk
            string apkPath = paths.FirstOrDefault(p => p.EndsWith(".apk")) ?? paths.First() + "/base.apk";

            // ApkLoader fills appItem in place, and its result is not checked, so a failed load
            // keeps the package name and default icon.
            await new ApkLoader().TryLoadApkAsync(jDevice, apkPath, appItem, cancellationToken);

            return appItem;
        }
        catch (OperationCanceledException)
        {
            return appItem;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "获取包信息");
            return appItem;
        }
    }

    /// <summary>
    /// 从BitmapImage创建WPF图像
    /// </summary>
    private BitmapImage? CreateBitmapImageFromIcon(string imgPath)
    {
        try
        {
            // 加载图像
            var bitmapImage = new BitmapImage();
            // Properties such as UriSource and CacheOption only take effect between BeginInit and
            // EndInit.
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(imgPath, UriKind.RelativeOrAbsolute);
            // OnLoad reads the whole image at EndInit, so the bitmap does not depend on the source
            // afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            // Once frozen, the bitmap can be used from threads other than the one that created it.
            bitmapImage.Freeze(); // 使其线程安全
            
            return bitmapImage;
        }
        catch (Exception)
        {
            // 如果加载失败，返回null
            return null;
        }
    }

    private string GetPackageNameFromPath(string path)
    {
        try
        {
            // 从路径中提取包名，例如：/data/data/com.example.app -> com.example.app
            var segments = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // 找到packageName索引（通常是data/com.xxx）
            int dataIndex = Array.IndexOf(segments, "data");
            // For example, "/sdcard/Android/data/com.example.app" splits into sdcard, Android,
            // data and com.example.app; "data" is at index 2, so the result is com.example.app.
            if (dataIndex >= 0 && dataIndex + 1 < segments.Length)
            {
                return segments[dataIndex + 1];
            }

            // When no "data" segment is followed by another segment, the placeholder string is
            // returned instead of null or empty.
            return "未知应用";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Error extracting package name from path");
            return "未知应用";
        }
    }
}
