/*
 * Walks a folder tree on a long-running background task and reports files to subscribers through
 * events. A size-filtered scan raises FileFound for each matching file as it arrives, and a
 * ranking scan gathers every file and reports only the N largest through TopFileFound when the
 * walk ends. In both modes a recursive walker adds files to a BlockingCollection, and the public
 * method takes them out one by one until TakeNext stops returning a FileInfo. Cancellation is
 * checked at each directory, at each file and while adding, and each public method awaits its
 * producer before returning.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Scans a folder and reports the files it finds through events: either every file
/// at or above a minimum size as it is discovered, or the largest N files once the
/// scan has finished. A long-running background task enumerates the directories and
/// feeds a queue that the calling method drains.
/// </summary>
public class FileFinder : DirectoryWalkerBase
{
    /// <summary>
    /// One settings object is kept for the life of the finder, and each public call changes its
    /// values, so the values from one call stay in place for the next.
    /// </summary>
    private readonly WalkSettings _settings;

    public event Action<FileInfo> FileFound;
    public event Action<FileInfo> TopFileFound;
    public event Action<string> Message;
    public event Action<string> DirectoryVisited;

    public FileFinder(WalkSettings settings = null)
    {
        // With no argument, a default WalkSettings is created so that the setter calls below
        // always have an object to work on.
        _settings = settings ?? new WalkSettings();
    }

    /// <summary>
    /// Scans with a min-size filter. Streams qualifying files to FileFound as
    /// they're discovered.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task ScanFilesAsync(string folderPath, long minSize, bool includeSubDirs, CancellationToken cancellationToken)
    {
        EnsureDirectoryExists(folderPath);
        _settings.SetMinFileSize(minSize);
        _settings.SetRecursive(includeSubDirs);

        var rootDir = new DirectoryInfo(folderPath);
        Message?.Invoke($"Scanning for files larger than {FormatBytes(minSize)} in: {folderPath}");

        // This queue is the only link between the walker threads and this method, and it is filled
        // by several threads when subdirectories are scanned in parallel.
        var foundFiles = new BlockingCollection<FileInfo>();
        var producer = Task.Factory.StartNew(() =>
        {
            // Wrapping the walk in WalkThenComplete gives this collection one place to be finished
            // once the whole recursive walk returns.
            WalkThenComplete(foundFiles, () => ScanDirectoryRecursiveParallel(rootDir, minSize, includeSubDirs, foundFiles, cancellationToken, isRoot: true));
            Message?.Invoke($"File System Scan Complete for: {folderPath}");
        }, TaskCreationOptions.LongRunning);

        try
        {
            // Each take runs on the thread pool so the wait never blocks the caller, and the loop
            // ends as soon as the result is not a FileInfo, for example null.
            while (await Task.Run(() => TakeNext(foundFiles, cancellationToken)) is FileInfo file)
            {
                FileFound?.Invoke(file);
            }
        }
        catch (OperationCanceledException)
        {
            Message?.Invoke($"Scan operation was cancelled for: {folderPath}");
        }

        // The producer is awaited even after a cancelled drain, so the method does not return
        // while the walk is still running.
        await producer;
    }

    /// <summary>
    /// Finds the Top-N largest files under <paramref name="folderPath"/>.
    /// The collected list is trimmed back to N entries whenever it grows past N,
    /// and the result is reported through TopFileFound in descending size order.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task FindTopFilesAsync(string folderPath, int n, bool includeSubDirs, CancellationToken cancellationToken)
    {
        EnsureDirectoryExists(folderPath);

        // The check runs after EnsureDirectoryExists, so a bad folder is reported before a bad
        // count.
        if (n <= 0)
            throw new ArgumentException("n must be > 0", nameof(n));

        _settings.SetMaxResults(n);
        _settings.SetRecursive(includeSubDirs);

        var rootDir = new DirectoryInfo(folderPath);
        Message?.Invoke($"Scanning for top {n} largest files in: {folderPath}");

        // This queue gets every non-hidden file with no size filter, because a file's rank is only
        // known once it is compared with the others.
        var rankingCollection = new BlockingCollection<FileInfo>();
        var rankingTask = Task.Factory.StartNew(() =>
        {
            WalkThenComplete(rankingCollection, () => ScanDirectoryUnfiltered(rootDir, includeSubDirs, rankingCollection, cancellationToken, isRoot: true));
            Message?.Invoke($"File System Scan Complete for: {folderPath}");
        }, TaskCreationOptions.LongRunning);

        var topFiles = new List<FileInfo>();

        try
        {
            // Drain the queue and keep only the N largest files seen so far.
            while (await Task.Run(() => TakeNext(rankingCollection, cancellationToken)) is FileInfo file)
            {
                topFiles.Add(file);
                // The list holds at most n files after each pass. With n = 3, adding a fourth file
                // sorts all four by Length and keeps the largest three.
                if (topFiles.Count > n)
                {
                    topFiles = topFiles
                        .OrderByDescending(f => f.Length)
                        .Take(n)
                        .ToList();
                }
            }

            // Final sorted output (size desc).
            foreach (var file in topFiles.OrderByDescending(f => f.Length))
            {
                // Subscribers hear nothing until the walk has ended, and on cancellation the catch
                // below skips this reporting step entirely.
                TopFileFound?.Invoke(file);
            }
        }
        catch (OperationCanceledException)
        {
            Message?.Invoke($"Top-N scan was cancelled for: {folderPath}");
        }

        await rankingTask;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ScanDirectoryRecursiveParallel(DirectoryInfo directory, long minSize, bool includeSub,
        BlockingCollection<FileInfo> foundFiles, CancellationToken cancellationToken, bool isRoot = false)
    {
        // Cancellation at entry stops the whole branch, so none of its files or subdirectories are
        // visited.
        if (cancellationToken.IsCancellationRequested) return;

        if (isRoot)
            Message?.Invoke($"Processing Files in: {directory.FullName}");
        // Under Parallel.ForEach this event can be raised from several threads at once.
        DirectoryVisited?.Invoke(directory.FullName);

        try
        {
            // Hidden files and files smaller than minSize are dropped before queueing. With
            // minSize = 0 every non-hidden file passes.
            var files = directory.GetFiles()
                .Where(f => f.Exists && !IsHiddenFile(f) && f.Length >= minSize);
            foreach (var file in files)
            {
                if (cancellationToken.IsCancellationRequested) return;
                // Add takes the token too, so a cancellation while adding ends this directory
                // without an exception escaping.
                try { foundFiles.Add(file, cancellationToken); }
                catch (OperationCanceledException) { return; }
            }
        }
        catch (Exception) { }

        // Files in the current directory are always queued before it returns here, so a
        // non-recursive scan covers only the top level.
        if (!includeSub) return;

        List<DirectoryInfo> subDirs = null;
        try
        {
            subDirs = directory.GetDirectories()
                .Where(d => d.Exists && !IsSystemOrReparsePoint(d))
                .ToList();
        }
        catch
        {
            // When listing fails, an empty list is used so the walk stops at this directory
            // instead of failing.
            subDirs = new List<DirectoryInfo>();
        }

        // A directory with no more subdirectories than there are processors is walked in parallel,
        // and one with more is walked one child at a time on this thread. On an 8-core machine, 5
        // children run in parallel and 20 run in sequence.
        if (subDirs.Count <= Environment.ProcessorCount)
        {
            Parallel.ForEach(subDirs,
                new ParallelOptions
                {
                    CancellationToken = cancellationToken,
                    MaxDegreeOfParallelism = Environment.ProcessorCount
                },
                child =>
                {
                    ScanDirectoryRecursiveParallel(child, minSize, includeSub, foundFiles, cancellationToken, isRoot: false);
                });
        }
        else
        {
            foreach (var child in subDirs)
            {
                if (cancellationToken.IsCancellationRequested) return;
                ScanDirectoryRecursiveParallel(child, minSize, includeSub, foundFiles, cancellationToken, isRoot: false);
            }
        }
    }

    /// <summary>
    /// Works like ScanDirectoryRecursiveParallel but with no size test, feeding the ranking queue
    /// instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ScanDirectoryUnfiltered(DirectoryInfo directory, bool includeSub,
        BlockingCollection<FileInfo> rankingCollection, CancellationToken cancellationToken, bool isRoot = false)
    {
        if (cancellationToken.IsCancellationRequested) return;
        if (isRoot)
            Message?.Invoke($"Processing Files in: {directory.FullName}");
        DirectoryVisited?.Invoke(directory.FullName);

        try
        {
            var files = directory.GetFiles()
                .Where(f => f.Exists && !IsHiddenFile(f));
            foreach (var file in files)
            {
                if (cancellationToken.IsCancellationRequested) return;
                try { rankingCollection.Add(file, cancellationToken); }
                catch (OperationCanceledException) { return; }
            }
        }
        catch (Exception) { }

        if (!includeSub) return;

        List<DirectoryInfo> subDirs = null;
        try
        {
            subDirs = directory.GetDirectories()
                .Where(d => d.Exists && !IsSystemOrReparsePoint(d))
                .ToList();
        }
        catch
        {
            subDirs = new List<DirectoryInfo>();
        }

        if (subDirs.Count <= Environment.ProcessorCount)
        {
            Parallel.ForEach(subDirs,
                new ParallelOptions
                {
                    CancellationToken = cancellationToken,
                    MaxDegreeOfParallelism = Environment.ProcessorCount
                },
                child =>
                {
                    ScanDirectoryUnfiltered(child, includeSub, rankingCollection, cancellationToken, isRoot: false);
                });
        }
        else
        {
            foreach (var child in subDirs)
            {
                if (cancellationToken.IsCancellationRequested) return;
                ScanDirectoryUnfiltered(child, includeSub, rankingCollection, cancellationToken, isRoot: false);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FormatBytes(long bytes)
    {
        // The order index moves through this array, so TB is the largest unit that can be shown.
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        int order = 0;
        double size = bytes;

        // Because the test is strictly greater, 1024 stays "1024 B". 1536 is divided once to give
        // 1.5 and order 1, so the result is "1.5 KB". Negative values are never divided.
        while (size > 1024 && order < sizes.Length - 1)
        {
            order++;
            size = size / 1024;
        }

        // The "0.##" format keeps at most two decimals and drops trailing zeros, so 2048 bytes
        // prints as "2 KB".
        return $"{size:0.##} {sizes[order]}";
    }
}
