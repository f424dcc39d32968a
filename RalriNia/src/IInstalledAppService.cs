using System;
using System.Runtime.CompilerServices;
using RalriNia.Model.Uninstaller;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.CSharp.RuntimeBinder;

/// <summary>
/// Lists installed apps and uninstalls one of them. Progress is reported through the callback.
/// </summary>
public interface IInstalledAppService
{
	List<InstalledAppEntity> GetInstalledApps();

	Task UninstallAppAsync(InstalledAppEntity app, Action<InstalledAppEntity> progressCallback, CancellationToken cancellationToken);
}
