/*
 * Builds the list of installed applications from the Windows registry uninstall keys and launches
 * an application's registered uninstaller. QueryApps opens the per-machine and per-user uninstall
 * roots, collects every child key, then turns each key into an InstalledAppEntity through
 * TryGetInfoFromRegistry. That method reads the raw values and then fills gaps in a fixed order:
 * MSI command strings, install date, candidate executables and icon. UninstallApp later runs the
 * stored uninstall string and, for MSI uninstallers, reports a confirmed removal through a
 * callback. Cancellation while scanning is polled through AsyncHelper, and cancellation while
 * uninstalling comes through a CancellationToken.
 */
using RalriNia.Controller.Extensions;
using Shared.Services;
using RalriNia.Controller.Uninstaller.Base;
using RalriNia.Controller.Utilities;
using RalriNia.Model.Uninstaller;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RalriNia.Controller.Uninstaller
{
  public partial class RegeditUninstaller : IUninstallerApp
  {
    #region Variables
    /// <summary>
    /// Helpers created once in the constructor and shared by every query and uninstall on this
    /// instance.
    /// </summary>
    private WinRegistryUtility winRegistryUtility;
    private WindowsUtility windowsUtility;
    private FileUtility fileUtility;

    /// <summary>
    /// Registry subpaths opened under both HKLM and HKCU; the Wow6432Node path holds 32-bit entries
    /// on 64-bit Windows.
    /// </summary>
    private const string RegUninstallersKeyDirect = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string RegUninstallersKeyWow = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>
    /// Selects which msiexec command line GetMsiString builds for a product GUID.
    /// </summary>
    public enum MsiUninstallModes
    {
      InstallModify,
      Uninstall,
      QuietUninstall,
    }
    #endregion

    #region Main methods
    public RegeditUninstaller()
    {
      winRegistryUtility = new WinRegistryUtility();
      windowsUtility = new WindowsUtility();
      fileUtility = new FileUtility();
    }

    /// <summary>
    /// Starts the uninstaller described by installedApp; for MSI uninstallers it waits for exit and
    /// invokes UpdateInstalledApps only when the removal is confirmed.
    /// </summary>
    public async Task UninstallApp(InstalledAppEntity installedApp,
                                   Action<InstalledAppEntity> UpdateInstalledApps, 
                                   CancellationToken cancellationToken)
    {
      // A null app or one marked as not removable is ignored without error.
      if (installedApp == null || !installedApp.UninstallPossible) return;
      try
      {
        // Splits the stored command line into executable and arguments, because the process is
        // started without the shell and needs them separately.
        var commands = windowsUtility.SeparateArgsFromCommand(installedApp.UninstallString);
        using (Process process = new Process
        {
          StartInfo = new ProcessStartInfo
          {
            FileName = commands.ToProcessStartInfo().FileName,
            Arguments = commands.ToProcessStartInfo().Arguments,
            UseShellExecute = false,
            RedirectStandardOutput = false,
            RedirectStandardError = false,
            CreateNoWindow = true
          },
          EnableRaisingEvents = true
        })
        {
          // Only MSI uninstallers are awaited; other uninstallers are started and the method
          // returns at once, without calling the callback.
          if (installedApp.UninstallerKind == UninstallerType.Msiexec)
          {
            var processCompletionSource = new TaskCompletionSource<int>();
            // The Exited handler is attached before Start so a fast exit cannot be missed;
            // EnableRaisingEvents above is what makes it fire.
            process.Exited += (s, ev) =>
            {
              processCompletionSource.TrySetResult(process.ExitCode);
              process.Dispose();
            };

            process.Start();

            // Cancelling the token ends only the wait: the await throws
            // OperationCanceledException, which is swallowed below, and the uninstaller process
            // itself is not stopped.
            using (cancellationToken.Register(() => processCompletionSource.TrySetCanceled()))
            {
              int exitCode = await processCompletionSource.Task;
              // Removal counts as confirmed only when msiexec exits with 0 and the app's uninstall
              // key is gone, so a cancelled dialog or a failed run leaves the list unchanged.
              if ( exitCode == 0 && !winRegistryUtility.DoesRegistryKeyExist(installedApp.RegeditFullPath) )
              {
                UpdateInstalledApps?.Invoke(installedApp);
              }
            }
          }
          else
          {
            // Started without waiting, so no exit code is checked and the list is not updated
            // here.
            process.Start();
          }
        }
      }
      catch (UnauthorizedAccessException)
      {
        // Access and process-launch failures are passed on to the caller instead of being logged,
        // and cancellation is ignored.
        throw;
      }
      catch (Win32Exception)
      {
        throw;
      }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        // Any other failure is logged and the method returns normally.
        LoggerService.LogError(ex, "An unexpected error occurred while trying to uninstall the app.");
      }
    }

    /// <summary>
    /// Works in two passes: the first opens every child key under each parent root and disposes the
    /// parents, and the second reads each child into an entity and disposes it.
    /// </summary>
    public List<InstalledAppEntity> QueryApps()
    {
      List<InstalledAppEntity> appEntriesList = new List<InstalledAppEntity>();
      try
      {
        List<RegParentChildStruct> regParentChildStructList = new List<RegParentChildStruct>();
        // Each pair holds an open parent key and whether its entries are the 64-bit view, as built
        // by GetParentRegistryKeys.
        foreach (var pair in GetParentRegistryKeys())
        {
          using (var parentKey = pair.Key)
          {
            foreach (string subKeyName in parentKey.GetSubKeyNames())
            {
              // Cancellation during key collection discards everything and returns an empty list.
              if (AsyncHelper.IsCancellationRequested()) return new List<InstalledAppEntity>();

              RegistryKey childKey = winRegistryUtility.OpenSubKeySafe(parentKey, subKeyName, false);
              if (childKey != null)
              {
                regParentChildStructList.Add(new RegParentChildStruct
                {
                  fullPath = childKey.Name,
                  childKey = childKey,
                  is64Bit = pair.Value
                });
              }
            }
          }
        }

        // Second pass; each child key is disposed right after it is read.
        foreach(var regParentChild in regParentChildStructList)
        {
          using (var childKey = regParentChild.childKey)
          {
            if (AsyncHelper.IsCancellationRequested())
            {
              // Cancellation here stops reading, and the entries built so far are still returned.
              break;
            }

            var app = TryGetInfoFromRegistry(childKey, regParentChild.fullPath, regParentChild.is64Bit);
            if(app != null)
            {
              appEntriesList.Add(app);
            }
          }
        }
        return appEntriesList;
      }
      catch (SecurityException)
      {
        // Registry permission errors make the whole query return an empty list, without logging.
        return new List<InstalledAppEntity>();
      }
      catch (UnauthorizedAccessException)
      {
        return new List<InstalledAppEntity>();
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error while getting information about installed application from registry");
        return new List<InstalledAppEntity>();
      }
    }

    /// <summary>
    /// Returns null for updates, system components, unnamed entries or any read error; otherwise
    /// returns a filled entity.
    /// </summary>
    private InstalledAppEntity TryGetInfoFromRegistry(RegistryKey uninstallerKey, string uninstallerKeyFullPath, bool is64Bit)
    {
      try
      {
        if (uninstallerKey == null) return null;
        InstalledAppEntity app = new InstalledAppEntity();

        //Getting info

        app.DisplayName = uninstallerKey.GetStringSafe("DisplayName") ?? "";
        // Filtering happens before any other value is read, so skipped entries cost only these few
        // lookups.
        if ((IsUpdate(uninstallerKey) || GetSystemComponentFlag(uninstallerKey)) || string.IsNullOrEmpty(app.DisplayName)) return null; //If this app is update or system component or has null name - skip it

        // Passes the display name to the scanning page as soon as the entry is known to be kept.
        RalriNia.View.Pages.Base.PageScaning.UpdateGroupName(app.DisplayName);

        app.RegeditFullPath = uninstallerKeyFullPath;
        app.Version = CleanupDisplayVersion(uninstallerKey.GetStringSafe("DisplayVersion") ?? "");
        app.Publisher = uninstallerKey.GetStringSafe("Publisher") ?? "";
        // Falls back to the quiet uninstall string when UninstallString is missing, so this field
        // can hold a quiet command.
        app.UninstallString = GetUninstallString(uninstallerKey) ?? "";
        app.QuietUninstallString = GetQuietUninstallString(uninstallerKey) ?? "";
        app.ModifyPath = uninstallerKey.GetStringSafe("ModifyPath") ?? "";
        app.InstallLocation = uninstallerKey.GetStringSafe("InstallLocation") ?? "";
        app.IconPath = uninstallerKey.GetStringSafe("DisplayIcon") ?? "";
        app.InstallationDate = GetInstallDate(uninstallerKey);
        app.Size = GetEstimatedSize(uninstallerKey);
        // Found from the BundleProviderKey value, the key name or the uninstall string;
        // AddMsiUninstallString and the MSI icon lookup both depend on it.
        app.BundleProviderKey = GetGuid(uninstallerKey);
        app.UninstallerKind = GetUninstallerType(uninstallerKey);
        app.IsRegistry = true;
        app.IsProtected = GetProtectedFlag(uninstallerKey);
        // Derived from the registry uninstall string before the MSI strings are filled, so an MSI
        // entry with no registry string keeps an empty filename. The steps after this must keep
        // their order: the date and icon fallbacks read this filename, and the icon fallback also
        // reads SortedExecutables.
        app.UninstallerFullFilename = ExtractFullFilename(app.UninstallString);

        //Additional info for uninstall string 

        if (app.UninstallerKind == UninstallerType.Msiexec)
        {
          // Fills only the MSI command strings that are still empty, using BundleProviderKey.
          AddMsiUninstallString(app);
        }

        //Additional info for date
        AddMissingDate(app);

        //Additional info for executables array
        AddSortedExecutables(app);

        //Additional info for icon
        AddMissingIcon(app);

        //Check and return
        return string.IsNullOrWhiteSpace(app.DisplayName) ? null : app;
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining general information about regedit installed application");
        return null;
      }
    }

    /// <summary>
    /// Turns comma separators into dots and removes spaces after separators, e.g. "1, 2, 3" becomes
    /// "1.2.3" and "1,2" becomes "1.2"; null stays null.
    /// </summary>
    public string CleanupDisplayVersion(string version)
    {
      return version?.Replace(", ", ".").Replace(". ", ".")
             .Replace(",", ".").Replace(". ", ".").Trim();
    }

    private long GetEstimatedSize(RegistryKey uninstallerKey)
    {
      try
      {
        // EstimatedSize is stored in kilobytes, so a value of 2048 gives 2,097,152 bytes; a
        // missing value gives 0.
        return Convert.ToInt64(uninstallerKey.GetValue("EstimatedSize", 0)) * 1024;
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining estimated size for installed application");
        return 0;
      }
    }

    private string GetUninstallString(RegistryKey uninstallerKey)
    {
      // An empty or whitespace UninstallString counts as missing, so the quiet string is used
      // instead.
      return GetKeyFuzzy(uninstallerKey, "UninstallString") ?? GetQuietUninstallString(uninstallerKey);
    }

    private string GetQuietUninstallString(RegistryKey uninstallerKey)
    {
      return GetKeyFuzzy(uninstallerKey, "QuietUninstallString");
    }

    /// <summary>
    /// GetStringSafe, trimmed; a blank value counts as missing (null), so "??" can fall back.
    /// </summary>
    private string GetKeyFuzzy(RegistryKey uninstallerKey, string valueName)
    {
      var value = uninstallerKey.GetStringSafe(valueName)?.Trim();
      return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>
    /// Parses an eight-digit InstallDate as yyyyMMdd; any value that does not parse gives
    /// DateTime.MinValue, which AddMissingDate treats as "no date".
    /// </summary>
    private DateTime GetInstallDate(RegistryKey uninstallerKey)
    {
      try
      {
        var value = uninstallerKey.GetStringSafe("InstallDate");
        // Values of any other length are not parsed at all.
        if (value != null && value.Length == 8)
        {
          try
          {
            // Out-of-range parts throw ArgumentOutOfRangeException, which triggers the
            // swapped-order retry below; non-digits throw FormatException and give MinValue.
            return new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6, 2)));
          }
          catch (ArgumentOutOfRangeException)
          {
            try
            {
              // Retry as yyyyddMM for values whose middle pair cannot be a month; when this also
              // fails the result is MinValue.
              return new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(6, 2)), int.Parse(value.Substring(4, 2)));
            }
            catch (SystemException) { }
          }
          catch (FormatException) { }
          catch (ArgumentException) { }
        }

        return DateTime.MinValue;
      }
      catch (Exception)
      {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Tries icon sources in order and stops at the first bitmap: the DisplayIcon file, the MSI
    /// product icon, the uninstaller executable, the first two sorted executables and finally the
    /// packaged default image. Any exception leaves the icon null.
    /// </summary>
    public void AddMissingIcon(InstalledAppEntity entryApp)
    {
      try
      {
        DrawingUtility drawingUtility = new DrawingUtility();

        // The DisplayIcon file is tried first as an associated icon and then loaded directly as an
        // image.
        if (File.Exists(entryApp.IconPath))
        {
          var icon = drawingUtility.TryExtractAssociatedIcon(entryApp.IconPath);
          if (icon != null)
          {
            entryApp.Icon = drawingUtility.IconToBitmap(icon);
            if (entryApp.Icon != null) return;
          }
          entryApp.Icon = drawingUtility.CreateBitmap(entryApp.IconPath);
          if (entryApp.Icon != null) return;
        }
        // MSI products can register their own icon file, found through the product GUID.
        if (entryApp.UninstallerKind == UninstallerType.Msiexec)
        {
          string iconFilepath = MSI.MsiTools.MsiGetProductInfo(entryApp.BundleProviderKey, MSI.MsiWrapper.INSTALLPROPERTY.PRODUCTICON);
          if (!string.IsNullOrEmpty(iconFilepath) && File.Exists(iconFilepath))
          {
            entryApp.Icon = drawingUtility.CreateBitmap(iconFilepath);
            if (entryApp.Icon != null) return;

            var icon = new DrawingUtility().TryExtractAssociatedIcon(iconFilepath);
            if (icon != null)
            {
              entryApp.Icon = drawingUtility.IconToBitmap(icon);
              if (entryApp.Icon != null) return;
            }
          }
        }
        if (File.Exists(entryApp.UninstallerFullFilename))
        {
          var icon = new DrawingUtility().TryExtractAssociatedIcon(entryApp.UninstallerFullFilename);
          if (icon != null)
          {
            entryApp.Icon = drawingUtility.IconToBitmap(icon);
            if (entryApp.Icon != null) return;
          }
        }
        // Only the two best-ranked executables are tried, so a poor match later in the list is
        // never used.
        if (entryApp.SortedExecutables != null)
        {
          foreach (var item in entryApp.SortedExecutables.Take(2))
          {
            var icon = new DrawingUtility().TryExtractAssociatedIcon(item);
            if (icon != null)
            {
              entryApp.Icon = drawingUtility.IconToBitmap(icon);
              return;
            }
          }
        }
        // Packaged default image, used when no file source produced an icon.
        var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        string resourcePath = $"pack://application:,,,/Resources/Icons/Uninstaller/app_regedit_default.png";
        entryApp.Icon = drawingUtility.CreateBitmap(resourcePath);
      }
      catch (Exception)
      {
        entryApp.Icon = null;
      }
    }

    /// <summary>
    /// Builds missing MSI command strings from the product GUID; strings already present in the
    /// registry are kept.
    /// </summary>
    private void AddMsiUninstallString(InstalledAppEntity installedApp)
    {
      try
      {
        if (installedApp.UninstallerKind == UninstallerType.Msiexec)
        {
          if (string.IsNullOrEmpty(installedApp.UninstallString))
            installedApp.UninstallString = GetMsiString(installedApp.BundleProviderKey, MsiUninstallModes.Uninstall);
          if (string.IsNullOrEmpty(installedApp.QuietUninstallString))
            installedApp.QuietUninstallString = GetMsiString(installedApp.BundleProviderKey, MsiUninstallModes.QuietUninstall);
          if (string.IsNullOrEmpty(installedApp.ModifyPath))
            installedApp.ModifyPath = GetMsiString(installedApp.BundleProviderKey, MsiUninstallModes.InstallModify);
        }
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining msi uninstall string for installed application");
      }
    }

    /// <summary>
    /// Returns an empty string for an empty GUID, so entries with no product GUID keep empty
    /// command strings.
    /// </summary>
    private string GetMsiString(Guid bundleProviderKey, MsiUninstallModes mode)
    {
      if (bundleProviderKey == Guid.Empty)
        return string.Empty;

      switch (mode)
      {
        case MsiUninstallModes.InstallModify:
          // The "B" format writes the GUID in braces, giving for example "MsiExec.exe /I{...}",
          // the form msiexec expects after /I and /X.
          return String.Format("MsiExec.exe /I{0:B}", bundleProviderKey);
        case MsiUninstallModes.QuietUninstall:
          return String.Format("MsiExec.exe /qb /X{0:B} REBOOT=ReallySuppress /norestart", bundleProviderKey);
        case MsiUninstallModes.Uninstall:
          return String.Format("MsiExec.exe /X{0:B}", bundleProviderKey);
      }
      return "";
    }

    /// <summary>
    /// Runs only when the registry gave no usable date; it uses the uninstaller file's creation
    /// time, otherwise the install folder's creation time, otherwise it keeps MinValue.
    /// </summary>
    private void AddMissingDate(InstalledAppEntity entryApp)
    {
      try
      {
        if (entryApp.InstallationDate != DateTime.MinValue) return;
        if(File.Exists(entryApp.UninstallerFullFilename)) 
          entryApp.InstallationDate = File.GetCreationTime(entryApp.UninstallerFullFilename);
        else if(Directory.Exists(entryApp.InstallLocation))
          entryApp.InstallationDate = Directory.GetCreationTime(entryApp.InstallLocation);
      }
      catch
      {
        entryApp.InstallationDate = DateTime.MinValue;
      }
    }

    /// <summary>
    /// Returns the executable part of a command line, or an empty string for empty input or a parse
    /// error.
    /// </summary>
    public string ExtractFullFilename(string uninstallString)
    {
      try
      {
        if (!string.IsNullOrEmpty(uninstallString))
        {
          return new WindowsUtility().SeparateArgsFromCommand(uninstallString).FileName;
        }
        return "";
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining full path to uninstaller application");
        return "";
      }
    }

    /// <summary>
    /// Tries three sources in order and returns Guid.Empty when none yields a GUID.
    /// </summary>
    private Guid GetGuid(RegistryKey uninstallerKey)
    {
      try
      {
        string guidString = uninstallerKey.GetStringSafe("BundleProviderKey");
        if (winRegistryUtility.GuidTryParse(guidString, out Guid GUID)) return GUID;
        if (winRegistryUtility.TryExtractGuid(uninstallerKey.GetKeyName(), out GUID)) return GUID;
        string uninstallerValue = GetUninstallString(uninstallerKey);
        return winRegistryUtility.TryExtractGuid(uninstallerValue, out GUID) ? GUID : Guid.Empty;
      }
      catch (Exception)
      {
        return Guid.Empty;
      }
    }

    /// <summary>
    /// Treats an entry as an update when it names a parent key or when its ReleaseType contains
    /// "Update" or "Hotfix", ignoring case.
    /// </summary>
    private bool IsUpdate(RegistryKey uninstallerKey)
    {
      try
      {
        if (!string.IsNullOrEmpty(uninstallerKey.GetStringSafe("ParentKeyName"))) return true;
        string releaseType = uninstallerKey.GetStringSafe("ReleaseType");
        if (!string.IsNullOrEmpty(releaseType) && releaseType.ContainsAny(new string[2] { "Update", "Hotfix" }, StringComparison.OrdinalIgnoreCase)) return true;
        string id = uninstallerKey.GetStringSafe(null);
        if (string.IsNullOrEmpty(id)) return false;
        return false;
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining update flag for installed application");
        return false;
      }
    }

    /// <summary>
    /// A nonzero NoRemove value marks the app as protected; a missing value counts as 0.
    /// </summary>
    private bool GetProtectedFlag(RegistryKey uninstallerKey)
    {
      try
      {
        return Convert.ToInt32(uninstallerKey.GetValue("NoRemove", 0)) != 0;
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining protected flag for installed application");
        return false;
      }
    }

    /// <summary>
    /// A nonzero SystemComponent value hides the entry from the query.
    /// </summary>
    private bool GetSystemComponentFlag(RegistryKey uninstallerKey)
    {
      try
      {
        return Convert.ToInt32(uninstallerKey.GetValue("SystemComponent", 0)) != 0;
      }
      catch (Exception ex)
      {
        LoggerService.LogError(ex, "Error determining system component flag for installed application");
        return false;
      }
    }

    /// <summary>
    /// Lists the uninstall roots to scan together with an is64Bit flag; roots that cannot be opened
    /// are dropped.
    /// </summary>
    private IEnumerable<KeyValuePair<RegistryKey, bool>> GetParentRegistryKeys()
    {
      var localMachineKey = Registry.LocalMachine;
      var currentUser = Registry.CurrentUser;
      List<KeyValuePair<RegistryKey, bool>> keys = new List<KeyValuePair<RegistryKey, bool>>();
      // A 64-bit process sees both registry views, so it marks the direct path as 64-bit and the
      // Wow6432Node path as 32-bit.
      if (windowsUtility.Is64BitProcess)
      {
        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(localMachineKey, RegUninstallersKeyDirect, false), true));
        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(currentUser, RegUninstallersKeyDirect, false), true));

        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(localMachineKey, RegUninstallersKeyWow, false), false));
        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(currentUser, RegUninstallersKeyWow, false), false));
      }
      else
      {
        // A 32-bit process reads only the direct path, and those entries are flagged as not
        // 64-bit.
        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(localMachineKey, RegUninstallersKeyDirect, false), false));
        keys.Add(new KeyValuePair<RegistryKey, bool>(winRegistryUtility.OpenSubKeySafe(currentUser, RegUninstallersKeyDirect, false), false));
      }

      // Removes roots that OpenSubKeySafe left null, such as a missing per-user key; the caller
      // disposes the remaining keys.
      return keys.Where(x => x.Key != null);
    }

    /// <summary>
    /// A nonzero WindowsInstaller value means msiexec handles removal; any other value gives
    /// SimpleDelete, and a read error gives Unknown.
    /// </summary>
    private UninstallerType GetUninstallerType(RegistryKey uninstallerKey)
    {
      try
      {
        if (Convert.ToInt32(uninstallerKey.GetValue("WindowsInstaller", 0)) != 0)
        {
          return UninstallerType.Msiexec;
        }
        return UninstallerType.SimpleDelete;
      }
      catch(Exception ex)
      {        
        LoggerService.LogError(ex, "Error processing type of uninstaller");
        return UninstallerType.Unknown;
      }
    }

    /// <summary>
    /// Fills SortedExecutables with executables from the install folder, ranked by how closely
    /// their names match the trimmed display name.
    /// </summary>
    public void AddSortedExecutables(InstalledAppEntity appEntity)
    {
      // Without an existing install folder SortedExecutables is left as it was.
      if (!Directory.Exists(appEntity.InstallLocation)) return;

      string targetString = appEntity.DisplayNameTrimmed;
      try
      {
        ScanDirectoryResult result = ScanDirectory(new DirectoryInfo(appEntity.InstallLocation));
        // The list is ranked by SortListExecutables, and only the full paths are stored.
        appEntity.SortedExecutables = SortListExecutables(result.ExecutableFiles, targetString).Select(x => x.FullName).ToArray();
      }
      catch (IOException) { }
      catch (UnauthorizedAccessException) { }
      catch(Exception ex)
      {
        appEntity.SortedExecutables = Array.Empty<string>();
        LoggerService.LogError(ex, "Error determining additional executable files for installed application");
      }
    }

    /// <summary>
    /// Holds what ScanDirectory found: executables, subfolders that look like binary folders, and
    /// other subfolders.
    /// </summary>
    internal sealed class ScanDirectoryResult
    {
      public ScanDirectoryResult(ICollection<FileInfo> executableFiles, ICollection<DirectoryInfo> binSubdirs, ICollection<DirectoryInfo> otherSubdirs)
      {
        OtherSubdirs = otherSubdirs;
        ExecutableFiles = executableFiles;
        BinSubdirs = binSubdirs;
      }

      public ICollection<DirectoryInfo> BinSubdirs { get; }
      public ICollection<FileInfo> ExecutableFiles { get; }
      public ICollection<DirectoryInfo> OtherSubdirs { get; }
    }

    /// <summary>
    /// Keeps a child key open between the two passes of QueryApps, which disposes it in the second
    /// pass.
    /// </summary>
    private class RegParentChildStruct
    {
      public string fullPath;
      public RegistryKey childKey;
      public bool is64Bit;
    }

    /// <summary>
    /// Collects executables from the top of the folder and from subfolders whose names start like
    /// binary folders; other subfolders are only sorted into lists.
    /// </summary>
    internal ScanDirectoryResult ScanDirectory(DirectoryInfo directory)
    {
      var executableFiles = new List<FileInfo>(directory.GetFiles("*.exe", SearchOption.TopDirectoryOnly));
      List<DirectoryInfo> binSubdirs = new List<DirectoryInfo>();
      List<DirectoryInfo> otherSubdirs = new List<DirectoryInfo>();

      List<DirectoryInfo> unimportantSubdirs = new List<DirectoryInfo>();

      // Architecture suffixes; the line below adds separator-prefixed copies such as "-x64" and
      // "_32", taking the list from 10 to 50 entries.
      List<string> postfixes = new List<string> { "32", "64", "x32", "x64", "x86", "x86-64", "ia32", "ia64", "ia-32", "ia-64" };
      string[] separators = new string[] { "-", "_", " ", "." };
      // ToList runs the projection before AddRange, so it reads only the first 10 suffixes.
      postfixes.AddRange(separators.SelectMany(c => postfixes.Select(p => c + p)).ToList());
      string[] executableDirNames = new string[] { "bin", "binaries", "program", "client", "app", "application", "win", "win7", "win8", "win81", "win10" };
      List<string> rememberedNames = new List<string>();
      rememberedNames.AddRange(executableDirNames);
      rememberedNames.AddRange(postfixes);
      // Gives 11 folder names, 50 suffixes and 550 combinations such as "binx64", 611 prefixes in
      // all.
      rememberedNames.AddRange(executableDirNames.SelectMany(pr => postfixes.Select(po => pr + po)));
      string[] rememberedStarts = rememberedNames.ToArray();

      foreach (var subdir in directory.GetDirectories())
      {
        try
        {
          string name = subdir.Name;
          if (name.StartsWithAny(rememberedStarts, StringComparison.OrdinalIgnoreCase))
          {
            binSubdirs.Add(subdir);
            executableFiles.AddRange(subdir.GetFiles("*.exe", SearchOption.TopDirectoryOnly));
          }
          else
          {
            // Five-character names with a dash at index 2, such as "en-US", are skipped entirely.
            if (name.Length == 5 && name[2].Equals('-'))
            {
              continue;
            }

            // Names of three characters or fewer are kept apart and are only used when nothing
            // else was found.
            if (name.Length > 3) otherSubdirs.Add(subdir);
            else unimportantSubdirs.Add(subdir);
          }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
      }

      // With no executables and no bin-like folders found, the short-named folders are added to
      // the other subfolders.
      if (executableFiles.Count == 0 && binSubdirs.Count == 0) otherSubdirs.AddRange(unimportantSubdirs);

      // 7z.exe is removed from the candidates.
      executableFiles.RemoveAll(x => string.Equals(x.Name, "7z.exe", StringComparison.OrdinalIgnoreCase));
      return new ScanDirectoryResult(executableFiles, binSubdirs, otherSubdirs);
    }

    /// <summary>
    /// Orders executables by name distance to targetString plus a penalty, so the lowest total
    /// comes first; OrderBy keeps the original order for equal scores.
    /// </summary>
    private IEnumerable<FileInfo> SortListExecutables(IEnumerable<FileInfo> targets, string targetString)
    {
      bool reportInName = targetString.Contains("report", StringComparison.OrdinalIgnoreCase);
      bool crashInName = targetString.Contains("crash", StringComparison.OrdinalIgnoreCase);
      // With a distance of 2 and a penalty of 4 the score is 6, which ranks below a plain file at
      // distance 5.
      return targets.Select(x => new { file = x, penalty = getPriority(x) }).OrderBy(x => SimplestDistance(x.file.Name, targetString, 3) + x.penalty).Select(x => x.file);

      int getPriority(FileInfo fileInfo)
      {
        string name = fileInfo.Name;
        // Uninstaller files get the largest penalty, 20; report and crash tools get 10 unless the
        // app name itself contains that word; other names containing "uninsta" or "unins" get 4 or
        // 2.
        if (name.Equals("uninstaller.exe", StringComparison.OrdinalIgnoreCase) || name.Equals("uninstall.exe", StringComparison.OrdinalIgnoreCase) || name.Contains("unins00", StringComparison.OrdinalIgnoreCase)) return 20;
        if (!reportInName && name.Contains("report", StringComparison.OrdinalIgnoreCase)) return 10;
        if (!crashInName && name.Contains("crash", StringComparison.OrdinalIgnoreCase)) return 10;
        if (name.Contains("uninsta", StringComparison.OrdinalIgnoreCase)) return 4;
        if (name.Contains("unins", StringComparison.OrdinalIgnoreCase)) return 2;
        return 0;
      }
    }

    /// <summary>
    /// Approximate edit distance: counts characters matched in order, letting either string skip
    /// ahead by up to maxOffset-1 characters after a mismatch, and returns the longer length minus
    /// the matches. For "abcd" and "abxd" with maxOffset 3, a, b and d match, so the result is
    /// 4-3=1.
    /// </summary>
    public int SimplestDistance(string s1, string s2, int maxOffset)
    {
      int n = s1?.Length ?? 0;
      int m = s2?.Length ?? 0;
      // If either string is null or empty, the result is the other string's length.
      if (n == 0) return m;
      if (m == 0) return n;

      int i = 0, j = 0, max = 0, k = 0;
      // k counts the current run of matches, and max collects finished runs.
      while (i < n && j < m)
      {
        if (s1[i] == s2[j]) k++;
        else
        {
          max += k;
          k = 0;
          // Brings both indexes back to the same position before searching for a resync.
          if (i != j) i = j = Math.Max(i, j);
          // Looks ahead up to maxOffset-1 characters in either string; the decrement before the
          // loop's i++/j++ leaves the next comparison on the matched pair.
          for (int l = 0; l < maxOffset && (i + l < n && j + l < m); l++)
          {
            if (i + l < n && s1[i + l] == s2[j]) { i += l - 1; j--; break; }
            if (j + l < m && s1[i] == s2[j + l]) { i--; j += l - 1; break; }
          }
        }
        i++;
        j++;
      }
      max += k;
      // Identical strings give 0, and fully different strings of the same length give that length.
      return Math.Max(n, m) - max;
    }
    #endregion
  }
}
