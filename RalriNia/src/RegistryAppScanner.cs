/*
 * Lists installed programs from the registry Uninstall keys, turns each subkey into an
 * InstalledAppEntity, and can launch an entry's uninstall command. GetUninstallRootKeys supplies
 * the open roots, and GetInstalledApps opens every subkey under them before building an entity
 * from each. Private helpers each read one value (size, date, flags, product code) from a key,
 * with their own fallback when that value is missing or unreadable. For Windows Installer entries,
 * missing MsiExec commands are built from the product GUID. Executables in the install folder can
 * be ranked by how closely their names match the display name, and cancellation is polled through
 * CancellationManager during the scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared;
using Shared.Extensions;
using Shared.Model.Uninstaller;
using Shared.Services;
using Shared.Utilities;

public partial class RegistryAppScanner : IInstalledAppService
{
    private readonly EnvironmentProbe _environmentProbe;
    private readonly WindowsSystemHelper _systemHelper;
    /// <summary>
    /// Both paths are opened under HKLM and under HKCU.
    /// </summary>
    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string Wow6432UninstallKeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// Holds a subkey opened during the first enumeration pass; the key stays open until the second
    /// pass disposes it, and KeyName is captured from subKey.Name at that point.
    /// </summary>
    private class PendingRegistryEntry
    {
        public string KeyName;
        public RegistryKey Key;
        public bool IsWow6432Node;
    }

    public RegistryAppScanner()
    {
        _environmentProbe = new EnvironmentProbe();
        _systemHelper = new WindowsSystemHelper();
    }

    public async Task UninstallAppAsync(InstalledAppEntity app, Action<InstalledAppEntity> onUninstalled, CancellationToken cancellationToken)
    {
        // A null app, or one whose UninstallPossible is false or null, returns without launching
        // anything.
        if (app?.UninstallPossible != true)
            return;

        try
        {
            var command = SharedWindowsUtility.SeparateArgsFromCommand(app.UninstallString);
            var startInfo = command.ToProcessStartInfo();
            // No output is redirected and no window is created; EnableRaisingEvents must be true
            // or the Exited handler below never fires.
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = startInfo.FileName,
                    Arguments = startInfo.Arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };

            // Non-Windows-Installer uninstallers are started and not awaited, so onUninstalled is
            // never invoked for them; disposing the Process object at the end of the method does
            // not stop the launched program.
            if (app.UninstallerKind != UninstallerType.Msiexec)
            {
                process.Start();
            }
            else
            {
                // The completion source turns the Exited event into an awaitable exit code.
                var exitCompletion = new TaskCompletionSource<int>();

                void OnProcessExited(object sender, EventArgs args)
                {
                    exitCompletion.TrySetResult(process.ExitCode);
                    process.Dispose();
                }

                process.Exited += OnProcessExited;
                process.Start();
                // Cancelling the token cancels the awaited task, which raises an
                // OperationCanceledException that the empty catch below swallows, leaving the
                // uninstaller running.
                using var registration = cancellationToken.Register(() => exitCompletion.TrySetCanceled());
                var exitCode = await exitCompletion.Task;
                // Success is reported only when msiexec exits with 0 and the entry's registry key
                // has disappeared, so a zero exit that leaves the key in place does not count.
                if (exitCode == 0 && !_environmentProbe.RegistryKeyExists(app.RegeditFullPath))
                    onUninstalled?.Invoke(app);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Access failures and Win32 launch failures propagate to the caller, unlike other
            // errors, which are only logged.
            throw;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            throw;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "UninstallAppService.UninstallApplication: 提权卸载应用失败");
        }
    }

    public List<InstalledAppEntity> GetInstalledApps()
    {
        var apps = new List<InstalledAppEntity>();
        try
        {
            // Two passes: all subkeys are opened while their root is still open, since each root
            // is disposed at the end of its using block, then each pending key is turned into an
            // entity and disposed.
            var pending = new List<PendingRegistryEntry>();
            foreach (var root in GetUninstallRootKeys())
                using (var rootKey = root.Key)
                {
                    var subKeyNames = rootKey.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        // Cancellation during the first pass discards everything and returns an
                        // empty list.
                        if (CancellationManager.IsCancellationRequested()) return new List<InstalledAppEntity>(); // Cancellation check
                        var subKey = _environmentProbe.OpenSubKey(rootKey, subKeyName, false);
                        // The flag stored here is the root's pair value: true for the plain
                        // Uninstall path in a 64-bit process, false for the Wow6432Node paths and
                        // for both roots in a 32-bit process.
                        if (subKey != null) pending.Add(new PendingRegistryEntry { KeyName = subKey.Name, Key = subKey, IsWow6432Node = root.Value });
                    }
                }

            foreach (var entry in pending)
                using (var key = entry.Key)
                {
                    // Cancellation during the second pass stops early but returns the entities
                    // built so far.
                    if (CancellationManager.IsCancellationRequested()) break; // Cancellation check
                    var app = CreateAppEntity(key, entry.KeyName, entry.IsWow6432Node);
                    // Entries for which CreateAppEntity returns null are skipped.
                    if (app != null) apps.Add(app);
                }

            return apps;
        }
        catch (SecurityException)
        {
            // Permission failures anywhere in the scan yield an empty list rather than a partial
            // one.
            return new List<InstalledAppEntity>();
        }
        catch (UnauthorizedAccessException)
        {
            return new List<InstalledAppEntity>();
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_JD._bO: 获取已安装应用证书失败");
            return new List<InstalledAppEntity>();
        }
    }

    public string CleanDisplayName(string displayName)
    {
        // Removes both casings of the "remove only" marker and the clean.vbs path under the temp
        // folder name, replaces "setup.exe" with "missing_file", then trims; a null input returns
        // null.
        return displayName?.Replace(" (remove only)", "").Replace("setup.exe", "missing_file")
            .Replace("(Remove Only)", "").Replace(@$"{ConstantString.TempFolderName}\clean.vbs", "")
            .Trim();
    }

    private long GetEstimatedSize(RegistryKey key)
    {
        try
        {
            // The stored value is multiplied by 1024, treating it as kilobytes: 2048 becomes
            // 2,097,152 bytes, and a missing value gives 0.
            var size = Convert.ToInt64(key.GetValue("EstimatedSize", 0)) * 1024;
            return size;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_JD._Fp: 从注册表获取已使用磁盘空间失败");
            return 0;
        }
    }

    private string GetBundleCachePathOrInstallLocation(RegistryKey key)
    {
        // BundleCachePath is preferred; InstallLocation is used only when it is null.
        return GetStringValue(key, "BundleCachePath") ?? GetInstallLocation(key);
    }

    private string GetInstallLocation(RegistryKey key)
    {
        return GetStringValue(key, "InstallLocation");
    }

    private DateTime GetInstallDate(RegistryKey key)
    {
        try
        {
            var date = RegistryKeyExtensions.GetStringSafe(key, "InstallDate");
            // Only an 8-character string is parsed, first as yyyyMMdd; anything else, including
            // null, gives DateTime.MinValue, which FillInstallationDateFallback treats as unset.
            if (date != null && date.Length == 8)
                try
                {
                    return new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), int.Parse(date.Substring(6, 2)));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // 可能是日期时间的另一种表现形式：yyyyddMM
                    try
                    {
                        // When the middle or last pair is out of range, for example a middle pair
                        // of 13 to 31, the string is retried as yyyyddMM by swapping those two
                        // pairs; if that also fails, the method falls through to MinValue.
                        return new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(6, 2)),
                            int.Parse(date.Substring(4, 2)));
                    }
                    catch (SystemException)
                    {
                        // ignored
                    }
                }
                catch (FormatException)
                {
                    // ignored
                }
                catch (ArgumentException)
                {
                    // ignored
                }

            return DateTime.MinValue;
        }
        catch (Exception)
        {
            return DateTime.MinValue;
        }
    }

    private void ApplyWindowsInstallerCommands(InstalledAppEntity app)
    {
        try
        {
            // Only Windows Installer entries are touched, and only empty fields are filled, so
            // commands read from the registry are kept.
            if (app.UninstallerKind == UninstallerType.Msiexec)
            {
                if (string.IsNullOrEmpty(app.UninstallString))
                    app.UninstallString = BuildMsiExecCommand(app.BundleProviderKey, UninstallAction.Uninstall);
                if (string.IsNullOrEmpty(app.QuietUninstallString))
                    app.QuietUninstallString = BuildMsiExecCommand(app.BundleProviderKey, UninstallAction.QuietUninstall);
                if (string.IsNullOrEmpty(app.ModifyPath))
                    app.ModifyPath = BuildMsiExecCommand(app.BundleProviderKey, UninstallAction.InstallModify);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_JD._Ch: 启用Windows Installer辅助功能失败");
        }
    }

    public enum UninstallAction
    {
        InstallModify,
        Uninstall,
        QuietUninstall
    }

    private string BuildMsiExecCommand(Guid productCode, UninstallAction action)
    {
        // Guid.Empty means no product code was found, so no command is built.
        if (productCode == Guid.Empty) return string.Empty;
        switch (action)
        {
            case UninstallAction.InstallModify:
                // The B format wraps the GUID in braces, giving strings of the form MsiExec.exe
                // /X{GUID}; /I opens install or modify, /X uninstalls, and /qn adds no user
                // interface.
                return string.Format("MsiExec.exe /I{0:B}", productCode);
            case UninstallAction.QuietUninstall:
                return string.Format("MsiExec.exe /qn /X{0:B}", productCode);
            case UninstallAction.Uninstall:
                return string.Format("MsiExec.exe /X{0:B}", productCode);
        }

        // Reached only for a value outside the three enum members.
        return "";
    }

    private void FillInstallationDateFallback(InstalledAppEntity app)
    {
        try
        {
            // Runs only when registry parsing left the date unset; the uninstaller file's creation
            // time is tried first, then the install folder's.
            if (app.InstallationDate != DateTime.MinValue) return;
            if (File.Exists(app.UninstallerFullFilename))
                app.InstallationDate = File.GetCreationTime(app.UninstallerFullFilename);
            else if (Directory.Exists(app.InstallLocation))
                app.InstallationDate = Directory.GetCreationTime(app.InstallLocation);
        }
        catch
        {
            // Any failure, for example from an invalid path, resets the date to MinValue.
            app.InstallationDate = DateTime.MinValue;
        }
    }

    public string ExtractExecutableName(string uninstallString)
    {
        try
        {
            // Null or empty input returns an empty string; otherwise only the executable part of
            // the parsed command is returned, without its arguments.
            if (!string.IsNullOrEmpty(uninstallString))
            {
                var command = SharedWindowsUtility.SeparateArgsFromCommand(uninstallString);
                return command.FileName;
            }

            return "";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_JD._2P(UninstallString): 获取已清理程序卸载路径失败");
            return MediaTypeNames.Text.Plain;
        }
    }

    private Guid GetBundleProviderKey(RegistryKey key)
    {
        try
        {
            var uninstallString = RegistryKeyExtensions.GetStringSafe(key, "UninstallString");
            // The product code is searched for in order: the UninstallString, the key's own name,
            // then the bundle cache path or install location; the result is Guid.Empty if none
            // yields one or reading throws.
            if (_environmentProbe.TryParseUninstallStringGuid(uninstallString, out var productCode)) return productCode;
            if (_environmentProbe.TryExtractGuid(key.GetKeyName(), out productCode)) return productCode;
            var path = GetBundleCachePathOrInstallLocation(key);
            return _environmentProbe.TryExtractGuid(path, out productCode) ? productCode : Guid.Empty;
        }
        catch (Exception)
        {
            return Guid.Empty;
        }
    }

    private bool GetNoModify(RegistryKey key)
    {
        try
        {
            // Any positive value counts as set; a missing value defaults to 0, so false.
            return Convert.ToInt32(key.GetValue("NoModify", 0)) > 0;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "_JD._ze: 获取应用NoModify标记出错,临时设置无此标记");
            return false;
        }
    }

    private bool GetNoRemove(RegistryKey key)
    {
        try
        {
            return Convert.ToInt32(key.GetValue("NoRemove", 0)) > 0;
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "_JD._AG: 获取应用NoRemove标记出错,临时设置无此标记");
            return false;
        }
    }

    private IEnumerable<KeyValuePair<RegistryKey, bool>> GetUninstallRootKeys()
    {
        var keys = new List<KeyValuePair<RegistryKey, bool>>();
        var localMachine = Registry.LocalMachine;
        var currentUser = Registry.CurrentUser;

        // A 64-bit process reads both the plain and the Wow6432Node paths under HKLM and HKCU,
        // while a 32-bit process reads only the plain Uninstall path.
        if (_systemHelper.Is64BitProcess)
        {
            // 64位系统：读取所有四个键
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(localMachine, UninstallKeyPath, false), true));
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(currentUser, UninstallKeyPath, false), true));
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(localMachine, Wow6432UninstallKeyPath, false), false));
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(currentUser, Wow6432UninstallKeyPath, false), false));
        }
        else
        {
            // 32位系统：只读取两个键
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(localMachine, UninstallKeyPath, false), false));
            keys.Add(new KeyValuePair<RegistryKey, bool>(
                _environmentProbe.OpenSubKey(currentUser, UninstallKeyPath, false), false));
        }

        // Roots that could not be opened come back as null and are dropped here, so callers never
        // receive a null key.
        return keys.Where(pair => pair.Key != null);
    }

    private UninstallerType GetUninstallerType(RegistryKey key)
    {
        try
        {
            // A positive WindowsInstaller value marks an MSI-managed entry; everything else,
            // including read errors, is treated as a plain uninstaller.
            if (Convert.ToInt32(key.GetValue("WindowsInstaller", 0)) > 0)
                return UninstallerType.Msiexec;
            return UninstallerType.Uninstaller;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_JD._FM: 无WindowsInstaller");
            return UninstallerType.Uninstaller;
        }
    }

    /// <summary>
    /// Read-only holder for the three collections passed to its constructor; LoadSortedExecutables
    /// reads only Files.
    /// </summary>
    internal sealed class FileSystemSnapshot
    {
        private readonly ICollection<DirectoryInfo> _directories;
        private readonly ICollection<FileInfo> _files;
        private readonly ICollection<DirectoryInfo> _subdirectories;

        public FileSystemSnapshot(ICollection<FileInfo> files, ICollection<DirectoryInfo> directories, ICollection<DirectoryInfo> subdirectories)
        {
            _subdirectories = subdirectories;
            _files = files;
            _directories = directories;
        }

        public ICollection<DirectoryInfo> Directories => _directories;

        public ICollection<FileInfo> Files => _files;

        public ICollection<DirectoryInfo> Subdirectories => _subdirectories;
    }

    public void LoadSortedExecutables(InstalledAppEntity app)
    {
        // Nothing happens when the install folder is missing, leaving SortedExecutables as it was.
        if (!Directory.Exists(app.InstallLocation)) return;
        var displayName = app.DisplayNameTrimmed;
        try
        {
            var snapshot = ScanDirectory(new DirectoryInfo(app.InstallLocation));
            // SortExecutables is lazy, so ToArray forces the scoring inside this try; ordering is
            // ascending, with the closest name matches first.
            app.SortedExecutables = SortExecutables(snapshot.Files, displayName).Select(file => file.FullName).ToArray();
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (Exception ex)
        {
            // Only unexpected errors reset the list to empty; IO and access errors leave any
            // earlier value untouched.
            app.SortedExecutables = Array.Empty<string>();
            LoggerService.LogError(ex, "_JD._kp: 寻找最大可能启动器失败");
        }
    }

    private IEnumerable<FileInfo> SortExecutables(IEnumerable<FileInfo> files, string displayName)
    {
        // Both checks are culture-aware and ignore case.
        var isUninstaller = displayName.Contains("uninst", StringComparison.CurrentCultureIgnoreCase);
        var isUpdater = displayName.Contains("update", StringComparison.CurrentCultureIgnoreCase);

        int ComputeFileBonus(FileInfo file)
        {
            // Only a file named uninstall.exe gets a penalty: 6, doubled when the display name
            // contains "uninst" and doubled again for "update", so up to 24, which pushes it later
            // in the ascending order.
            return (!string.IsNullOrEmpty(file.Name) &&
                    string.Equals(file.Name, "uninstall.exe",
                        StringComparison.OrdinalIgnoreCase)
                ? 6
                : 0) * (!isUninstaller ? 1 : 2) * (!isUpdater ? 1 : 2);
        }

        // Each file's bonus is computed once and paired with the file, then added to its
        // name-match score, which uses a look-ahead of 5.
        return files.Select(file => new PairRecord<FileInfo, int>(file, ComputeFileBonus(file)))
            .OrderBy(pair => ComputeMatchScore(pair.First.Name, displayName, 5) + pair.Second)
            .Select(pair => pair.First);
    }

    /// <summary>
    /// Returns a distance where 0 means identical and larger means less alike: the longer length
    /// minus the characters matched in aligned runs. For "abc" against "abd", the run of 2 gives 3
    /// - 2 = 1.
    /// </summary>
    public int ComputeMatchScore(string first, string second, int maxOffset)
    {
        var firstLength = first?.Length ?? 0;
        var secondLength = second?.Length ?? 0;
        // If either string is null or empty, the result is the other string's length.
        if (firstLength == 0) return secondLength;
        if (secondLength == 0) return firstLength;
        var firstIndex = 0;
        var secondIndex = 0;
        var matched = 0;
        var run = 0;
        for (; firstIndex < firstLength && secondIndex < secondLength; firstIndex++, secondIndex++)
        {
            if (first[firstIndex] == second[secondIndex])
            {
                run++;
                continue;
            }

            // On a mismatch, the current run is banked and both indices are realigned to the
            // larger one before looking ahead.
            matched += run;
            run = 0;
            if (firstIndex != secondIndex) firstIndex = secondIndex = Math.Max(firstIndex, secondIndex);
            int offset;
            // Looks up to maxOffset characters ahead in either string for the other string's
            // current character, then shifts the indices so the loop's increment lands on the
            // match, skipping the inserted characters.
            for (offset = 0; offset < maxOffset && firstIndex + offset < firstLength && secondIndex + offset < secondLength; offset++)
            {
                if (firstIndex + offset < firstLength && first[firstIndex + offset] == second[secondIndex])
                {
                    // A match ahead in first: for "xabc" against "abc", offset 1 finds 'a',
                    // secondIndex becomes -1, and the increment resumes at 1 and 0, so three
                    // characters match and the result is 4 - 3 = 1.
                    firstIndex += offset - 1;
                    secondIndex--;
                    break;
                }

                // Mirror case: the current character of first appears ahead in second.
                if (secondIndex + offset >= secondLength || first[firstIndex] != second[secondIndex + offset]) continue;
                firstIndex -= 1;
                secondIndex += offset - 1;
                break;
            }
        }

        // The run still open when either string ends is added before the distance is computed.
        matched += run;
        return Math.Max(firstLength, secondLength) - matched;
    }
}
