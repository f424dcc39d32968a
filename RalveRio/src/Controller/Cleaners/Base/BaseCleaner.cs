/*
 * Runs shell commands on an Android device over adb to inspect and delete files for a cleaning
 * feature, and leaves the search itself to subclasses through RunSearch. Each async helper builds
 * a command string with the path passed through ShellQuote, sends it with the device's AdbClient
 * into a ConsoleOutputReceiver, and then parses the text output. Permission lookup, file info and
 * deletion go through AsRoot, which tries su first and otherwise runs as the adb shell user.
 * Failures become empty, false, zero or null results: AdbException is swallowed silently, other
 * errors are logged, and cancellation is rethrown. Clear also advances a WPF progress bar on the
 * UI thread.
 */
using AdvancedSharpAdbClient.DeviceCommands;
using AdvancedSharpAdbClient.Exceptions;
using AdvancedSharpAdbClient.Receivers;
using RalveRio.Model.Garbage;
using RalriNia.Model.ComponentModel;
using Shared.Model.Garbage;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RalveRio.Controller.Cleaners.Base
{
    /// <summary>
    /// Subclasses implement RunSearch and use the protected helpers to probe paths, then call Clear
    /// on the items that the user keeps checked.
    /// </summary>
    public abstract class BaseCleaner
    {
        /// <summary>
        /// Supplies the AdbClient and the DeviceData that every shell call in this class targets.
        /// </summary>
        public readonly JDevice jDevice;
        /// <summary>
        /// Two storage roots that subclasses can search under; nothing in this class reads them.
        /// </summary>
        public readonly List<string> PathsToDeviceStorage =
            new List<string> { "/sdcard", "/storage/emulated/0" };

        public BaseCleaner(JDevice jDevice)
        {
            this.jDevice = jDevice;
        }

        // СОБЫТИЯ ИЗМЕНЕНИЯ
        public event EventHandler<string> CategoryChanged;
        /// <summary>
        /// Carries only the last path segment of the item, not its full path.
        /// </summary>
        public event EventHandler<string> CurrentItemChanged;

        protected virtual void OnCategoryChanged(string categoryName)
        {
            CategoryChanged?.Invoke(this, categoryName);
        }

        /// <summary>
        /// A path such as "/sdcard/DCIM/a.jpg" is raised as "a.jpg"; a path with no slash gives
        /// LastIndexOf -1, so the whole string is raised.
        /// </summary>
        protected virtual void OnCurrentItemChanged(string itemPath)
        {
            // Null or empty paths raise no event at all.
            if (string.IsNullOrEmpty(itemPath)) return;

            string cleanName = itemPath.Substring(itemPath.LastIndexOf('/') + 1);
            CurrentItemChanged?.Invoke(this, cleanName);
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' (close, escaped
        /// quote, reopen), so it's becomes 'it'\''s'. Null becomes '', an empty argument.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        // Through su on a rooted phone; where su is missing or refused, as the adb shell user
        // (as the other version, JalvoVan/src/ShellCommandBase.cs, ran every command).
        private static string AsRoot(string command) => $"su -c {ShellQuote(command)} 2>/dev/null || {command}";

        /// <summary>
        /// Returns the whole trimmed ls -ld line, not only the mode; CanUserDelete reads just its
        /// first ten characters.
        /// </summary>
        protected async Task<string> GetPermissionsAsync(string path, CancellationToken cancellationToken)
        {
            try
            {
                var receiver = new ConsoleOutputReceiver();
                string command = AsRoot("ls -ld " + ShellQuote(path));
                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                // Covers a token cancelled after the command has returned.
                cancellationToken.ThrowIfCancellationRequested();

                return receiver.ToString().Trim(); // drwxrwx---
            }
            catch (OperationCanceledException) { throw; }
            catch (AdbException) { return ""; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error getting permissions: " + path);
                return "";
            }
        }

        /// <summary>
        /// Expects a mode string in ls form at the start, where index 0 is the type and indexes 2,
        /// 5 and 8 are the owner, group and other write bits.
        /// </summary>
        protected bool CanUserDelete(string permissions)
        {
            // Anything shorter than the ten mode characters, including the "" that
            // GetPermissionsAsync returns on failure, counts as not deletable.
            if (string.IsNullOrWhiteSpace(permissions) || permissions.Length < 10)
                return false;

            // For "drwxrwx---" the owner and group bits are 'w', so the method returns true even
            // though others cannot write.
            bool isOwnerWriteable = permissions[2] == 'w';
            bool isOthersWriteable = permissions[8] == 'w';
            bool isGroupWriteable = permissions[5] == 'w';

            return isOwnerWriteable || isOthersWriteable || isGroupWriteable;
        }

        /// <summary>
        /// ls -d prints the path when it exists; otherwise its error is discarded and the echo
        /// prints "no".
        /// </summary>
        protected async Task<bool> IsDirectoryExistsAsync(string path, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var receiver = new ConsoleOutputReceiver();
                string command = $"ls -d {ShellQuote(path)} 2>/dev/null || echo 'no'";

                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                string result = receiver.ToString().Trim().ToLowerInvariant();

                // Only the exact output "no" means the path is missing; any other output,
                // including an empty one, counts as existing.
                return result != "no";
            }
            catch (OperationCanceledException) { throw; }
            catch (AdbException) { return false; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error checking directory existence: {path}");
                return false;
            }
        }

        /// <summary>
        /// Despite the name, it returns every entry that ls prints, joined onto the given path, for
        /// example "/sdcard" plus "Download" gives "/sdcard/Download".
        /// </summary>
        protected async Task<List<string>> ListDirectoriesAsync(string path, System.Threading.CancellationToken cancellationToken)
        {
            var directories = new List<string>();
            try
            {
                var receiver = new ConsoleOutputReceiver();
                string command = $"ls -1 {ShellQuote(path)} 2>/dev/null";

                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                string output = receiver.ToString();
                var lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines)
                {
                    // Skips a "total" header line and a ".." entry in case the device's ls prints
                    // them.
                    if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("total") && !line.Equals(".."))
                    {
                        // The path is joined as given, so a trailing slash on it gives a double
                        // slash in the result.
                        directories.Add(path + "/" + line.Trim());
                    }
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (AdbException) { return directories; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error listing directories: " + path);
            }
            return directories;
        }

        /// <summary>
        /// ls -A lists hidden entries but not . and .., so a folder holding only dotfiles is still
        /// reported as not empty.
        /// </summary>
        protected async Task<bool> IsDirectoryEmptyAsync(string path, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var receiver = new ConsoleOutputReceiver();
                string command = $"ls -A {ShellQuote(path)} 2>/dev/null";

                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                string result = receiver.ToString();

                // Errors from ls are discarded, so a missing path also gives empty output and
                // returns true.
                return string.IsNullOrWhiteSpace(result);
            }
            catch (AdbException) { return false; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error checking if directory is empty: {path}");
                return false;
            }
        }

        /// <summary>
        /// The result is in kilobytes, not bytes.
        /// </summary>
        protected async Task<long> CalculateExactDirectorySize(string path, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var receiver = new ConsoleOutputReceiver();
                // du prints one line per directory beneath the path, with the total last.
                string command = $"du -k {ShellQuote(path)} | awk '{{print $1}}'";

                // Выполняем команду
                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                string result = receiver.ToString().Trim();

                // The parse succeeds only when du printed a single line, for example for a file or
                // a folder with no subfolders; output such as "12\n40" fails and falls through to
                // the find sum.
                if (long.TryParse(result, out long kbSize))
                    return kbSize; // Возвращаем реальные килобайты (без умножения)

                // Если du не сработал, пробуем find с рассчетом блоков
                receiver = new ConsoleOutputReceiver();
                // Sums du -k over every regular file; if the folder has no files, awk prints an
                // empty line and the method returns 0.
                command = $"find {ShellQuote(path)} -type f -exec du -k {{}} + 2>/dev/null | awk '{{sum += $1}} END {{print sum}}' || echo 0";

                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                result = receiver.ToString().Trim();
                // Any output that still cannot be parsed is reported as zero size.
                return long.TryParse(result, out kbSize) ? kbSize : 0;
            }
            catch (OperationCanceledException) { throw; }
            catch (AdbException) { return 0; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error calculating exact directory size: {path}");
                return 0;
            }
        }

        /// <summary>
        /// isChecked is copied into the result, so callers decide whether the item starts selected
        /// in the list.
        /// </summary>
        protected async Task<GarbageFile> GetFileInfoAsync(string path, System.Threading.CancellationToken cancellationToken, bool isChecked = true)
        {
            try
            {
                // Используем ls -ld для получения полной информации
                var receiver = new ConsoleOutputReceiver();
                string command = AsRoot("ls -ld " + ShellQuote(path));

                await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                string result = receiver.ToString().Trim();
                // Output that is not a listing line, such as an ls error, ends up as a null result
                // from the parser.
                return ParseLsOutput(result, path, isChecked);
            }
            catch (OperationCanceledException) { throw; }
            catch (AdbException) { return null; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error getting file info: " + path);
                return null;
            }
        }

        /// <summary>
        /// Assumes the long-listing layout: mode, link count, owner, group, size; the name is taken
        /// from the path argument, not from the output.
        /// </summary>
        protected GarbageFile ParseLsOutput(string lsOutput, string path, bool isChecked)
        {
            string[] parts = lsOutput.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // With fewer than five tokens there is no size column to read, so no item is built.
            if (parts.Length < 5)
                return null;

            try
            {
                string permissions = parts[0];
                bool isDirectory = permissions[0] == 'd';
                // For "drwxrwx--x 3 root sdcard_rw 3488 ..." this reads 3488 bytes; an error line
                // such as "ls: /x: No such file or directory" has "file" at this position, so
                // Parse throws and the catch returns null.
                long size = long.Parse(parts[4]);

                return new GarbageFile
                {
                    TitleName = Path.GetFileName(path),
                    Path = path,
                    TotalSize = size,
                    IsDirectory = isDirectory,
                    Permissions = permissions,
                    IsChecked = isChecked,
                    Icon = new MenuIcon { Name = "GarbageFile", Width = 18, Height = 24 }
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns true once the delete command has been sent, without reading its output, so a
        /// refused delete is still counted as done.
        /// </summary>
        public async Task<bool> Clear(GarbageFile garbageFile,
                                      GarbageResult garbageResult,
                                      CancellationToken cancellationToken)
        {
            try
            {
                // A missing item or a blank path is rejected before any rm is built, so an empty
                // path never reaches the shell.
                if (garbageFile == null || string.IsNullOrWhiteSpace(garbageFile.Path))
                    return false;

                if (garbageFile.IsDirectory)
                {
                    var receiver = new ConsoleOutputReceiver();
                    string command = AsRoot("rm -rf " + ShellQuote(garbageFile.Path));

                    await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                    // The progress bar is a WPF control, so it is updated through the dispatcher
                    // on the UI thread; the step is countOnePercent times the item count, for
                    // example 0.5 times 4 adds 2.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        garbageResult.progressBar.Value += garbageResult.countOnePercent * garbageFile.CountIsCheckedOrNullItems;
                    });

                    // The folder branch differs from the file branch only in using rm -rf instead
                    // of rm -f.
                    return true;
                }
                else
                {
                    var receiver = new ConsoleOutputReceiver();
                    string command = AsRoot("rm -f " + ShellQuote(garbageFile.Path));

                    await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, command, receiver, cancellationToken);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        garbageResult.progressBar.Value += garbageResult.countOnePercent * garbageFile.CountIsCheckedOrNullItems;
                    });

                    return true;
                }
            }
            catch (AdbException) { return false; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error clearing item: {garbageFile?.Path}");
                return false;
            }
        }

        /// <summary>
        /// Each subclass builds its own group of garbage items and should pass the token on to the
        /// helpers so that cancellation reaches them.
        /// </summary>
        public abstract Task<GarbageGroup> RunSearch(CancellationToken cancellationToken);
    }
}
