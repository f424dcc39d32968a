/*
 * Fills in an app entry's title and icon from an APK on a connected device. The APK is pulled over
 * ADB into a temp file, parsed for its label and icon paths, and each icon path is looked up in
 * the APK's zip entries until one decodes through SkiaSharp into a frozen WPF BitmapImage. The
 * temp file is deleted in every case. Cancellation propagates out of the pull and parse steps,
 * while other failures are logged and reported as false.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using AdvancedSharpAdbClient;
using ApkParser;
using Shared.Services;
using SkiaSharp;

public class ApkLoader
{
    /// <summary>
    /// Returns true once the pull and parse succeed, even when no icon could be loaded, because
    /// icon failures are swallowed inside ExtractAndLoadIconAsync. The title is replaced only when
    /// the parsed label is non-empty.
    /// </summary>
    public async Task<bool> TryLoadApkAsync(JDevice device, string apkPath, GarbageApp appItem, CancellationToken cancellationToken)
    {
        // GetTempFileName creates an empty file, so OpenWrite in PullFileAsync writes into a fresh
        // file with no stale bytes left over.
        string tempApkPath = Path.GetTempFileName();
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            await PullFileAsync(device, apkPath, tempApkPath, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            var apkInfo = ApkParser.ApkParser.Parse(tempApkPath);

            if (!string.IsNullOrEmpty(apkInfo.Label))
            {
                appItem.TitleName = apkInfo.Label;
            }

            await ExtractAndLoadIconAsync(apkInfo, tempApkPath, appItem, cancellationToken);

            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "安装 APK 失败");
            return false;
        }
        finally
        {
            // Runs on success, failure and cancellation, so the temp copy never outlives the call
            // unless deletion itself fails.
            SafeDeleteFile(tempApkPath);
        }
    }

    private async Task PullFileAsync(JDevice device, string remotePath, string localPath, CancellationToken cancellationToken)
    {
        await Task.Run(() =>
        {
            // The token is checked only before the transfer starts; the flag handed to Pull stays
            // false, so a pull that has begun runs to the end.
            cancellationToken.ThrowIfCancellationRequested();
            using (var fileStream = File.OpenWrite(localPath))
            using (var sync = new SyncService(device.AdbClient.EndPoint, device.DeviceData))
            {
                bool isCancelled = false;
                sync.Pull(remotePath, fileStream, null, in isCancelled);
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Tries the parsed icon paths in order and keeps the first that yields non-empty bytes and a
    /// decodable image. Every exception, cancellation included, is logged here and not rethrown, so
    /// the caller still reports success.
    /// </summary>
    private async Task ExtractAndLoadIconAsync(ApkInfo info, string path, GarbageApp item, CancellationToken ct)
    {
        try
        {
            foreach (var iconUri in info.Icons)
            {
                var iconBytes = await ExtractIconAsync(path, iconUri.ToString(), ct);
                if (iconBytes != null && iconBytes.Length > 0)
                {
                    var iconImage = await LoadBitmapImageAsync(iconBytes, ct);
                    if (iconImage != null)
                    {
                        item.Icon.Image = iconImage;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "提取安装创建的 App 图标失败");
        }
    }

    /// <summary>
    /// Any error from the delete is ignored so cleanup in a finally block cannot replace the
    /// original outcome.
    /// </summary>
    private void SafeDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Opens the temp APK as a zip archive and returns the icon's raw bytes, or null when no entry
    /// matches or reading fails.
    /// </summary>
    private async Task<byte[]> ExtractIconAsync(string tempApkPath, string iconPath, CancellationToken cancellationToken)
    {
        try
        {
            using (var apkFileStream = File.OpenRead(tempApkPath))
            using (var zip = new ZipArchive(apkFileStream, ZipArchiveMode.Read))
            {
                // The bare file name drives the looser lookups, e.g.
                // "res/mipmap-hdpi/ic_launcher.png" gives "ic_launcher.png".
                string entryName = Path.GetFileName(iconPath);
                var entry = FindZipEntry(zip, iconPath, entryName);
                
                if (entry == null)
                {
                    string[] alternativePaths = new[]
                    {
                        "res/mipmap-xxxhdpi-v4/",
                        "res/mipmap-xxhdpi-v4/",
                        "res/mipmap-xhdpi-v4/",
                        "res/mipmap-hdpi-v4/",
                        "res/mipmap-mdpi-v4/",
                        "res/drawable-xxxhdpi-v4/"
                    };
                    
                    foreach (var altPath in alternativePaths)
                    {
                        entry = zip.GetEntry(altPath + entryName);
                        if (entry != null)
                        {
                            break;
                        }
                    }
                }
                    
                if (entry != null)
                {
                    using (var stream = entry.Open())
                    using (var ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms, 81920, cancellationToken);
                        return ms.ToArray();
                    }
                }
                LoggerService.LogWarning("未找到任何图标文件: " + iconPath);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "从 APK 中提取图标失败: " + iconPath);
        }
        return null;
    }

    /// <summary>
    /// Resolves the entry in order of strictness: exact path, path with leading slashes removed,
    /// case-insensitive file-name match, then any full name containing the file name. E.g.
    /// "/res/a.png" misses first, then matches "res/a.png" on the second try.
    /// </summary>
    private ZipArchiveEntry FindZipEntry(ZipArchive zip, string iconPath, string entryName)
    {
        var entry = zip.GetEntry(iconPath);
        if (entry != null)
        {
            return entry;
        }

        string normalizedPath = iconPath.TrimStart('/');
        entry = zip.GetEntry(normalizedPath);
        if (entry != null)
        {
            return entry;
        }

        entry = zip.Entries.FirstOrDefault(e => e.Name.Equals(entryName, StringComparison.OrdinalIgnoreCase));
        if (entry == null)
        {
            // This fallback is case-sensitive and can pick an entry whose name merely contains the
            // file name, such as one in a different folder.
            entry = zip.Entries.FirstOrDefault(e => e.FullName.Contains(entryName));
        }
        
        return entry;
    }

    /// <summary>
    /// Runs the decode on the thread pool and returns null for empty input, unsupported formats or
    /// decode errors instead of throwing.
    /// </summary>
    private async Task<BitmapImage> LoadBitmapImageAsync(byte[] imageBytes, CancellationToken cancellationToken)
    {
        return await Task.Run(() =>
        {
            try
            {
                if (imageBytes == null || imageBytes.Length == 0)
                {
                    return null;
                }

                using (var skStream = new SKManagedStream(new MemoryStream(imageBytes)))
                using (var skCodec = SKCodec.Create(skStream))
                {
                    if (skCodec == null)
                    {
                        LoggerService.LogWarning("SkiaSharp 无法创建图像编解码器，可能是格式不支持");
                        return null;
                    }

                    var info = skCodec.Info;
                    using (var skBitmap = new SKBitmap(info.Width, info.Height, false))
                    {
                        var result = skCodec.GetPixels(skBitmap.Info, skBitmap.GetPixels());
                        // IncompleteInput is accepted, so a truncated image is still used with
                        // whatever pixels were decoded.
                        if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                        {
                            LoggerService.LogWarning("SkiaSharp 解码图像失败: " + result);
                            return null;
                        }

                        // Re-encoding as PNG gives WPF a format it can read whatever the original
                        // icon format was.
                        using (var image = SKImage.FromBitmap(skBitmap))
                        using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                        using (var memoryStream = new MemoryStream())
                        {
                            data.SaveTo(memoryStream);
                            memoryStream.Position = 0;
                            
                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            // OnLoad reads the whole stream during EndInit, so the image stays
                            // valid after memoryStream is disposed at the end of this block.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.StreamSource = memoryStream;
                            bitmapImage.EndInit();
                            // Freezing lets the image, built on a pool thread, be used from the UI
                            // thread.
                            bitmapImage.Freeze();
                            return bitmapImage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "加载图像失败");
                return null;
            }
        }, cancellationToken);
    }
}
