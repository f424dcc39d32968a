/*
 * Gathers an Android device's details over ADB and stores them on the given DeviceViewModel for
 * display. LoadDeviceInfoAsync drives the sequence: it runs shell commands through
 * ExecuteCommandAsync, parses their text output with the regex and line helpers, loads storage and
 * a screenshot, and then builds the list of labelled properties. The view model's
 * InfoFetchCancellation token goes into every shell command. Cancellation is rethrown, while other
 * failures are logged or swallowed, so a partly filled DeviceInfo can remain. A screenshot is
 * captured on the device, pulled to a local temp file and decoded on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Exceptions;
using AdvancedSharpAdbClient.Receivers;
using Shared.Utilities;
using Shared.Services;

/// <summary>
/// The AdbClient passed in here serves every command and file pull, and it is also handed to each
/// view model that gets loaded.
/// </summary>
public class DeviceInfoProvider(AdbClient adbConnectX)
{
    private readonly AdbClient _adbClient = adbConnectX;

    public async Task LoadDeviceInfoAsync(DeviceViewModel deviceConnected)
    {
        try
        {
            // Existing details are kept and overwritten field by field, so a repeated load reuses
            // the same DeviceDetails instance.
            if (deviceConnected.DeviceInfo == null)
            {
                deviceConnected.DeviceInfo = new DeviceDetails();
            }

            deviceConnected.AdbClient = _adbClient;
            // The view model's connect callback is wired to the screenshot routine and its
            // disconnect callback to the storage loader, so either can be re-run from the view
            // model without a full reload.
            deviceConnected.ConnectCallback = TakeScreenshotAsync;
            deviceConnected.DisconnectCallback = LoadStorageInfoAsync;
            deviceConnected.ReportProgress(LocService.GetString("QRam_gen"), 1);

            deviceConnected.DeviceInfo.Model = await ExecuteCommandAsync("getprop ro.product.model", deviceConnected);
            // The shell's || runs the model query only when the marketing-name getprop exits with
            // failure.
            deviceConnected.DeviceInfo.Marketname = await ExecuteCommandAsync("getprop ro.config.marketing_name || getprop ro.product.model", deviceConnected);

            deviceConnected.ReportProgress(LocService.GetString("QR cpu_RaM"), 30);
            deviceConnected.DeviceInfo.Manufacturer = await ExecuteCommandAsync("getprop ro.product.manufacturer", deviceConnected);

            deviceConnected.ReportProgress(LocService.GetString("QR android_version"), 35);
            deviceConnected.DeviceInfo.AndroidVersion = await ExecuteCommandAsync("getprop ro.build.version.release", deviceConnected);
            deviceConnected.DeviceInfo.BuildNumber = await ExecuteCommandAsync("getprop ro.build.display.id", deviceConnected);

            deviceConnected.ReportProgress(LocService.GetString("QR serial"), 45);
            deviceConnected.DeviceInfo.SerialNumber = await ExecuteCommandAsync("getprop ro.serialno", deviceConnected);

            deviceConnected.ReportProgress(LocService.GetString("QR device_data"), 50);
            // Only the quoted text segments of the service call output are kept; see
            // ExtractQuotedValues.
            deviceConnected.DeviceInfo.Imei = ExtractQuotedValues(await ExecuteCommandAsync("service call iphonesubinfo 1", deviceConnected));

            deviceConnected.ReportProgress(LocService.GetString("QR battery"), 52);
            // When the output has no level line, Groups[1].Value is an empty string, so the
            // displayed value becomes just "%".
            deviceConnected.DeviceInfo.BatteryLevel = Regex.Match(await ExecuteCommandAsync("dumpsys battery", deviceConnected), @"level:\s*(\d+)").Groups[1].Value;
            // dumpsys battery is run a second time here rather than reusing the output from the
            // previous line.
            deviceConnected.DeviceInfo.BatteryHealth = MapBatteryHealth((await ExecuteCommandAsync("dumpsys battery", deviceConnected)));

            deviceConnected.ReportProgress(LocService.GetString("QR storage"), 55);
            await LoadStorageInfoAsync(deviceConnected);

            deviceConnected.ReportProgress(LocService.GetString("QR screenshot"), 58);
            await TakeScreenshotAsync(deviceConnected);

            // Each entry pairs an icon key and a localized label with a display value. For
            // example, a marketing name of "phone x" and a model of "AB-1" become "Phone x
            // [AB-1]".
            deviceConnected.DeviceInfo.ShowDeviceInfoProperties =
            [
                new() { IconName = "device", Name = LocService.GetString("Device_name"), Value = Capitalize(BuildDeviceName(deviceConnected.DeviceInfo.Marketname, deviceConnected.DeviceInfo.Model)) },
                new() { IconName = "person", Name = LocService.GetString("Manufacturer"), Value = Capitalize(deviceConnected.DeviceInfo.Manufacturer) },
                new() { IconName = "android", Name = LocService.GetString("SerialAndroid"), Value = BuildAndroidVersion(deviceConnected.DeviceInfo.AndroidVersion, deviceConnected.DeviceInfo.BuildNumber) },
                new() { IconName = "imei", Name = @"IMEI", Value = deviceConnected.DeviceInfo.Imei },
                new() { IconName = "battery", Name = LocService.GetString("BatteryStatus"), Value = deviceConnected.DeviceInfo.BatteryLevel + @"%" },
                new() { IconName = "batteryhealth", Name = LocService.GetString("BatteryHealth"), Value = deviceConnected.DeviceInfo.BatteryHealth },
                new() { IconName = "sd-card", Name = LocService.GetString("Serial_number"), Value = deviceConnected.DeviceInfo.SerialNumber }
            ];

            // Progress stops at 60 here; the reports in this method run from 1 to 60.
            deviceConnected.ReportProgress(LocService.GetString("QR done"), 60);

            // This is reached only when every step above finished without throwing. An
            // AdbException or a logged error skips it and leaves whatever fields were already set.
            deviceConnected.RaiseFetchCompleted();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (AdbException)
        {
        }
        catch (Exception e)
        {
            LoggerService.LogError(e,@"Error fetching device dashboard info");
        }
    }

    /// <summary>
    /// Marketing name and model are combined without duplication. Both blank gives the localized
    /// "Unknown", a single usable value is returned alone, and distinct values give "name [model]".
    /// </summary>
    private string BuildDeviceName(string? teléfonoNombre, string? modelo)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(teléfonoNombre) && string.IsNullOrWhiteSpace(modelo))
            {
                return LocService.GetString("Unknown");
            }
            if (string.IsNullOrWhiteSpace(teléfonoNombre))
            {
                return modelo;
            }
            if (string.IsNullOrWhiteSpace(modelo))
            {
                return teléfonoNombre;
            }

            // The comparison ignores case, so "Abc" and "ABC" count as the same and only the name
            // is shown.
            if (teléfonoNombre.Equals(modelo, StringComparison.OrdinalIgnoreCase))
            {
                return teléfonoNombre;
            }

            return teléfonoNombre + @" [" + modelo + @"]";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed to build device name");
            return @"Desconocido";
        }
    }

    /// <summary>
    /// This follows the same pattern as BuildDeviceName. For example, "13" and "TP1A.1" give
    /// "Android 13 (Build TP1A.1)", and a blank build number returns the bare version without the
    /// "Android" prefix.
    /// </summary>
    private string BuildAndroidVersion(string? androidVersion, string? buildNumber)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(androidVersion) && string.IsNullOrWhiteSpace(buildNumber))
            {
                return LocService.GetString("Unknow");
            }
            if (string.IsNullOrWhiteSpace(buildNumber))
            {
                return androidVersion;
            }

            if (string.IsNullOrWhiteSpace(androidVersion))
            {
                return buildNumber;
            }

            return !androidVersion.Equals(buildNumber, StringComparison.OrdinalIgnoreCase) ? @"Android " + androidVersion + @" (Build " + buildNumber + @")"
                : androidVersion;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, @"Failed to build Android version");
            return @"Unknown_Android_Version";
        }
    }

    // Core methods
    private async Task<string> ExecuteCommandAsync(string comando, DeviceViewModel deviceConnected)
    {
        try
        {
            var receiver = new ConsoleOutputReceiver();

            // Execute the ADB command
            await _adbClient.ExecuteRemoteCommandAsync(
                comando,
                deviceConnected.DeviceData,
                receiver,
                deviceConnected.InfoFetchCancellation.Token
            );

            // Return the console output as a string, trimmed of whitespace
            return receiver.ToString().Trim();
        }
        catch (OperationCanceledException)
        {
            // Cancellation must propagate so the whole fetch stops instead of continuing with
            // placeholder values.
            throw;
        }
        catch (AdbException)
        {
            return @"Desconocido";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"Error executing ADB command: {comando}");
            return @"Desconocido";
        }
    }

    /// <summary>
    /// The temp directory sits under the system temp path and the application name. Each call uses
    /// a fresh GUID file name, so concurrent or repeated captures do not collide locally.
    /// </summary>
    public async Task TakeScreenshotAsync(DeviceViewModel deviceConnected)
    {
        try
        {
            var imageFileName = $@"device_screenshot_{Guid.NewGuid()}.png";
            var appTempDir = Path.Combine(Path.GetTempPath(), AssemblyUtility.ApplicationName, @"Temp");
            var localFilePath = Path.Combine(appTempDir, $@"{Guid.NewGuid()}.png");

            // CreateDirectory does nothing if the folder exists, so this is safe to repeat on
            // every call.
            await Task.Run(() => Directory.CreateDirectory(appTempDir));

            var removeOutput = await ExecuteCommandAsync($@"rm /sdcard/{imageFileName}", deviceConnected);
            var imageTake = await CaptureScreenshotOnDeviceAsync(deviceConnected);
            // The device-side file name is fixed, so each capture overwrites the previous one on
            // the device before it is pulled.
            await PullScreenshotAsync(deviceConnected, @"/sdcard/screenshot.png", localFilePath);
            // The bitmap is replaced only when the capture reports a new image or when no
            // screenshot is held yet.
            if (imageTake || deviceConnected.DeviceInfo.ScreenShot == null)
            {
                await ShowScreenshotAsync(deviceConnected, localFilePath);
            }
            removeOutput = await ExecuteCommandAsync($@"rm /sdcard/{imageFileName}", deviceConnected);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (AdbException)
        {
        }
        catch (Exception e)
        {
            LoggerService.LogError(e,@"Error while trying to take ScreenShoot");
        }
    }

    /// <summary>
    /// The synchronous SyncService pull runs on the thread pool so the caller is not blocked.
    /// File.Create truncates any existing file at the local path.
    /// </summary>
    private Task PullScreenshotAsync(DeviceViewModel deviceConnected, string imageFileName, string localFilePath)
    {
        return Task.Run(() =>
        {
            using var syncService = new SyncService(_adbClient, deviceConnected.DeviceData);
            using var outputStream = File.Create(localFilePath);
            var recibeDataReady = false;
            syncService.Pull(imageFileName, outputStream, null, ref recibeDataReady);
        });
    }

    private async Task<bool> CaptureScreenshotOnDeviceAsync(DeviceViewModel deviceConnected)
    {
        // The cached model is used when present, which avoids another getprop round trip after
        // LoadDeviceInfoAsync has filled it.
        if (deviceConnected.DeviceInfo.Model is not {} modelo)
        {
            modelo = await ExecuteCommandAsync("getprop ro.product.model", deviceConnected);
        }

        // Models whose name contains this substring get an explicit display id (-d 0) on
        // screencap, while all others use the default display.
        if (modelo.IndexOf("A30s", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            await ExecuteCommandAsync("screencap -d 0 -p /sdcard/screenshot.png", deviceConnected);
        }
        else
        {
            await ExecuteCommandAsync("screencap -p /sdcard/screenshot.png", deviceConnected);
        }

        await ExecuteCommandAsync("am start -a android.intent.action.VIEW -d file:///sdcard/screenshot.png -t image/png -W", deviceConnected);

        return false;
    }

    /// <summary>
    /// The BitmapImage is built on the UI dispatcher because it is assigned to a view model
    /// property used by the view.
    /// </summary>
    private async Task ShowScreenshotAsync(DeviceViewModel deviceConnected, string localFilePath)
    {
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            try
            {
                var bitmap = new BitmapImage();
                using (var fileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                using (var memoryStream = new MemoryStream())
                {
                    // The file is copied into memory first so the file handle is closed before the
                    // deletion below.
                    fileStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;

                    bitmap.BeginInit();
                    // OnLoad decodes the whole image during EndInit, which lets the memory stream
                    // be disposed when the using block ends.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = memoryStream;
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bitmap.Freeze();
                }

                deviceConnected.DeviceInfo.ScreenShot = bitmap;

                // Deletion is fire-and-forget, and any failure is ignored, so a locked file only
                // leaves a stray temp PNG behind.
                _ = Task.Run(() =>
                {
                    try
                    {
                        File.Delete(localFilePath);
                    }
                    catch
                    {
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, @"Screenshot write error");
            }
        });
    }

    public async Task LoadStorageInfoAsync(DeviceViewModel connectedDevice)
    {
        try
        {
            // The df output is parsed first; the two later outputs are tried only when it gives nothing.
            var dfOutput = await ExecuteCommandAsync("df", connectedDevice);
            if (TryParseStorage(dfOutput, connectedDevice))
            {
                return;
            }

            // The same parser is applied to these outputs, so they count only if they contain a
            // line matching the df-style filter and numeric columns.
            var wmSizeOutput = await ExecuteCommandAsync("wm size", connectedDevice);
            if (TryParseStorage(wmSizeOutput, connectedDevice))
            {
                return;
            }

            var getPropOutput = await ExecuteCommandAsync("getprop ro.product.cpu.abi", connectedDevice);
            if (TryParseStorage(getPropOutput, connectedDevice))
            {
                return;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (AdbException)
        {
        }
        catch (Exception e)
        {
            LoggerService.LogError(e,@"Error getting Storage Info: ");
        }
    }

    /// <summary>
    /// Only lines that begin with "Filesystem" or mention /data or /storage/emulated are
    /// considered. The header line then fails the numeric check on column 1, so in practice the
    /// first data line with three numeric columns wins.
    /// </summary>
    private bool TryParseStorage(string output, DeviceViewModel deviceInfo)
    {
        try
        {
            var lines = output.Split('\n');
            foreach (var line in lines)
            {
                if (!line.StartsWith("Filesystem") && (!line.Contains("/data") && !line.Contains("/storage/emulated")))
                {
                    continue;
                }

                var parts = line.Split([' '], StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4)
                {
                    continue;
                }

                // Columns 1 to 3 are read as total, used and free in 1K blocks. For example,
                // "/dev/block/dm-0 1000 400 600 40% /data" gives Total 1,024,000 bytes, Used
                // 409,600 and Free 614,400.
                if (!long.TryParse(parts[1], out var total) || !long.TryParse(parts[2], out var used) || !long.TryParse(parts[3], out var free))
                {
                    continue;
                }

                deviceInfo.DeviceInfo.DeviceInfoStorage = new StorageInfo
                {
                    Total = total * 1024,
                    Used = used * 1024,
                    Free = free * 1024,
                };
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e,@"Error parsing storage output");
            return false;
        }
    }

    /// <summary>
    /// The pattern needs exactly one whitespace character after "health:". Only a single-digit code
    /// from 1 to 7 maps to a named state, so "health: 2" gives Health_Good, while "health: 12" or
    /// "health: 9" give Unknown_Error.
    /// </summary>
    public static string MapBatteryHealth(string batteryInfo)
    {
        try
        {
            // Extraer el valor de "health"
            var match = Regex.Match(batteryInfo, @"health:\s(\d+)");
            if (!match.Success)
            {
                return LocService.GetString("Not_info");
            }

            var healthValue = match.Groups[1].Value;

            // Manejar valores posibles
            if (healthValue.Length != 1)
            {
                return LocService.GetString("Unknown_Error");
            }

            return healthValue[0] switch
            {
                '1' => LocService.GetString("Health_Unknow"),
                '2' => LocService.GetString("Health_Good"),
                '3' => LocService.GetString("Health_Overheated"),
                '4' => LocService.GetString("Health_Dead"),
                '5' => LocService.GetString("Health_Overlocked"),
                '6' => LocService.GetString("Health_Bad"),
                '7' => LocService.GetString("Health_Cold"),
                _ => LocService.GetString("Unknown_Error")
            };
        }
        catch (Exception e)
        {
            LoggerService.LogError(e,@"Error parsing battery information");
            return LocService.GetString("Unknow_Custome");
        }
    }

    /// <summary>
    /// Every single-quoted segment in the text is collected, and blank or repeated segments are
    /// skipped, keeping first-seen order. For example, "'ab' 'cd' 'ab'" becomes "ab cd", and text
    /// with no quotes gives the localized Not_Imei string.
    /// </summary>
    private string ExtractQuotedValues(string text)
    {
        try
        {
            var regex = new Regex(@"'([^']*)'");
            var matches = regex.Matches(text);
            var extractedValues = new List<string>();

            foreach (Match match in matches)
            {
                if (!match.Success)
                {
                    continue;
                }

                if (match.Groups.Count <= 1)
                {
                    continue;
                }

                var value = match.Groups[1].Value;
                if (string.IsNullOrWhiteSpace(value) || extractedValues.Contains(value))
                {
                    continue;
                }

                extractedValues.Add(value);
            }

            // If there are extracted values, join them into a single string
            return extractedValues.Count > 0 ? string.Join(@" ", extractedValues) : LocService.GetString("Not_Imei");
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, @"Failed to normalize method");
            return @"Desconocido";
        }
    }

    /// <summary>
    /// Only the first character is upper-cased, using the current culture, and the rest is left
    /// unchanged. Null or empty input is returned as is.
    /// </summary>
    private string Capitalize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return char.ToUpper(text[0]) + text.Substring(1);
    }
}
