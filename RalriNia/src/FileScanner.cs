/*
 * Walks a directory tree on a long-running background task that fills a BlockingCollection with
 * files, while the async caller takes them one at a time and raises events. StreamFilesAsync
 * passes on files written at or after a given time through FileFound as they arrive.
 * GetOldestFilesAsync keeps the files with the earliest LastWriteTime and raises OldestFileFound
 * for them, oldest first, after the walk. Both methods write their criteria into the one shared
 * WalkSettings instance before walking, and both await the producer task before returning.
 * Cancellation stops the consuming loop and reports a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

public class FileScanner : DirectoryWalkerBase
{
    /// <summary>
    /// One instance is reused and changed by every call, so calls made on the same scanner share
    /// its state.
    /// </summary>
    private readonly WalkSettings _settings;

    public event Action<FileInfo> FileFound;
    public event Action<FileInfo> OldestFileFound;
    public event Action<string> MessageReported;
    public event Action<string> DirectoryVisited;

    public FileScanner(WalkSettings settings = null)
    {
        // A null argument gets a fresh default WalkSettings, so _settings is never null
        // afterwards.
        _settings = settings ?? new WalkSettings();
    }

    /// <summary>
    /// Поиск файлов, изменённых после указанной даты.
    /// </summary>
    /// <param name="directoryPath">Путь к директории для сканирования.</param>
    /// <param name="changedAfter">Дата, после которой файлы считаются изменёнными.</param>
    /// <param name="includeSubdirectories">Включить поддиректории в сканирование?</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <returns>Задача завершения поиска.</returns>
    public async Task StreamFilesAsync(string directoryPath, DateTime changedAfter, bool includeSubdirectories, CancellationToken cancellationToken)
    {
        EnsureDirectoryExists(directoryPath);

        // These values are stored in the settings, but the walk below filters with the
        // changedAfter and includeSubdirectories arguments themselves.
        _settings.SetModifiedAfter(changedAfter);
        _settings.SetRecursive(includeSubdirectories);

        var directory = new DirectoryInfo(directoryPath);

        MessageReported?.Invoke($"Начало поиска новых файлов с {changedAfter.ToShortDateString()} в директории: {directoryPath}");
        var allFiles = new BlockingCollection<FileInfo>();

        // The walk runs on its own long-running task while this method consumes, so files can be
        // raised before the whole tree has been read.
        var producer = Task.Factory.StartNew(() =>
        {
            // The date-filtered FillFilesCollection overload fills allFiles, and WalkThenComplete
            // wraps that call.
            WalkThenComplete(allFiles, () => FillFilesCollection(directory, changedAfter, includeSubdirectories, allFiles, cancellationToken));
            MessageReported?.Invoke($"Завершение обхода директории {directoryPath}");
        }, TaskCreationOptions.LongRunning);

        try
        {
            // The blocking take runs inside Task.Run so the awaiting caller's thread is not held.
            // The loop ends as soon as TakeNext yields anything that is not a FileInfo.
            while (await Task.Run(() => TakeNext(allFiles, cancellationToken)) is FileInfo file)
            {
                FileFound?.Invoke(file);
            }
        }
        catch (OperationCanceledException)
        {
            MessageReported?.Invoke($"Операция отменена для директории: {directoryPath}");
        }

        // Awaiting the producer lets its final message be raised before this method returns. It
        // also rethrows any exception that escaped the walk task.
        await producer; // Дожидаемся завершения задачи
    }

    /// <summary>
    /// Recursively adds a directory's files that pass the date filter, then descends into its
    /// subdirectories when recursion is requested.
    /// </summary>
    private void FillFilesCollection(DirectoryInfo directory, DateTime changedAfter, bool includeSubdirectories, BlockingCollection<FileInfo> collection, CancellationToken cancellationToken, bool log = false)
    {
        // Checked on entry so that, once cancelled, each further recursive call returns at once.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        if (log) MessageReported?.Invoke($"Сканируем директорию: {directory.FullName}");
        DirectoryVisited?.Invoke(directory.FullName);

        try
        {
            // The comparison is inclusive: a file written exactly at changedAfter is kept. The
            // query is lazy, so errors from GetFiles or the filter come up inside this try and are
            // swallowed by the empty catch below.
            var files = directory.GetFiles().Where(f => f.Exists && !IsHiddenFile(f) && f.LastWriteTime >= changedAfter);
            foreach (var file in files)
            {
                if (cancellationToken.IsCancellationRequested) return;

                try
                {
                    // Passing the token lets a cancelled Add throw, and the walk of this directory
                    // then ends without visiting its subdirectories.
                    collection.Add(file, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
        catch (Exception)
        {
        }

        if (includeSubdirectories)
        {
            // If listing fails, the empty list stops the descent from this directory, while files
            // already queued stay queued.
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

            if (subDirs.Count <= 1)
            {
                Parallel.ForEach(
                    subDirs,
                    new ParallelOptions
                    {
                        CancellationToken = cancellationToken,
                        MaxDegreeOfParallelism = 2
                    },
                    (subDir) =>
                    {
                        FillFilesCollection(subDir, changedAfter, includeSubdirectories, collection, cancellationToken, false);
                    }
                );
            }
            else
            {
                // This sequential branch checks the token between subdirectories, so cancellation
                // stops the remaining siblings.
                foreach (var subDir in subDirs)
                {
                    if (cancellationToken.IsCancellationRequested) return;
                    FillFilesCollection(subDir, changedAfter, includeSubdirectories, collection, cancellationToken, false);
                }
            }
        }
    }

    /// <summary>
    /// Поиск самых старых файлов в директории.
    /// </summary>
    /// <param name="directoryPath">Путь к директории для сканирования.</param>
    /// <param name="count">Количество файлов для поиска.</param>
    /// <param name="includeSubdirectories">Включить поддиректории в сканирование?</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <returns>Задача завершения поиска.</returns>
    /// <exception cref="ArgumentException">Если количество некорректно.</exception>
    public async Task GetOldestFilesAsync(string directoryPath, int count, bool includeSubdirectories, CancellationToken cancellationToken)
    {
        EnsureDirectoryExists(directoryPath);
        // The directory check runs first, so a missing directory is reported before a bad count.
        if (count <= 0) throw new ArgumentException("Count должен быть больше 0", nameof(count));

        // The requested count is saved through SetMaxResults.
        _settings.SetMaxResults(count);
        _settings.SetRecursive(includeSubdirectories);

        var directory = new DirectoryInfo(directoryPath);

        MessageReported?.Invoke($"Начало поиска {count} самых старых файлов в директории: {directoryPath}");
        var allFiles = new BlockingCollection<FileInfo>();

        var producer = Task.Factory.StartNew(() =>
        {
            // The overload without a date is used here, so every non-hidden file in the tree is a
            // candidate.
            WalkThenComplete(allFiles, () => FillFilesCollection(directory, includeSubdirectories, allFiles, cancellationToken));
            MessageReported?.Invoke($"Завершение обхода директории {directoryPath} для поиска старых файлов.");
        }, TaskCreationOptions.LongRunning);

        // Holds at most count + 1 files at any time.
        var topFiles = new List<FileInfo>();

        try
        {
            while (await Task.Run(() => TakeNext(allFiles, cancellationToken)) is FileInfo file)
            {
                topFiles.Add(file);
                // Once the list grows past count, it is re-sorted and cut back. Example with count
                // 2: files with times 5, 3 and 4 arrive; the third add makes 3 entries, and the
                // sort and take leave 3 and 4.
                if (topFiles.Count > count)
                {
                    topFiles = topFiles.OrderBy(f => f.LastWriteTime).Take(count).ToList();
                }
            }
            // Sort the list before displaying
            topFiles = topFiles.OrderBy(f => f.LastWriteTime).ToList();
            // Cancellation jumps past this loop, so in that case no OldestFileFound events are
            // raised.
            foreach (var file in topFiles)
            {
                OldestFileFound?.Invoke(file);
            }
        }
        catch (OperationCanceledException)
        {
            MessageReported?.Invoke($"Операция отменена для директории: {directoryPath}");
        }

        // Waits for the walk to finish even when consumption ended early, so the completion
        // message comes before this method returns.
        await producer;
    }

    /// <summary>
    /// Same walk as the date-filtered overload, but with no time test.
    /// </summary>
    private void FillFilesCollection(DirectoryInfo directory, bool includeSubdirectories, BlockingCollection<FileInfo> collection, CancellationToken cancellationToken, bool log = false)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        if (log) MessageReported?.Invoke($"Сканируем директорию: {directory.FullName}");
        DirectoryVisited?.Invoke(directory.FullName);

        try
        {
            // Only the Exists and hidden-file checks apply here.
            var files = directory.GetFiles().Where(f => f.Exists && !IsHiddenFile(f));
            foreach (var file in files)
            {
                if (cancellationToken.IsCancellationRequested) return;

                try
                {
                    collection.Add(file, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
        catch (Exception)
        {
        }

        if (includeSubdirectories)
        {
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

            if (subDirs.Count <= 1)
            {
                Parallel.ForEach(
                    subDirs,
                    new ParallelOptions
                    {
                        CancellationToken = cancellationToken,
                        MaxDegreeOfParallelism = 2
                    },
                    (subDir) =>
                    {
                        FillFilesCollection(subDir, includeSubdirectories, collection, cancellationToken, false);
                    }
                );
            }
            else
            {
                foreach (var subDir in subDirs)
                {
                    if (cancellationToken.IsCancellationRequested) return;
                    FillFilesCollection(subDir, includeSubdirectories, collection, cancellationToken, false);
                }
            }
        }
    }
}
