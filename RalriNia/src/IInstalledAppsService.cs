/*
 * Contract for listing installed applications and uninstalling one asynchronously, with a callback
 * taking the entity and a cancellation token.
 */
using RalriNia.Model.Uninstaller;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IInstalledAppsService
{
    List<InstalledAppEntity> GetInstalledApps();
    Task UninstallAsync(InstalledAppEntity app, Action<InstalledAppEntity> callback, CancellationToken cancellationToken);
}
