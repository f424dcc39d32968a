using System;
using Shared.Model.Files;
using System.Threading.Tasks;
using System.Threading;

/// <summary>
/// The file scans of a folder; includeSubfolders takes its subfolders in.
/// </summary>
public interface IFileTaskService
{
	Task FindLargeFilesAsync(string folderPath, long minSize, bool includeSubfolders, CancellationToken cancellationToken);

	Task FindModifiedSinceAsync(string folderPath, DateTime changedAfter, bool includeSubfolders, CancellationToken cancellationToken);

	Task FindLargestFilesAsync(string folderPath, int count, bool includeSubfolders, CancellationToken cancellationToken);

	Task FindOldestFilesAsync(string folderPath, int count, bool includeSubfolders, CancellationToken cancellationToken);

	Task FindEmptyFoldersAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken);

	Task FindDuplicatesAsync(SelectedFolderModel folder, bool includeSubfolders, CancellationToken cancellationToken);
}
