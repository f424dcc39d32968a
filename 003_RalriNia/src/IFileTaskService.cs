using System;
using Shared.Model.Files;
using System.Threading.Tasks;
using System.Threading;

/// <summary>
/// Stores scan results for each path. isDeep marks results from a deep scan.
/// </summary>
public interface IFileTaskService
{
	Task SetSizeAsync(string filePath, long fileSize, bool isDeep, CancellationToken cancellationToken);

	Task SetModifiedAsync(string filePath, DateTime dateTime, bool isDeep, CancellationToken cancellationToken);

	Task SetFirstIntegerAsync(string folderPath, int filesCounter, bool isDeep, CancellationToken cancellationToken);

	Task SetSecondIntegerAsync(string regKey, int count, bool isDeep, CancellationToken cancellationToken);

	Task SetEnabledAsync(string param, bool isDeep, CancellationToken cancellationToken);

	Task SaveFolderSelectionAsync(SelectedFolderModel folder, bool isDeep, CancellationToken cancellationToken);
}
