using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class DirectoryWalkerBase
{
    protected static bool IsHiddenFile(FileInfo f)
    {
        // An unreadable item counts as hidden, so it is skipped, not reported.
        try { return (f.Attributes & FileAttributes.System) == FileAttributes.System || (f.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden; }
        catch { return true; } // protecție suplimentară
    }
    protected static bool IsSystemOrReparsePoint(DirectoryInfo d)
    {
        // Only the System and ReparsePoint attributes count here. Hidden is not tested, and
        // skipping reparse points avoids following links.
        try { return (d.Attributes & FileAttributes.System) == FileAttributes.System || (d.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint; }
        catch { return true; }
    }

    // === Căutare fișiere robustă (cu sau fără subdirectoare) ===
    protected SearchOption ToSearchOption(bool includeSubDirectories)
    { return includeSubDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;}
    protected void EnsureDirectoryExists(string path)
    {if (!Directory.Exists(path)) throw new DirectoryNotFoundException($"Directorul {path} nu există.");}

    /// <summary>
    /// Blocks until the producer queues the next item; null once it has completed adding and the
    /// queue is empty. Scans run it through Task.Run, so their events stay on the awaiting thread
    /// without blocking it.
    /// </summary>
    protected static T TakeNext<T>(BlockingCollection<T> buffer, CancellationToken cancellationToken) where T : class
    { return buffer.TryTake(out T next, Timeout.Infinite, cancellationToken) ? next : null; }

    /// <summary>
    /// Runs the walk, then marks the queue complete on every exit, so the consuming loop ends once
    /// every queued item has been delivered, even when the walk throws; without it that loop would
    /// wait forever. A cancelled walk ends quietly, since the consumer reports the cancellation.
    /// </summary>
    protected static void WalkThenComplete<T>(BlockingCollection<T> buffer, Action walk)
    {
        try { walk(); }
        catch (OperationCanceledException) { }
        finally { buffer.CompleteAdding(); }
    }


    
    /// <summary>
    /// The search runs lazily. A folder that cannot be opened yields nothing below it, and its
    /// siblings continue.
    /// </summary>
    protected IEnumerable<string> EnumerateFilesRecursive(string directoryPath, SearchOption searchOption)
    {
        IEnumerable<string> files;

        // 1. Fișiere din directorul curent
        try
        {
            // EnumerateFiles only lists its top level. Subfolders are walked by hand so that each
            // level catches its own errors.
            files = Directory.EnumerateFiles(directoryPath);
        }
        catch (UnauthorizedAccessException)
        {
            yield break; // Fără acces, ieșim
        }
        catch (Exception)
        {
            yield break; // Alte erori, ieșim
        }

        foreach (var f in files)
            yield return f;

        if (searchOption != SearchOption.AllDirectories)
            yield break;

        // 2. Recursiv pentru subdirectoare (protejat la fiecare nivel)
        IEnumerable<string> dirs;
        try
        {
            dirs = Directory.EnumerateDirectories(directoryPath);
        }
        catch (UnauthorizedAccessException)
        {
            yield break; // Fără acces, ieșim
        }
        catch (Exception)
        {
            yield break; // Alte erori, ieșim
        }

        foreach (var dir in dirs)
        {
            foreach (var f in EnumerateFilesRecursive(dir, searchOption))
                yield return f;
        }
    }
}
