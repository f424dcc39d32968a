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
using RalveRio.Model;
using Shared.Services;
using Shared.Utilities;

namespace RalveRio.Services;

/// <summary>
/// Dienst zum Abrufen von Geräteinformationen
/// </summary>
public class DeviceInfoService(AdbClient adbClient)
{
    // Referenz zum ADB-Client
    private readonly AdbClient _adbClient = adbClient;

    /// <summary>
    /// Ruft alle relevanten Geräteinformationen ab
    /// </summary>
    /// <param name="device">Das abzufragende Gerät</param>
    public async Task GetDeviceInfoAsync(JDevice device)
    {
        try
        {
            // Sicherstellen, dass DeviceInfo initialisiert ist
            device.DeviceInfo ??= new DeviceInfo();

            // Setze adbClient im Device-Objekt
            device.AdbClient = _adbClient;

            // Task-Referenzen im Device-Objekt setzen, BEVOR der Task gestartet wird
            device.ScreenshotTask = GetScreenshotAsync;
            // Both delegates are assigned before the first await, so they stay set even if a later
            // step is cancelled or fails.
            device.GetStorageInfoTask = GetStorageInfoAsync;

            // Fortschritt melden
            device.OnProgressChanged(LocService.GetString("Cleaner_Info_Reading_Device_Info_Running"), 10);

            // Modellname
            device.DeviceInfo.Model = await _RunShellCommandAsync("getprop ro.product.model", device);

            // Marketingname
            device.DeviceInfo.Marketname = await _RunShellCommandAsync("getprop ro.config.marketing_name", device);

            // Hersteller
            device.DeviceInfo.Manufacturer = await _RunShellCommandAsync("getprop ro.product.manufacturer", device);

            // Android-Version
            device.DeviceInfo.AndroidVersion = await _RunShellCommandAsync("getprop ro.build.version.release", device);

            // Build-Nummer
            device.DeviceInfo.BuildNumber = await _RunShellCommandAsync("getprop ro.build.display.id", device);

            // Seriennummer
            device.DeviceInfo.SerialNumber = await _RunShellCommandAsync("getprop ro.serialno", device);

            //IMEI
            var imeiOutput = await _RunShellCommandAsync("service call iphonesubinfo 1", device);
            device.DeviceInfo.Imei = _ExtractImei(imeiOutput);

            // Akkustand
            device.DeviceInfo.BatteryLevel = Regex.Match(await _RunShellCommandAsync("dumpsys battery | grep level", device), @"\d+").Value;

            // Akkugesundheit
            var batteryHealthValue = await _RunShellCommandAsync("dumpsys batterystats | grep \"Battery Capacity\"", device);
            device.DeviceInfo.BatteryHealth = ConvertBatteryHealth(batteryHealthValue);

            // Speicherinfo
            device.OnProgressChanged(LocService.GetString("Cleaner_Info_Reading_StorageInfo_Device_Info_Running"), 60);
            // Storage and screenshot failures are absorbed inside their methods, except
            // cancellation, so the steps after them still run.
            await GetStorageInfoAsync(device);

            // Screenshot abrufen
            device.OnProgressChanged(LocService.GetString("Cleaner_Info_Reading_Screenshot_Device_Info_Running"), 80);
            await GetScreenshotAsync(device);

            // Geräteinfoproperties zuweisen
            device.DeviceInfo.ShowDeviceInfoProperties = [
                new ShowDeviceInfoProperty() {
                    IconName = "Cellphone",
                    Name = LocService.GetString("DevicePage_Marketname_Property_Title"),
                    Value = _FormatDeviceProperty(_SmartDeviceValue(device.DeviceInfo.Marketname, device.DeviceInfo.Model))
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Factory",
                    Name = LocService.GetString("DevicePage_Manufacturer_Property_Title"),
                    Value = _FormatDeviceProperty(device.DeviceInfo.Manufacturer)
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Android",
                    Name = LocService.GetString("DevicePage_AndroidVersion_Property_Title"),
                    Value = _SmartAndroidVersion(device.DeviceInfo.AndroidVersion, device.DeviceInfo.BuildNumber)
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Signal",
                    Name = "Imei",
                    Value = device.DeviceInfo.Imei
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Battery",
                    Name = LocService.GetString("DevicePage_BatteryLevel_Property_Title"),
                    Value = device.DeviceInfo.BatteryLevel + "%"
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Battery",
                    Name = LocService.GetString("DevicePage_BatteryHealth_Property_Title"),
                    Value = device.DeviceInfo.BatteryHealth
                },
                new ShowDeviceInfoProperty() {
                    IconName = "Barcode",
                    Name = LocService.GetString("DevicePage_SerielNo_Property_Title"),
                    Value = device.DeviceInfo.SerialNumber
                }
            ];

            // Lesen abgeschlossen
            device.OnProgressChanged(LocService.GetString("Cleaner_Info_Reading_Completed"), 100);

            // Melden, dass die Geräteinformationen vorliegen
            device.OnDeviceInfoReceived();
        }
        catch (OperationCanceledException)
        {
            // Task wurde abgebrochen - Throw Exception weiterleiten
            throw;
        }
        catch (AdbException)
        {
        }
        catch (Exception ex)
        {
            // Any exception other than cancellation ends the run here. It skips the property list
            // and never raises OnDeviceInfoReceived.
            LoggerService.LogError(ex, "GetDeviceInfoAsync");
        }
    }

    /// <summary>
    /// Extrahiert alle IMEI Angaben aus dem Service-Output.
    /// Liefert die gefundenen Werte durch Komma getrennt
    /// oder undefined falls keine gefunden.
    /// </summary>
    private string _ExtractImei(string output)
    {
        try
        {
            // Regex findet alle hexadezimalen Blöcke in '...' im Output
            var regex = new Regex(@"'([0-9A-F\s]+)'");
            // Only quoted runs made up entirely of 0-9, A-F and whitespace match. Lowercase
            // letters or any other character inside the quotes stop a run from matching. The
            // captured text is kept raw, spaces included, so '12 AB' yields "12 AB".
            var matches = regex.Matches(output);
            var imeis = new List<string>();

            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    // Erste Gruppe extrahiert den Hex-Teil
                    if (match.Groups.Count > 1)
                    {
                        var hexRaw = match.Groups[1].Value;
                        // Exact duplicates and whitespace-only captures are skipped, and the
                        // first-seen order is kept.
                        if (!string.IsNullOrWhiteSpace(hexRaw) && !imeis.Contains(hexRaw))
                            imeis.Add(hexRaw);
                    }
                }
            }

            // Gefundene Werte verbinden
            if (imeis.Count > 0)
                return string.Join(", ", imeis);

            return LocService.GetString("Cleaner_Info_UNDEFINED_Value");
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_ExtractImei");
            // Any exception shows the fixed text "Fehler" as the IMEI value.
            return "Fehler";
        }
    }

    /// <summary>
    /// Konvertiert den Batterie-Gesundheitswert in einen aussagekräftigen Text
    /// </summary>
    public static string ConvertBatteryHealth(string healthValue)
    {
        try
        {
            // This captures the digits between a pipe, optional spaces and a percent sign, so "|
            // 7%" yields "7". Without such a match the result is VALUE_UNDEFINED.
            var match = Regex.Match(healthValue, @"\|\s*(\d+)%");
            if (match.Success)
            {
                var healthVal = match.Groups[1].Value;
                if (healthVal is not null)
                {
                    // Only a single digit gets its own text: 3 to 9 map to fixed texts, and 0 to 2
                    // take the default. Two or more digits, such as "85", fall through to the
                    // Health_100 text below.
                    if (healthVal.Length == 1)
                    {
                        return healthVal[0] switch
                        {
                            '9' => LocService.GetString("Cleaner_Battery_Health_9_Value"),
                            '8' => "40%",
                            '7' => LocService.GetString("Cleaner_Battery_Health_7_Value"),
                            '6' => LocService.GetString("Cleaner_Battery_Health_6_Value"),
                            '5' => LocService.GetString("Cleaner_Battery_Health_5_Value"),
                            '4' => LocService.GetString("Cleaner_Battery_Health_4_Value"),
                            '3' => LocService.GetString("Cleaner_Battery_Health_3_Value"),
                            _ => LocService.GetString("Cleaner_Battery_Health_100_Value"),
                        };
                    }
                }
                return LocService.GetString("Cleaner_Battery_Health_100_Value");
            }
            return LocService.GetString("Cleaner_Battery_VALUE_UNDEFINED");
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "ConvertBatteryHealth");
            // A null input makes Regex.Match throw. It ends here with Health_UNDEFINED, which is a
            // different key from the no-match case.
            return LocService.GetString("Cleaner_Battery_Health_UNDEFINED");
        }
    }

    /// <summary>
    /// Führt einen ADB-Befehl aus und gibt das Ergebnis als Text zurück
    /// </summary>
    private async Task<string> _RunShellCommandAsync(string command, JDevice device)
    {
        try
        {
            // Empfänger für die Ausgabe des Befehls
            var receiver = new ConsoleOutputReceiver();

            // Verwende ExecuteRemoteCommandAsync mit dem vorhandenen Cancellation-Token vom Gerät
            await _adbClient.ExecuteRemoteCommandAsync(command, device.DeviceData, receiver, device.InfoFetchCancellation.Token);
            
            // Trim removes the trailing newline from shell output.
            return receiver.ToString().Trim();
        }
        catch (OperationCanceledException)
        {
            // Task wurde abgebrochen - Throw Exception weiterleiten
            throw;
        }
        catch (AdbException)
        {
            // The text "ERROR" reaches callers as an ordinary result. The IMEI and df parsers find
            // nothing in it.
            return "ERROR";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Fehler beim Abrufen des Geräteeigenschaftswerts " + command);

            // Other failures are logged and return the literal text "DevicePage_Empty_Text".
            return "DevicePage_Empty_Text";
        }
    }

    /// <summary>
    /// Ruft Speicherinformationen vom Gerät ab
    /// </summary>
    public async Task GetStorageInfoAsync(JDevice device)
    {
        // df /data is tried first, and the other paths are tried only if its output does not
        // parse.
        try
        {
            // Speicherinfo vom Gerät abrufen mit 'df' Befehl
            var dfOutput = await _RunShellCommandAsync("df /data", device);

            // Ermitteln der Speicherinfomationen aus der Ausgabe
            if (_SetStorageInfoFromOutput(dfOutput, device))
            {
                return;
            }

            // Versuche alternative Pfade wenn der Standard-Pfad nicht funktioniert
            var alternativePaths = new[] { "/sdcard", "/storage/emulated/0", "/mnt/sdcard" };

            // Paths are tried in order and the first output that parses stops the loop. If none
            // parses, DeviceInfoStorage keeps whatever value it had before.
            foreach (var path in alternativePaths)
            {
                // Befehl ausführen
                var altOutput = await _RunShellCommandAsync($"df {path}", device);

                // Prüfen ob die Ausgabe Infomationen enthält
                if (!_SetStorageInfoFromOutput(altOutput, device))
                {
                    continue;
                }

                break;
            }
        }
        catch (OperationCanceledException) {
            // Exception weiterleiten
            throw;
        }
        catch (AdbException) { }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "GetStorageInfoAsync");
        }
    }

    /// <summary>
    /// Parst die 'df' Ausgabe und setzt die Speicherinformationen
    /// </summary>
    private bool _SetStorageInfoFromOutput(string output, JDevice device)
    {
        try
        {
            // Ausgabe-Zeilen auflösen
            var lines = output.Split('\n');

            foreach (var line in lines)
            {
                // The df header line does not match this filter. The first matching line with at
                // least four fields wins, and the later lines are ignored.
                if (line.StartsWith("/") || line.Contains("/dev") || line.Contains("/data") || line.Contains("sda"))
                {
                    // Teile die Zeile bei Leerzeichen auf
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Sizes are taken as 1K blocks and multiplied by 1024. For "/dev/x 1000 400
                    // 600 40% /data" this gives Total 1024000, Used 409600 and Free 614400 bytes.
                    if (parts.Length >= 4)
                    {
                        // Extrahiere die relevanten Werte (diese könnten je nach System variieren)
                        // Typischerweise in KB
                        device.DeviceInfo.DeviceInfoStorage = new DeviceInfoStorage()
                        {
                            Total = long.Parse(parts[1]) * 1024, // Umrechnung in Bytes
                            Used = long.Parse(parts[2]) * 1024,
                            Free = long.Parse(parts[3]) * 1024
                        };

                        return true;
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            // A size with a unit suffix such as "5.8G" makes long.Parse throw, and a null
            // DeviceInfo throws too. Both end up here as false, so the caller moves on to the next
            // path.
            LoggerService.LogError(ex, "_SetStorageInfoFromOutput");
            return false;
        }
    }

    /// <summary>
    /// Screenshot vom Gerät abrufen
    /// </summary>
    public async Task GetScreenshotAsync(JDevice device)
    {
        try
        {
            // Erstelle einen eindeutigen temporären Dateinamen für den Screenshot
            var screenshotFilenameOnDevice = @"/sdcard/temp_screenshot_" + Guid.NewGuid().ToString() + ".png";

            // temporäre Verzeichnis im User-Pfad (Zugriffsberechtigung)
            var localTempDir = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                AssemblyUtility.ApplicationName, "temp"
            );

            var tempFilePath = System.IO.Path.Combine(
                localTempDir,
                $"temp_screenshot_" + Guid.NewGuid().ToString() + ".png"
            );

            // Creating an existing directory is a no-op, so this is safe on every call.
            await Task.Run(() => Directory.CreateDirectory(localTempDir));

            // Screenshot auf dem Gerät erstellen
            await _RunShellCommandAsync($"screencap -p {screenshotFilenameOnDevice}", device);

            // Screenshot als Datei vom Gerät abrufen
            await _PullScreenshotAsync(device, screenshotFilenameOnDevice, tempFilePath);

            // Ggf. Screenshot kommt aus dem Cache
            if (File.Exists(tempFilePath) || device.DeviceInfo.ScreenShot is null)
            {
                // This runs when the pulled file exists, or when no screenshot has been set yet.
                // If the file is absent, opening it throws inside UpdateImage, which logs the
                // error and leaves ScreenShot unchanged.
                await _LoadScreenshotAsync(device, tempFilePath);
            }

            // temporäre Datei auf dem Gerät löschen
            await _RunShellCommandAsync($"rm {screenshotFilenameOnDevice}", device);
        }
        catch (OperationCanceledException)
        {
            // Task wurde abgebrochen - Throw Exception weiterleiten
            throw;
        }
        catch (AdbException)
        {
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "GetScreenshotAsync");
        }
    }

    /// <summary>
    /// Überträgt die Screenshot-Datei vom Gerät in eine lokale Datei
    /// </summary>
    private async Task _PullScreenshotAsync(JDevice device, string remotePath, string localPath)
    {
        await Task.Run(() =>
        {
            // Pull is synchronous, so it runs on a pool thread. A new SyncService is opened for
            // each pull and disposed afterwards.
            using var syncService = new SyncService(_adbClient, device.DeviceData);

            using var fileStream = File.Create(localPath);

            syncService.Pull(remotePath, fileStream, null, false);
        });
    }

    /// <summary>
    /// Helper-Methode zum Abrufen des Screenshots
    /// </summary>
    private async Task _LoadScreenshotAsync(JDevice device, string localPath)
    {
        // Application.Current must exist, because the bitmap is built and assigned on its
        // dispatcher.
        void UpdateImage()
        {
            try
            {
                var image = new BitmapImage();
                using (var fs = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                using (var ms = new MemoryStream())
                {
                    // The file is copied into memory and decoded with OnLoad during EndInit. Both
                    // streams can then be closed, which frees the file for the delete below.
                    fs.CopyTo(ms);
                    ms.Position = 0;
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                    // Freezing makes the bitmap readable from threads other than the dispatcher
                    // thread.
                    image.Freeze(); // UI-Thread sicheren Zugriff erlauben
                }

                device.DeviceInfo.ScreenShot = image;
#pragma warning disable CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode vor dem Abschluss des Aufrufs fortgesetzt
                // The delete is not awaited and its errors are ignored, so a file that cannot be
                // deleted stays in the temp folder.
                Task.Run(() => {
                    try { File.Delete(localPath); } catch { }
                });
#pragma warning restore CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode vor dem Abschluss des Aufrufs fortgesetzt
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "GetScreenshotAsync - UpdateImage");
            }
        }

        // Sicherstellen, dass wir im UI-Thread sind
        await Application.Current.Dispatcher.InvokeAsync(UpdateImage);
    }

    /// <summary>
    /// Gerätewert gesichert formatieren
    /// </summary>
    private string _FormatDeviceProperty(string Value)
    {
        if (string.IsNullOrEmpty(Value))
        {
            return Value;
        }

        // Only the first character is upper-cased, using the current culture, so "samsung" becomes
        // "Samsung". Null or empty input is returned unchanged.
        return char.ToUpper(Value[0]) + Value.Substring(1);
    }

    /// <summary>
    /// Geräte-Marktname zuverlässig vom Modellnamen unterscheiden
    /// </summary>
    /// <param name="Marketname"></param>
    /// <param name="Model"></param>
    /// <returns></returns>
    private string _SmartDeviceValue(string Marketname, string Model)
    {
        // Whitespace-only counts as missing. If the two values are equal ignoring case, one is
        // shown. Otherwise "Phone X" and "AB-123" give "Phone X (AB-123)".
        try
        {
            // Normalize - Wenn einer der Werte Null oder Leer ist, dann gebe den anderen Wert zurück
            if (string.IsNullOrWhiteSpace(Marketname) && string.IsNullOrWhiteSpace(Model))
            {
                return LocService.GetString("Cleaner_Info_UNDEFINED_Value");
            }
            else if (string.IsNullOrWhiteSpace(Marketname))
            {
                return Model;
            }
            else if (string.IsNullOrWhiteSpace(Model))
            {
                return Marketname;
            }

            // Wenn beide Werte identisch sind, gib einen von beiden zurück
            return Marketname.Equals(Model, StringComparison.OrdinalIgnoreCase) ?
                Marketname :
                Marketname + " (" + Model + ")";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_SmartDeviceValue");

            return "ERROR";
        }
    }

    /// <summary>
    /// Android- und Build-Version zuverlässig erkennen
    /// </summary>
    /// <param name="AndroidVersion"></param>
    /// <param name="BuildNumber"></param>
    /// <returns></returns>
    private string _SmartAndroidVersion(string AndroidVersion, string BuildNumber)
    {
        // Only when both values are present and differ is the "Android " prefix added. For
        // example, "14" and "XYZ.1" give "Android 14 (XYZ.1)", while a lone value is returned
        // bare.
        try
        {
            // Normalize - Wenn einer der Werte Null oder Leer ist, dann gebe den anderen Wert zurück
            if (string.IsNullOrWhiteSpace(AndroidVersion) && string.IsNullOrWhiteSpace(BuildNumber))
            {
                return LocService.GetString("Cleaner_Info_UNDEFINED_Value");
            }
            else if (string.IsNullOrWhiteSpace(BuildNumber))
            {
                return AndroidVersion;
            }
            else if (string.IsNullOrWhiteSpace(AndroidVersion))
            {
                return BuildNumber;
            }

            // Wenn beide Werte nicht identisch sind, gebe beide zurück
            return AndroidVersion.Equals(BuildNumber, StringComparison.OrdinalIgnoreCase) ?
                AndroidVersion :
                "Android " + AndroidVersion + " (" + BuildNumber + ")";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_SmartAndroidVersion");

            return "ERROR";
        }
    }
}
