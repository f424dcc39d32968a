/*
 * Runs single-command adb shell operations against the device in Context and turns their text
 * output into sizes, path lists, flags or FileEntry objects. Each helper quotes the path, sends
 * one command through Context.AdbClient into a fresh ConsoleOutputReceiver, checks for
 * cancellation and parses the captured text. Subclasses implement GetDeviceStatusAsync on top of
 * these helpers and report progress through StatusChanged and NameReported. Every command-running
 * helper rethrows OperationCanceledException, returns a fallback value on AdbException, and logs
 * any other exception before returning the same fallback.
 */
using AdvancedSharpAdbClient.DeviceCommands;
using AdvancedSharpAdbClient.Exceptions;
using AdvancedSharpAdbClient.Receivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalriNia_UI_Core.Model.ComponentModel;
using Shared.Services;

public abstract class ShellCommandBase
{
	public event EventHandler<string> StatusChanged;
	public event EventHandler<string> NameReported;
	protected virtual void OnStatusChanged(string progress)
	{
		StatusChanged?.Invoke(this, progress);

	}
	/// <summary>
	/// Raises only the text after the last '/', so "/storage/emulated/0/Download" reports
	/// "Download". A string with no '/' gives LastIndexOf -1, and the whole string is kept. Null or
	/// empty input raises nothing.
	/// </summary>
	protected virtual void OnNameReported(string operation)
	{
        if (string.IsNullOrEmpty(operation))
            return;
        string text = operation.Substring(operation.LastIndexOf("/") + 1);
		NameReported?.Invoke(this, text);
    }
    public readonly DeviceViewModel Context;
    public abstract Task<AppGroup> GetDeviceStatusAsync(CancellationToken cancellationToken);
	public readonly List<string> CommandPrefixes = ["/", "/storage/"];
	public ShellCommandBase(DeviceViewModel Device)
	{
		this.Context=Device;
	}

    /// <summary>
    /// Wraps the value in single quotes and turns each embedded quote into '\'' (close, escaped
    /// quote, reopen), so the shell sees one literal word. For example, it's becomes 'it'\''s', and
    /// null becomes ''.
    /// </summary>
    private static string QuoteShellArgument(string? value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }

	
	/// <summary>
	/// Runs du -h with depth 0 and then echo Complete. The returned text is the human-readable size
	/// line followed by a "Complete" line, which callers must handle themselves. Null means the
	/// command failed.
	/// </summary>
	protected async Task<string?> ReadShellOutputAsync(string path, CancellationToken cancellationToken)
	{
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
               .ExecuteShellCommandAsync(Context.DeviceData,$"du -h {QuoteShellArgument(path)} -d 0; echo Complete", Receiver,cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            return Receiver.ToString().Trim();
        }
        catch (OperationCanceledException) { throw; }
        catch (AdbException)
        {
            return null;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed To Get Folder Size :" + path);
            return null;
        }
    }
    /// <summary>
    /// Reads the write flags of an ls-style mode string at indexes 2, 5 and 8 (owner, group,
    /// other). For example, "drwxr-xr-x" is true through the owner bit, and "dr-xr-xr-x" is false.
    /// Strings shorter than 10 characters are false.
    /// </summary>
    protected bool MatchesEntryMarker(string permissions)
    {
        if (string.IsNullOrWhiteSpace(permissions) || permissions.Length < 10)
            return false;
        bool ownerWritable = permissions[2] == 'w';
        bool groupWritable = permissions[5] == 'w';
        bool otherWritable = permissions[8] == 'w';
        return ownerWritable | groupWritable | otherWritable;
    }
    protected async Task<bool> ContainsTextAsync(string? Path, CancellationToken cancellationToken)
	{
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
.ExecuteShellCommandAsync(Context.DeviceData,$"ls -d {QuoteShellArgument(Path)}/*", Receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            return Receiver.ToString().Trim().ToLowerInvariant().Contains("no such file or");
        }
        catch (OperationCanceledException) { throw; }
        catch (AdbException)
        {
            return false;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed To Check Path :" + Path);
            return false;
        }
    }
    /// <summary>
    /// Produces one trimmed full path per child of the directory. Lines starting with "total" and
    /// the "Complete" marker echoed after ls are discarded.
    /// </summary>
    protected async Task<List<string>> ReadLinesAsync(string? Path, CancellationToken cancellationToken)
	{
        List<string> data = new();
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            var command = $"ls -d {QuoteShellArgument(Path)}/*; echo Complete";
            await Context.AdbClient
                 .ExecuteShellCommandAsync(Context.DeviceData, command, Receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // Splitting on both CR and LF with empty entries removed copes with \r\n line endings
            // without leaving blank items.
            var dirs = Receiver.ToString().Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < dirs.Length; i++)
            {
                string? dir = dirs[i];
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    if (!dir.StartsWith("total"))
                        if (!dir.Equals("Complete"))
                            data.Add(dir.Trim());
                }
            }
            Receiver = null;
        }
        catch (OperationCanceledException) { throw; }
        catch (AdbException)
        {
            return data;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed To List Directories :" + Path);
        }
        return data;
    }
    /// <summary>
    /// The stat format yields "mode links owner size name", for example "-rw-rw---- 1 u0_a1 4096
    /// /sdcard/a.txt", which ParseEntry then splits into columns.
    /// </summary>
    protected async Task<FileEntry?> GetEntryAsync(string path, CancellationToken cancellationToken, bool isChecked = true)
    {
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
                .ExecuteShellCommandAsync(Context.DeviceData, $"stat -c \"%A %h %U %s %n\" {QuoteShellArgument(path)}", Receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            string raw = Receiver.ToString().Trim();
            return ParseEntry(raw, path, isChecked);
        }
        catch (OperationCanceledException) { throw; }
        catch (AdbException)
        {
            return null;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed To Get Entry :" + path);
            return null;
        }
    }
    /// <summary>
    /// Splits on spaces, reads the mode from column 0, the size from column 3 and the title from
    /// column 4. The returned entry keeps the requested path rather than the path printed by stat.
    /// An unparsable size or an absent fifth column returns null.
    /// </summary>
    protected FileEntry? ParseEntry(string rawId, string path, bool isChecked)
    {
		var rawid=rawId;
        // Split the raw string by spaces
        string[] parts = rawid.Split([' '], StringSplitOptions.RemoveEmptyEntries);

        // Ensure we have enough parts to parse the permissions, size, and full path
        if (parts.Length < 4)
            return null;

        // Extract the permissions (first column)
        string permissions = parts[0];
        // Only a leading 'd' marks a directory, so a symlink ('l') is treated as a file.
        bool isDirectory = permissions[0] == 'd';
        // Extract the size (fourth column)
        try
		{
            long size = long.Parse(parts[3]);
            // Extract the full path (fifth column)
            return new()
            {

                TitleName = System.IO.Path.GetFileName(parts[4]),
                Path = path,
                TotalSize = size,
                IsDirectory = isDirectory,
                Permissions = permissions,
                IsChecked = isChecked,
                Icon = new(){
                    Name = "file",
                    Width = 1,
                    Height = 0
                }
            };
        }
        catch { return null; }
    }
    /// <summary>
    /// A file is removed directly with rm -rf. For a directory, the command cds into it and runs rm
    /// -rf *, which clears its non-hidden contents but keeps the folder itself; the &amp;&amp;
    /// skips rm if cd fails. Success is reported without inspecting the command output.
    /// </summary>
    public async Task<bool> DeleteEntryAsync(FileEntry dirItem, CleanupProgress model, CancellationToken cancellationToken)
    {
        try
        {
            if (dirItem == null || string.IsNullOrWhiteSpace(dirItem.Path))
                return false;
            if (!dirItem.IsDirectory)
            {
                var Receiver = new ConsoleOutputReceiver();
                await Context.AdbClient
        .ExecuteShellCommandAsync(Context.DeviceData, $"rm -rf  {QuoteShellArgument(dirItem.Path)}", Receiver, cancellationToken);
                // The progress value is changed through the WPF dispatcher so the update runs on
                // the UI thread. For example, Additionvalue 0.5 with 4 counted items advances it
                // by 2.
                System.Windows.Application.Current.Dispatcher.Invoke(() => model.Model.Value += model.Additionvalue * (dirItem.CountIsCheckedOrNullItems));
                return true;
            }
            {
                var Receiver = new ConsoleOutputReceiver();
                await Context.AdbClient
        .ExecuteShellCommandAsync(Context.DeviceData, $"cd {QuoteShellArgument(dirItem.Path)} && rm -rf *", Receiver, cancellationToken);
                System.Windows.Application.Current.Dispatcher.Invoke(() => model.Model.Value += model.Additionvalue * (dirItem.CountIsCheckedOrNullItems));
                return true;
            }
        }
        catch (AdbException) { return false; }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Shared.Services.LoggerService.LogError(ex, "Clean Directory or File :" + dirItem?.Path);
            return false;

        }
    }
    /// <summary>
    /// ls -A also lists hidden entries but omits . and .., so blank output means the directory
    /// holds nothing. Any failure also returns true, so an unreadable path counts as empty.
    /// </summary>
    protected async Task<bool> IsOutputEmptyAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
          .ExecuteShellCommandAsync(Context.DeviceData, $"ls -A  {QuoteShellArgument(path)}", Receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            return string.IsNullOrWhiteSpace(Receiver.ToString());
        }
        catch (AdbException) { return true; }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"Failed to Check if {path} is empty");
            return true;
        }

    }
    /// <summary>
    /// stat prints an expression such as "16*512" (allocated blocks times block size), bc evaluates
    /// it to 8192, and tr strips line endings so the text parses as a long.
    /// </summary>
    protected async Task<long> GetSizeAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            var Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
         .ExecuteShellCommandAsync(Context.DeviceData,
         $"stat -c\"%b*%B\" {QuoteShellArgument(path)} | bc | tr -d '\r' | tr -d '\n' ", Receiver,cancellationToken );
            cancellationToken.ThrowIfCancellationRequested();
            if (long.TryParse(Receiver.ToString().Trim(), out long result))
                return result;
            // When the first result does not parse, this retries with stat -f, whose %b and %S
            // describe the filesystem holding the path rather than the path itself. If that also
            // fails, the method returns 0.
            Receiver = new ConsoleOutputReceiver();
            await Context.AdbClient
                .ExecuteShellCommandAsync(Context.DeviceData,
                $"stat -f -c \"%b*%S\" {QuoteShellArgument(path)} | bc | tr -d '\r' | tr -d '\n' ", Receiver, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            return long.TryParse(Receiver.ToString().Trim(), out result) ? result : 0;
        }
        catch (OperationCanceledException) { throw; }
        catch(AdvancedSharpAdbClient.Exceptions.AdbException)
        {
            return 0;
        }
        catch (Exception ex)
        {
            Shared.Services.LoggerService.LogError(ex, "Failed To GetFolder Size:" + path);
            return 0;
        }
    }
}
