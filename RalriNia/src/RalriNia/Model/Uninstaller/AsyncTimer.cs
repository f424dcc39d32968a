using RalriNia.Controller.Extensions;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RalriNia.Model.Uninstaller;

//https://stackoverflow.com/questions/22227558/non-blocking-timer/22227972#22227972
public class AsyncTimer
{
    /// <summary>
    /// Non-null while running; Start refuses a second run until Stop clears it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private readonly Func<Task> _callback;
    private readonly TimeSpan _interval;

    /// <summary>
    /// The interval goes straight to Task.Delay: -1 ms waits forever, and other negative values
    /// throw from inside the loop.
    /// </summary>
    public AsyncTimer(Func<Task> callback, TimeSpan interval)
    {
        _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        _interval = interval;
    }

    /// <summary>
    /// The first callback runs only after one full interval, never at once.
    /// </summary>
    public void Start()
    {
        if (_cancellationTokenSource != null)
            throw new InvalidOperationException("Timer is already running.");

        _cancellationTokenSource = new CancellationTokenSource();
        // Not awaited: Start returns at the first await. Exceptions other than
        // TaskCanceledException leave the async void method and are raised on the captured
        // synchronization context.
        RunTimerAsync(_cancellationTokenSource.Token);
    }

    /// <summary>
    /// A callback already running is not interrupted, because the token is never passed to it.
    /// Calling Stop while stopped does nothing.
    /// </summary>
    public void Stop()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = null;
    }

    private async void RunTimerAsync(CancellationToken cancellationToken)
    {
        // A TaskCanceledException thrown by the callback also ends the loop, but the source stays
        // set, so Start throws until Stop is called.
        try
        {
            // The next delay starts only when the callback's task completes, so callbacks never
            // overlap. Example: a 5 s interval and a 2 s callback give a start about every 7 s.
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(_interval, cancellationToken);
                // The delay can finish just as Stop is called; this check prevents one more
                // callback.
                if (!cancellationToken.IsCancellationRequested)
                {
                    await _callback();
                }
            }
        }
        catch (TaskCanceledException)
        {
            // Таймер был остановлен — корректное завершение
        }
    }
}

/// <summary>
/// Structure for readed InstalledApp from Registry
/// </summary>
public class InstalledAppEntity
{
    public string DisplayName { get; set; }

    /// <summary>
    /// Recomputed on every read; a null DisplayName gives an empty string.
    /// </summary>
    public string DisplayNameTrimmed => StripStringFromVersionNumber(DisplayName);
    public string FullName { get; set; }

    public string IconPath
    {
        get => _iconPath;

        // With isFilename true, the quote trimming is skipped and only the FileName part from
        // SeparateArgsFromCommand is kept.
        set => _iconPath = CleanupPath(value, isFilename: true);
    }

    /// <summary>
    /// Loaded in Modules
    /// </summary>
    public System.Windows.Media.Imaging.BitmapImage Icon { get; set; } = null;
    public string IconBgColor { get; set; } = "#00FFFFFF";
    public string Publisher { get; set; }
    public DateTime InstallationDate { get; set; }
    public long Size { get; set; }
    public string Version { get; set; }
    public string UninstallString { get; set; }
    public string UninstallerFullFilename { get; set; }
    public string QuietUninstallString { get; set; }

    /// <summary>
    /// Possible with an explicit quiet string, or for msiexec entries that have a bundle provider
    /// key.
    /// </summary>
    public bool QuietUninstallPossible => !string.IsNullOrEmpty(QuietUninstallString) ||
                                          (UninstallerKind == UninstallerType.Msiexec && BundleProviderKey != Guid.Empty);

    public string[] SortedExecutables { get; set; } = null;

    public string ModifyPath
    {
        get => _modifyPath;

        set => _modifyPath = CleanupPath(value, isFilename: false);
    }

    public string InstallLocation
    {
        get => _installLocation;

        set => _installLocation = CleanupPath(value, isFilename: false);
    }

    /// <summary>
    /// GUID bundle Provider for attached MSI children program
    /// </summary>
    public Guid BundleProviderKey { get; set; }
    public bool IsProtected { get; set; }

    public bool UninstallPossible
    {
        get { return (!string.IsNullOrEmpty(UninstallString) && IsRegistry); }
    }

    /// <summary>
    /// Возможно ли для такой программы только удаление записи в реестре
    /// </summary>
    public bool IsPossibleOnlyRemoveAppRecordFromRegedit =>
        IsRegistry && UninstallerKind != UninstallerType.Msiexec &&
        (string.IsNullOrWhiteSpace(UninstallString) || !System.IO.File.Exists(UninstallerFullFilename));

    public UninstallerType UninstallerKind { get; set; }

    /// <summary>
    /// It's registry App
    /// </summary>
    public bool IsRegistry { get; set; }

    public string RegeditFullPath { get; set; }

    /// <summary>
    /// Specific methods for strip
    /// </summary>
    /// <param name="input">string for processing</param>
    /// <returns>New string</returns>
    /// <remarks>https://stackoverflow.com/a/13801808</remarks>
    public string StripStringFromVersionNumber(string input)
    {
        if (input == null) return string.Empty;
        int previousLength;
        // Each pass strips a bracketed tail, trailing version characters, a trailing " v" and the
        // listed suffix words. The loop stops when a pass leaves the length unchanged.
        do
        {
            previousLength = input.Length;

            input = input.Trim();
            if (input.Length == 0) return string.Empty;

            // Has trailing bracket - only accept this if open bracket found too
            if (input.EndsWith(")", StringComparison.Ordinal))
            {
                // open bracket not at start of string
                int openingBracketPosition = input.LastIndexOf('(');
                // An opening bracket at index 0 to 4, or none at all (-1), leaves the text as it
                // is.
                if (openingBracketPosition > 4)
                {
                            input = input.Substring(0, openingBracketPosition).TrimEnd();
                }
            }

            input = input.ExtendedTrimEndAny(new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", ".", ",", "-", "_" }, StringComparison.InvariantCultureIgnoreCase).TrimEnd();

            // Trailing " v"?
            if (input.EndsWith(" v", StringComparison.InvariantCultureIgnoreCase))
                input = input.Substring(0, input.Length - 2);

            input = input.ExtendedTrimEndAny(new[] { "Application", "Helper", " v", " CE" }, StringComparison.InvariantCultureIgnoreCase);
            input = input.TrimEnd();

        } while (previousLength != input.Length);

        return input;
    }

    private string CleanupPath(string path, bool isFilename = false)
    {
        // Null or empty input is stored as null, not as an empty string.
        if (string.IsNullOrEmpty(path)) return null;
        if (!isFilename)
        {
            // A directory value with quotes, spaces and slashes trimmed from both ends is returned
            // only when it has no invalid path characters; otherwise the untrimmed value is parsed
            // below.
            string cleaned = path.Trim('"', ' ', '\'', '\\', '/');
            if (!cleaned.ContainsAny(System.IO.Path.GetInvalidPathChars()))
                return cleaned;
        }

        // Если это файл, то попробуем вырезать часть пути файла для возможной отображении иконки
        try
        {
            path = new Controller.Utilities.WindowsUtility().SeparateArgsFromCommand(path).FileName;
            // A dotted value that is not an existing directory is taken as a file, and its folder
            // is returned.
            if (!isFilename && path.Contains('.') && !System.IO.Directory.Exists(path))
                return System.IO.Path.GetDirectoryName(path);
        }
        catch
        {
        }

        // If parsing threw, the value as it was before the call is kept here.
        return path.TrimEnd('\\');
    }

    private string _iconPath;
    private string _installLocation;
    private string _modifyPath;
    private string _uninstallString;
    private string _uninstallerFullFilename;
}

/// <summary>
/// Contains information about command line needed to start an external process.
/// Like Windows shortcut structure
/// </summary>
public class ProcessStartCommand
{
    /// <summary>
    /// Extracts a ProcessStartCommand from commandline string
    /// </summary>
    /// <param name="filename">Name of executable file</param>
    public ProcessStartCommand(string filename) : this(filename, string.Empty)
    {
    }

    public ProcessStartCommand(string filename, string args)
    {
        if (filename == null) throw new ArgumentNullException("filename");
        if (args == null) throw new ArgumentNullException("args");
        // All leading and trailing quote characters are removed after the whitespace.
        FileName = filename.Trim().Trim(new[] { '"', '\'' });
        Arguments = args.Trim();
    }

    /// <summary>
    /// Gets or sets the command line arguments.
    /// </summary>
    /// <value>The arguments.</value>
    public string Arguments { get; set; }

    /// <summary>
    /// Gets the filename of a process to run.
    /// </summary>
    /// <value>The filename.</value>
    public string FileName { get; set; }

    /// <summary>
    /// Converts this ProcessStartCommand to a command string.
    /// </summary>
    /// <returns></returns>
    public string ToCommandLine()
    {
        return ToString();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="ProcessStartCommand"/>.
    /// </summary>
    public override string ToString()
    {
        // The filename is always quoted. Example: FileName C:\a b\x.exe with Arguments /S gives
        // "C:\a b\x.exe" /S.
        return string.IsNullOrEmpty(Arguments) ? "\"" + FileName + "\"" : "\"" + FileName + "\" " + Arguments;
    }

    public System.Diagnostics.ProcessStartInfo ToProcessStartInfo()
    {
        return new System.Diagnostics.ProcessStartInfo(FileName, Arguments)
        { UseShellExecute = true };
    }
}
