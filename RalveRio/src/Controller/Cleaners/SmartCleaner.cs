/*
 * Scans an Android device over ADB for removable junk under the app data folder and collects it
 * into one GarbageGroup. RunSearch uses the first data root that exists, then runs four stages in
 * a fixed order. Each stage runs a shell find, turns every output line into a GarbageFile with
 * GetFileInfoAsync and keeps the ones CanUserDelete allows. The kept files go into a single
 * GarbageApp that is appended to the shared result group. Before each stage, OnCategoryChanged
 * reports it, and cancellation ends the scan early with the group built so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Win32;
using AdvancedSharpAdbClient.Receivers;
using AdvancedSharpAdbClient.Exceptions;
using Shared.Services;
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Model.Garbage;

namespace RalveRio.Controller.Cleaners;

public class SmartCleaner(JDevice device) : BaseCleaner(device)
{
	/// <summary>
	/// Never lets an exception escape. On cancellation or failure it returns the group as built so
	/// far, so GarbageApps holds the finished stages in stage order.
	/// </summary>
	public override async Task<GarbageGroup> RunSearch(CancellationToken cancellationToken)
	{
		GarbageGroup result = new GarbageGroup
		{
			Name = "SmartCleaner",
			TitleName = LocService.GetString("S_SYSTEM_JUNK"),
			Description = LocService.GetString("S_SYSTEM_JUNK_DESC")
		};

		try
		{
			List<string> dataRoots = [
				"storage/emulated/0/Android/data/",
				"storage/emulated/0/sdcard/Android/data/"
			];

			string path = "";

			foreach (string root in dataRoots)
			{
				// The first root that exists wins. If neither exists, path stays empty and no
				// stage runs.
				if (await IsDirectoryExistsAsync(root, cancellationToken))
				{
					path = root;
					break;
				}
			}

			if (string.IsNullOrEmpty(path))
			{
				return result;
			}

			// Each stage that completes appends one GarbageApp, even when its file list is empty.
			// The checks between stages stop before the next one starts, and the catch below turns
			// that into a partial result.
			OnCategoryChanged(LocService.GetString("Also_deleting_files_found"));
			await SearchTempFolderAsync(result, path, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();

			OnCategoryChanged(LocService.GetString("Likely_junk_files_found"));
			await SearchAdsFolderAsync(result, path, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();

			OnCategoryChanged(LocService.GetString("Std_RestOfFolder"));
			await SearchOptFolderAsync(result, path, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();

			OnCategoryChanged(LocService.GetString("Std_EmptyFolder"));
			await SearchOtherJunkFilesAsync(result, path, cancellationToken);

			return result;
		}
		catch (OperationCanceledException)
		{
			return result;
		}
		catch (Exception ex)
		{
			LoggerService.LogError(ex, "RunSearch failed");
			return result;
		}
	}

	#region AlsoDelete

	private async Task SearchTempFolderAsync(GarbageGroup result, string path, CancellationToken cancellationToken)
	{
		GarbageCategory category = new GarbageCategory
		{
			Name = "TempFolder",
			IsVisible = false
		};
		// Files ending in "cache" are created already checked, so this app's contents are
		// preselected for deletion.
		category.GarbageFiles = await FindByMaskAsync(path, "cache", cancellationToken, true);

		GarbageApp garbageApp = new GarbageApp
		{
			Name = "TempFolder",
			TitleName = LocService.GetString("S_TempFolder"),
			Description = LocService.GetString("S_TempFolder_Desc"),
			GarbageCategories =
			[
				category
			],
			Icon = new()
			{
				Name = "trash-can",
				Width = 25,
				Height = 25
			},
			Parent = result
		};

		// Parent is set after construction because the category initializer cannot refer to
		// garbageApp before it exists. This completes the two-way link between category and app.
		category.Parent = garbageApp;
		result.GarbageApps.Add(garbageApp);
	}

	#endregion

	#region LikelyJunkFile

	private async Task SearchAdsFolderAsync(GarbageGroup result, string path, CancellationToken cancellationToken)
	{
		GarbageCategory category = new GarbageCategory
		{
			Name = "AdsFolder",
			IsVisible = false,
			IsChecked = false
		};
		// Matches names ending in "TempCache" with files unchecked. Together with IsChecked false
		// and IsNotRecommended on the app, nothing here is selected by default.
		category.GarbageFiles = await FindByMaskAsync(path, "TempCache", cancellationToken, false);

		GarbageApp garbageApp = new GarbageApp
		{
			Name = "AdsFolder",
			TitleName = LocService.GetString("S_AdsFolder"),
			Description = LocService.GetString("S_AdsFolder_Desc"),
			GarbageCategories =
			[
				category
			],
			Icon = new()
			{
				Name = "market-analysis",
				Width = 30,
				Height = 30
			},
			Parent = result,
			IsChecked = false,
			IsNotRecommended = true
		};

		category.Parent = garbageApp;
		result.GarbageApps.Add(garbageApp);
	}

	#endregion

	#region OtherJunkFile

	private async Task SearchOptFolderAsync(GarbageGroup result, string path, CancellationToken cancellationToken)
	{
		GarbageCategory category = new GarbageCategory
		{
			Name = "OtherJunkFiles",
			IsVisible = false,
			IsChecked = false
		};

		// Gathers every directory below the data root at any depth, all unchecked.
		category.GarbageFiles = await FindDirectoriesAsync(path, cancellationToken, false);

		GarbageApp garbageApp = new GarbageApp
		{
			Name = "OptFolder",
			TitleName = LocService.GetString("S_OptFolder"),
			Description = LocService.GetString("S_OptFolder_Desc"),
			GarbageCategories =
			[
				category
			],
			Icon = new()
			{
				Name = "6060",
				Width = 30,
				Height = 30
			},
			Parent = result,
			IsChecked = false,
			IsNotRecommended = true
		};

		category.Parent = garbageApp;
		result.GarbageApps.Add(garbageApp);
	}

	private async Task SearchOtherJunkFilesAsync(GarbageGroup result, string path, CancellationToken cancellationToken)
	{
		GarbageCategory category = new GarbageCategory
		{
			Name = "OtherJunkFiles",
			IsVisible = false
		};
		// Gathers loose files at the top of the data root, checked by default.
		category.GarbageFiles = await FindLooseFilesAsync(path, cancellationToken);

		GarbageApp garbageApp = new GarbageApp
		{
			Name = "OtherJunkFiles",
			TitleName = LocService.GetString("Other_junk"),
			Description = LocService.GetString("Other_junk_desc"),
			GarbageCategories =
			[
				category
			],
			Icon = new()
			{
				Name = "trash",
				Width = 30,
				Height = 30
			},
			Parent = result
		};

		category.Parent = garbageApp;
		result.GarbageApps.Add(garbageApp);
	}

	#endregion
	private async Task<List<GarbageFile>> FindByMaskAsync(string path, string mask, CancellationToken cancellationToken, bool isChecked = true)
	{
		List<GarbageFile> result = [];

		try
		{
			ConsoleOutputReceiver receiver = new();
			// Each '|'-separated mask becomes a case-insensitive suffix match, e.g. "a|b" gives
			// "-iname '*a' -o -iname '*b'", and "cache" matches names ending in "cache". Quoted so
			// the shell (started in /) does not expand it against / (e.g. /cache).
			var namePatterns = mask.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(m => $"'*{m}'").ToArray();
			var inameExpression = string.Join(" -o -iname ", namePatterns);
			await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, $"find {path} -iname {inameExpression}", receiver, cancellationToken);

			cancellationToken.ThrowIfCancellationRequested();

			// Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF output and
			// skips blank lines, e.g. "a\r\nb\r\n" gives ["a", "b"].
			string[] lines = receiver.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in lines)
			{
				cancellationToken.ThrowIfCancellationRequested();
				GarbageFile? file = await GetFileInfoAsync(item, cancellationToken, isChecked);

				cancellationToken.ThrowIfCancellationRequested();

				if (file is not null && CanUserDelete(file.Permissions))
				{
					result.Add(file);
				}
			}

			lines = null;

			return result;
		}
		catch (OperationCanceledException)
		{
			// Cancellation and ADB errors keep the files gathered so far.
			return result;
		}
		catch (AdbException)
		{
			return result;
		}
		catch (Exception ex)
		{
			LoggerService.LogError(ex, $"Ошибка при работе с {mask}");
			// Any other error is logged and discards the partial list.
			return [];
		}
	}

	private async Task<List<GarbageFile>> FindDirectoriesAsync(string path, CancellationToken cancellationToken, bool isChecked)
	{
		List<GarbageFile> result = [];

		try
		{
			ConsoleOutputReceiver receiver = new();
			// "! -path {path}" drops the root from find's output. The root is printed exactly as
			// given, trailing slash included, so the pattern matches it.
			await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, $"find {path} -type d ! -path {path}", receiver, cancellationToken);

			cancellationToken.ThrowIfCancellationRequested();

			string[] lines = receiver.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in lines)
			{
				cancellationToken.ThrowIfCancellationRequested();
				GarbageFile? file = await GetFileInfoAsync(item, cancellationToken, isChecked);

				cancellationToken.ThrowIfCancellationRequested();

				if (file is not null && CanUserDelete(file.Permissions))
				{
					result.Add(file);
				}
			}

			lines = null;

			return result;
		}
		catch (OperationCanceledException)
		{
			return result;
		}
		catch (AdbException)
		{
			return result;
		}
		catch
		{
			// Unlike FindByMaskAsync, other errors here return an empty list without logging.
			return [];
		}
	}

	private async Task<List<GarbageFile>> FindLooseFilesAsync(string path, CancellationToken cancellationToken)
	{
		List<GarbageFile> result = [];

		try
		{
			ConsoleOutputReceiver receiver = new();
			// -o binds looser than the implied -a. The first branch is regular files named with a
			// dot and last accessed more than two minutes ago. The second branch is any entry
			// whose name contains "butterfly" other than the root, so that branch can yield
			// directories.
			await jDevice.AdbClient.ExecuteShellCommandAsync(jDevice.DeviceData, $"find {path} -amin +2 -maxdepth 1 -type f -name '*.*' -o -name '*butterfly*' ! -path {path}", receiver, cancellationToken);

			cancellationToken.ThrowIfCancellationRequested();

			string[] lines = receiver.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in lines)
			{
				cancellationToken.ThrowIfCancellationRequested();

				GarbageFile? file = await GetFileInfoAsync(item, cancellationToken, true);

				cancellationToken.ThrowIfCancellationRequested();

				if (file is not null && CanUserDelete(file.Permissions))
				{
					// Directories can only come from the "butterfly" branch. Empty ones are
					// skipped, so only directories with contents are offered.
					if (file.IsDirectory && await IsDirectoryEmptyAsync(file.Path, cancellationToken))
					{
						continue;
					}

					result.Add(file);
				}

				file = null;
			}

			lines = null;

			return result;
		}
		catch (OperationCanceledException)
		{
			return result;
		}
		catch (AdbException)
		{
			return result;
		}
		catch
		{
			return [];
		}
	}
}
