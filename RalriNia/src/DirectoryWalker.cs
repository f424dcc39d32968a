/*
 * Finds directories that hold no files and no ordinary subdirectories. A background task walks the
 * tree and queues each empty directory into a blocking collection, while the awaiting caller takes
 * them one at a time and raises DirectoryVisited for each. WalkAsync then awaits the producer, so
 * errors from the walk surface to the caller. DirectoryScanned and the scan-time StatusReported
 * events fire on worker threads, not on the caller's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public class DirectoryWalker : DirectoryWalkerBase
{
    private readonly WalkSettings _options;
    
    public event Action<DirectoryInfo> DirectoryVisited;
    public event Action<string> StatusReported;
    public event Action<string> DirectoryScanned;

    public DirectoryWalker(WalkSettings options = null)
    {
        _options = options ?? new WalkSettings();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task WalkAsync(string directoryPath, bool includeSubDirectories, CancellationToken cancellationToken)
    {
        EnsureDirectoryExists(directoryPath); 
        // This writes into the settings object held by the walker, so a WalkSettings passed to the
        // constructor keeps this Recursive value after the walk.
        _options.SetRecursive(includeSubDirectories);
        var rootDir=new DirectoryInfo(directoryPath);
        StatusReported?.Invoke( $"Căutare foldere goale în: {directoryPath}");

        // === Strategia: producer în Task background, consumer în UI-thread ===
        var buffer = new BlockingCollection<DirectoryInfo>();
        var producer = Task.Factory.StartNew(() =>
        {
            // semnalizează consumatorului că nu mai vine nimic
            WalkThenComplete(buffer, () => ScanRecursive(rootDir, includeSubDirectories, buffer, cancellationToken, true));
            StatusReported?.Invoke($" Căutarea în {directoryPath} s-a finalizat.");
        }, TaskCreationOptions.LongRunning);

        // The loop ends when TakeNext returns null, which happens once the queue is completed and
        // drained. A cancelled token throws out of the loop and is reported here instead.
        try
        {
            // Astea rulează pe Thread-ul cel care a apelat awaiter (UI!)
            while (await Task.Run(() => TakeNext(buffer, cancellationToken)) is DirectoryInfo dir)
                DirectoryVisited?.Invoke(dir);
        }
        catch (OperationCanceledException)
        {
            StatusReported?.Invoke($"Căutarea folderelor goale în {directoryPath} a fost anulată.");
        }
        
        // (asigură-te că producer-ul s-a încheiat)
        await producer;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ScanRecursive(DirectoryInfo dir, bool includeSubDirectories, BlockingCollection<DirectoryInfo> buffer, CancellationToken cancellationToken, bool report = false)
    {
        if (cancellationToken.IsCancellationRequested) return;   // check early
        if (report) StatusReported?.Invoke("[Recursiv] " + dir.FullName);
        DirectoryScanned?.Invoke(dir.FullName);
        
        // Toate subdirectoarele existente şi ne-sistem
        List<DirectoryInfo> subDirs = null;

        // Subfolders that are missing, system or reparse points are dropped, so they neither count
        // against emptiness nor get walked. An unreadable listing becomes an empty list.
        try { subDirs = dir.GetDirectories().Where(candidate => candidate.Exists && !DirectoryWalkerBase.IsSystemOrReparsePoint(candidate)).ToList();  } catch { subDirs = new List<DirectoryInfo>(); }

        bool isEmpty = false;
        try
        {
            // TopDirectoryOnly = fișiere DIRECT sub dir
            var directFiles = dir.GetFiles();                      // nu caută recursiv
            // For example, a folder whose only child is a system subfolder counts as empty. A
            // folder holding only empty subfolders does not, so only the deepest empty folders are
            // queued. If GetFiles fails, the folder is not reported.
            isEmpty = directFiles.Length == 0 && !subDirs.Any();
        }
        catch { isEmpty = false; }

        if (isEmpty)
        {
            try { buffer.Add(dir, cancellationToken); }
            catch (OperationCanceledException) { return; }
        }

        if (includeSubDirectories && subDirs.Count > 0)
        {
            // Up to 300 children are scanned at most four at a time, and larger sets are scanned
            // one by one. Each level starts its own parallel loop, so total concurrency can exceed
            // four.
            if (subDirs.Count <= 300)
            {
                Parallel.ForEach(subDirs,
                    new ParallelOptions { CancellationToken = cancellationToken, MaxDegreeOfParallelism = 4 },
                    sub => ScanRecursive(sub, includeSubDirectories, buffer, cancellationToken, false));
            }
            else
            {
                foreach (var sub in subDirs)
                {
                    if (cancellationToken.IsCancellationRequested) return;
                    ScanRecursive(sub, includeSubDirectories, buffer, cancellationToken);
                }
            }
        }
    }
}
