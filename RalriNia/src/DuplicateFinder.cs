/*
 * Finds groups of files with identical content under a folder by narrowing candidates in stages.
 * Files are first grouped by length, then by an MD5 of their first and last bytes, then filtered
 * through up to five more sampled-block hashes, and finally grouped by an MD5 of the whole file.
 * ScanAsync runs these stages on a long-running producer task that pushes each final group into a
 * blocking queue, while the awaiting caller drains the queue and raises DuplicatesFound once per
 * group. Files that throw while being read are skipped at every stage, and cancellation ends each
 * stage's loop early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Shared.Model.Files;
using Shared.Model.Files.Duplicates;
using Shared.Services;

public class DuplicateFinder : DirectoryWalkerBase
{
    /// <summary>
    /// Upper bound on each sampled block: the edge sample takes min(1024, length/5) bytes from each
    /// end, and later samples read at most 1024 bytes.
    /// </summary>
    private const int BYTES_TO_HASH = 1024;
    /// <summary>
    /// Sets both the number of extra sampling rounds in ProcessFilesInBatches and the divisor and
    /// buffer multiplier in the edge-sample hash.
    /// </summary>
    private const int MAX_REPEAT_ITERATIONS = 5;

    public event Action<SelectedFolderModel, IEnumerable<DuplicateFileInfo>> DuplicatesFound;
    public event Action<string> FolderScanStarted;
    public event Action<string> StatusChanged;

    public async Task ScanAsync(SelectedFolderModel root, bool includeSubfolders, CancellationToken token)
    {
        EnsureDirectoryExists(root.FullName);
        FolderScanStarted?.Invoke(root.FullName);

        // Carries finished groups from the producer thread to the loop below; the producer's
        // finally block calls CompleteAdding so that the consumer can stop waiting once the stages
        // end, fail or are cancelled.
        var resultsQueue = new BlockingCollection<List<DuplicateFileInfo>>();

        var producerTask = Task.Factory.StartNew(() =>
        {
            try
            {
                var searchOption = ToSearchOption(includeSubfolders);
                var sizeGroups = GroupFilesBySize(root.FullName, searchOption, token);
                var partialHashGroups = GroupFilesByPartialHashes(sizeGroups, token);
                var fullHashDictionary = GroupFilesByFullHash(partialHashGroups, token);

                foreach (var hashGroup in fullHashDictionary.Values)
                {
                    if (token.IsCancellationRequested) break;

                    var group = hashGroup
                        .Select(filePath => new DuplicateFileInfo(new FileInfo(filePath)))
                        .ToList();

                    // Passing the token makes a cancelled add throw OperationCanceledException,
                    // which the catch below treats as a normal stop.
                    resultsQueue.Add(group, token);
                }
            }
            catch (OperationCanceledException)
            {
                // expected
            }
            catch (Exception ex)
            {
                // Any other failure ends production with whatever groups were already queued; the
                // exception is logged, not rethrown, so awaiting producerTask does not surface it.
                LoggerService.LogError(ex, "[DUP-PRODUCER] Failed during duplicate scan producer");
            }
            finally
            {
               resultsQueue.CompleteAdding();
            }
        }, TaskCreationOptions.LongRunning);

        try
        {
            // Each take runs on a pool thread so blocking on the queue does not hold the caller;
            // the loop ends as soon as TakeNext returns something that is not a list.
            while (await Task.Run(() => TakeNext(resultsQueue, token)) is List<DuplicateFileInfo> dupGroup)
            {
                DuplicatesFound?.Invoke(root, dupGroup);
            }
        }
        catch (OperationCanceledException)
        {
        }

        // Awaiting here keeps ScanAsync from finishing before the producer's finally has run.
        await producerTask;
    }


    private Dictionary<long, List<FileInfo>> GroupFilesBySize(string rootPath, SearchOption searchOption, CancellationToken token)
    {
        var groupsOfFileBySize = new Dictionary<long, List<FileInfo>>();
        foreach (var filePath in EnumerateFilesRecursive(rootPath, searchOption))
        {
            if (token.IsCancellationRequested)
                break;

            try
            {
                var fileInfo = new FileInfo(filePath);
                if (IsHiddenFile(fileInfo)) continue; // Exclude hidden files
                if (!groupsOfFileBySize.ContainsKey(fileInfo.Length))
                    groupsOfFileBySize[fileInfo.Length] = new();
                groupsOfFileBySize[fileInfo.Length].Add(fileInfo);
            }
            catch (Exception)
            {
                continue;
            }
        }
        // only those sizes that have more than one file
        return groupsOfFileBySize.Where(kvp => kvp.Value.Count > 1).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Builds a map from edge-sample hash to a map from length to paths, so files with equal
    /// samples but different lengths stay in separate lists.
    /// </summary>
    private Dictionary<string, Dictionary<long, List<string>>> GroupFilesByPartialHashes(Dictionary<long, List<FileInfo>> sizeGroup, CancellationToken token)
    {
        var partialHashAndSizeGroups = new Dictionary<string, Dictionary<long, List<string>>>();

        foreach (var sizeGroupItem in sizeGroup)
        {
            if (token.IsCancellationRequested) break;

            Dictionary<string, List<string>> fileGroupedByPartialHash = new();
            foreach (var fileInfo in sizeGroupItem.Value)
            {
                try
                {
                    var hash = GetPartialFileHash(fileInfo.FullName, sizeGroupItem.Key);

                    if (!fileGroupedByPartialHash.ContainsKey(hash))
                        fileGroupedByPartialHash[hash] = new();

                    fileGroupedByPartialHash[hash].Add(fileInfo.FullName);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            // Only consider hash groups that include both the same size and same raw hash
            var validGroups = fileGroupedByPartialHash
                .Where(kvp => kvp.Value.Count > 1)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            foreach (var kvp in validGroups)
            {
                if (!partialHashAndSizeGroups.ContainsKey(kvp.Key))
                    partialHashAndSizeGroups[kvp.Key] = new();

                // Each list stored here holds at least two paths that share both a length and an
                // edge-sample hash.
                partialHashAndSizeGroups[kvp.Key][sizeGroupItem.Key] = kvp.Value;
            }
        }

        return partialHashAndSizeGroups;
    }

    private Dictionary<string, List<string>> GroupFilesByFullHash(Dictionary<string, Dictionary<long, List<string>>> partialHashGroups, CancellationToken token)
    {
        var fullHashGroups = new Dictionary<string, List<string>>();

        foreach (var partialHashGroup in partialHashGroups)
        {
            if (token.IsCancellationRequested) break;

            foreach (var fileSizeGroup in partialHashGroup.Value)
            {
                var fileSize = fileSizeGroup.Key;
                var files = fileSizeGroup.Value;
                // The extra rounds only drop paths whose sample matches no other path; the
                // returned list can mix several content groups, and the full-hash step separates
                // them.
                files = ProcessFilesInBatches(files, fileSize, token);
                if (files.Count > 1)
                {
                    var contentHashGroups = GroupFilesByContentHash(files, token);
                    // Merge into the fullHashGroups
                    foreach (var kvp in contentHashGroups)
                    {
                        // Every entry has at least two paths with equal whole-file hashes, which
                        // implies equal lengths, so it is one finished duplicate group.
                        fullHashGroups[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        return fullHashGroups;
    }

    private List<string> ProcessFilesInBatches(List<string> files, long size, CancellationToken token)
    {
        var currentFiles = files;

        for (int batchIndex = 0; batchIndex < MAX_REPEAT_ITERATIONS; batchIndex++)
        {
            if (token.IsCancellationRequested || currentFiles.Count <= 1)
                break;

            var partialHashGroups = GroupFilesByPartialHash(currentFiles, size, batchIndex, token);

            // Keeps every path whose sample hash is shared by at least one other path and flattens
            // them into one list for the next round.
            currentFiles = partialHashGroups
                .Where(kvp => kvp.Value.Count > 1)
                .SelectMany(kvp => kvp.Value)
                .ToList();
        }

        return currentFiles;
    }

    private Dictionary<string, List<string>> GroupFilesByPartialHash(List<string> files, long size , int batchIndex, CancellationToken token)
    {
        var groups = new Dictionary<string, List<string>>();

        foreach (var file in files)
        {
            if (token.IsCancellationRequested) break;

            try
            {
                var hash = GetPartialFileHash(file, size, batchIndex);
                if (!groups.ContainsKey(hash))
                    groups[hash] = new();

                groups[hash].Add(file);
            }
            catch (Exception)
            {
                continue;
            }
        }

        return groups;
    }

    private Dictionary<string, List<string>> GroupFilesByContentHash(List<string> files, CancellationToken token)
    {
        var groups = new Dictionary<string, List<string>>();

        foreach (var file in files)
        {
            if (token.IsCancellationRequested) break;

            try
            {
                var hash = GetFullFileHash(file);
                if (!groups.ContainsKey(hash))
                    groups[hash] = new();

                groups[hash].Add(file);
            }
            catch (Exception)
            {
                continue;
            }
        }

        // A path whose full hash matches no other is dropped, so a single surviving path gives no
        // group.
        return groups.Where(kvp => kvp.Value.Count > 1).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    private string GetPartialFileHash(string filePath, long fileSize)
    {
        using var md5 = MD5.Create();
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

        // For a 3000-byte file this gives 600 bytes; for files of 5120 bytes or more it is capped
        // at 1024; files under 5 bytes fall back to 1.
        var sampleLength = (int)Math.Min(BYTES_TO_HASH, fileSize / MAX_REPEAT_ITERATIONS);

        if (sampleLength <= 0)
            sampleLength = 1; // fallback to bytes for very small files

        // The buffer holds five samples but only the first two slots are filled, so the remaining
        // bytes stay zero and the hash depends only on the two ends.
        var chunk = new byte[sampleLength * MAX_REPEAT_ITERATIONS];

        // Read first bytes
        stream.Read(chunk, 0, sampleLength);

        // Read last bytes
        stream.Seek(-sampleLength, SeekOrigin.End);
        // For a zero-length file this seek lands before the start and throws, and the caller's
        // catch skips that file.
        stream.Read(chunk, sampleLength, sampleLength);

        var hash = md5.ComputeHash(chunk);
        return BitConverter.ToString(hash).Replace("-", "");
    }

    private string GetPartialFileHash(string filePath, long fileSize, int chunkIndex)
    {
        using var md5 = MD5.Create();
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

        // Round 0 starts at 5120, round 1 at 10240, round 2 at 15360; a start at or past the end
        // moves back to 1024, so a 3000-byte file reads bytes 1024 to 2047 in every round.
        var offset = BYTES_TO_HASH * (chunkIndex + 1) * 5; // space larger chunks
        if (offset >= fileSize) offset = BYTES_TO_HASH;

        stream.Seek(offset, SeekOrigin.Begin);
        int toRead = (int)Math.Min(BYTES_TO_HASH, fileSize - offset);
        // Files of 1024 bytes or fewer read nothing and return the same fixed key, so they stay
        // grouped through every round and are settled by the full hash.
        if (toRead <= 0) return "";

        var buffer = new byte[toRead];
        stream.Read(buffer, 0, toRead);

        var hash = md5.ComputeHash(buffer);
        return BitConverter.ToString(hash).Replace("-", "");
    }

    private string GetFullFileHash(string filePath)
    {
        using var md5 = MD5.Create();
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        // Reads the stream through to its end, so this is the only stage whose cost grows with
        // each file's full length.
        var hash = md5.ComputeHash(stream);
        return BitConverter.ToString(hash).Replace("-", "");
    }
}
