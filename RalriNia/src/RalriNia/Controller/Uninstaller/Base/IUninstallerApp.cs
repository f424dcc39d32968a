using RalriNia.Model.Uninstaller;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalriNia.Controller.Uninstaller.Base
{
    /// <summary>
    /// One source of installed programs: lists them and uninstalls one, calling back with the
    /// entry once it is gone.
    /// </summary>
    public interface IUninstallerApp
    {
        List<InstalledAppEntity> QueryApps();

        Task UninstallApp(InstalledAppEntity installedApp, Action<InstalledAppEntity> updateInstalledApps, CancellationToken cancellationToken);
    }
}
