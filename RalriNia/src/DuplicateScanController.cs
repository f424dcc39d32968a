/*
 * Exposes six folder scans through one object by handing each call to one of four worker objects
 * built in the constructor, then relaying the workers' events outward. Each worker event passes
 * through a private handler to one of the controller's own events, so callers subscribe only here.
 * Several differently named worker events share one outward event. Listeners must attach before
 * starting a scan, because events are forwarded while the awaited worker call runs.
 */
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class DuplicateScanController : IFileTaskService
{
    /// <summary>
    /// Each worker is created once and kept for the controller's lifetime, so repeated scans reuse
    /// the same instances and the same event wiring.
    /// </summary>
    private readonly FileFinder _fileFinder;
    private readonly DirectoryWalker _directoryWalker;
    private readonly FileScanner _fileScanner;
    private readonly DuplicateFinder _duplicateFinder;

    // Delegates
    public event System.Action<string> MessageReported;
    public event System.Action<DirectoryInfo> DirectoryReported;
    public event System.Action<FileInfo> FileReported;
    public event System.Action<string> WarningReported;
    public event System.Action<FileInfo> FileAdded;
    public event System.Action<FileInfo> FileMatched;
    public event System.Action<FileInfo> FileRejected;
    /// <summary>
    /// Raised with the folder model and the duplicate list just as the duplicate worker passed
    /// them.
    /// </summary>
    public event System.Action<Shared.Model.Files.SelectedFolderModel, IEnumerable<Shared.Model.Files.Duplicates.DuplicateFileInfo>> DuplicatesFound;

    public DuplicateScanController()
    {
        _fileFinder = new(null);
        _directoryWalker = new(null);
        _fileScanner = new(null);
        _duplicateFinder = new();

        // Wiring happens here, once per controller, so worker events raised during any later scan
        // reach the forwarding handlers. Calling SubscribeEvents again would attach each handler
        // twice and forward every event twice.
        SubscribeEvents();
    }

    private void SubscribeEvents()
    {
        // Directory visits from the finder and the scanner arrive as strings and go out as
        // MessageReported. The walker's DirectoryVisited carries a DirectoryInfo and goes out as
        // DirectoryReported.
        _fileFinder.DirectoryVisited += OnFinderDirectoryVisited;
        _fileFinder.Message += OnFinderMessage;
        _fileFinder.FileFound += OnFinderFileFound;
        _fileFinder.TopFileFound += OnFinderTopFileFound;

        _directoryWalker.DirectoryScanned += OnWalkerDirectoryScanned;
        _directoryWalker.StatusReported += OnWalkerStatusReported;
        _directoryWalker.DirectoryVisited += OnWalkerDirectoryVisited;

        _fileScanner.DirectoryVisited += OnScannerDirectoryVisited;
        _fileScanner.MessageReported += OnScannerMessageReported;
        _fileScanner.FileFound += OnScannerFileFound;
        _fileScanner.OldestFileFound += OnScannerOldestFileFound;

        _duplicateFinder.StatusChanged += OnDuplicateStatusChanged;
        _duplicateFinder.FolderScanStarted += OnDuplicateFolderScanStarted;
        _duplicateFinder.DuplicatesFound += OnDuplicatesFound;
    }

    #region Methods

    /// <summary>
    /// Each scan method only awaits its worker. Results reach the caller through the forwarded
    /// events, not through the returned Task.
    /// </summary>
    public async Task FindLargeFilesAsync(string folderPath, long minSize, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _fileFinder.ScanFilesAsync(folderPath, minSize, includeSubfolders, cancellationToken);
    }

    public async Task FindEmptyFoldersAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _directoryWalker.WalkAsync(folderPath, includeSubfolders, cancellationToken);
    }

    /// <summary>
    /// Uses the same finder as FindLargeFilesAsync, but its hits arrive as FileAdded rather than
    /// FileReported, so listeners can tell the two scans apart.
    /// </summary>
    public async Task FindLargestFilesAsync(string folderPath, int count, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _fileFinder.FindTopFilesAsync(folderPath, count, includeSubfolders, cancellationToken);
    }

    public async Task FindModifiedSinceAsync(string folderPath, System.DateTime changedAfter, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _fileScanner.StreamFilesAsync(folderPath, changedAfter, includeSubfolders, cancellationToken);
    }

    /// <summary>
    /// Shares the scanner with FindModifiedSinceAsync. Modified-since hits come out as FileMatched
    /// and oldest-file hits as FileRejected.
    /// </summary>
    public async Task FindOldestFilesAsync(string folderPath, int count, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _fileScanner.GetOldestFilesAsync(folderPath, count, includeSubfolders, cancellationToken);
    }

    public async Task FindDuplicatesAsync(Shared.Model.Files.SelectedFolderModel folder, bool includeSubfolders, CancellationToken cancellationToken)
    {
        await _duplicateFinder.ScanAsync(folder, includeSubfolders, cancellationToken);
    }
    #endregion

    #region Events

    private void OnFinderDirectoryVisited(string message)
    {
        // The null-conditional call drops an event that has no subscribers, and no error is
        // raised.
        MessageReported?.Invoke(message);
    }

    private void OnFinderMessage(string message)
    {
        WarningReported?.Invoke(message);
    }

    private void OnFinderFileFound(FileInfo file)
    {
        FileReported?.Invoke(file);
    }

    private void OnFinderTopFileFound(FileInfo file)
    {
        FileAdded?.Invoke(file);
    }

    private void OnWalkerDirectoryScanned(string message)
    {
        MessageReported?.Invoke(message);
    }
    
    private void OnWalkerStatusReported(string message)
    {
        WarningReported?.Invoke(message);
    }

    private void OnWalkerDirectoryVisited(System.IO.DirectoryInfo directory)
    {
        DirectoryReported?.Invoke(directory);
    }

    private void OnScannerDirectoryVisited(string message)
    {
        MessageReported?.Invoke(message);
    }

    private void OnScannerMessageReported(string message)
    {
        WarningReported?.Invoke(message);
    }

    private void OnScannerFileFound(FileInfo file)
    {
        FileMatched?.Invoke(file);
    }

    /// <summary>
    /// Files reported by the oldest-files pass are raised as FileRejected, not FileMatched.
    /// Listeners that tell the two apart depend on this split.
    /// </summary>
    private void OnScannerOldestFileFound(FileInfo file)
    {
        FileRejected?.Invoke(file);
    }

    private void OnDuplicateStatusChanged(string message)
    {
        MessageReported?.Invoke(message);
    }

    /// <summary>
    /// The duplicate worker's folder-started notice goes out on WarningReported, with the other
    /// workers' status strings, not on MessageReported.
    /// </summary>
    private void OnDuplicateFolderScanStarted(string message)
    {
        WarningReported?.Invoke(message);
    }

    private void OnDuplicatesFound(Shared.Model.Files.SelectedFolderModel model, IEnumerable<Shared.Model.Files.Duplicates.DuplicateFileInfo> duplicates)
    {
        DuplicatesFound?.Invoke(model, duplicates);
    }
    #endregion
}
