/*
 * Writes the Explorer StartupApproved flag for a startup entry so it shows as enabled or disabled,
 * choosing the hive and subkey from the entry's Location. SetDialogOwner must be called with a
 * visual from the main window before a permission failure can show its error dialog, because the
 * dialog's owner is found from that stored visual.
 */
using RalriNia;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using Shared.Services;
using System;
using System.Windows;
using Microsoft.Win32;

public class StartupApprovalManager
{
    private const string RunKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run";
    private const string StartupFolderKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\StartupFolder";
    private static DependencyObject _rootVisual;
    public bool SaveAutorunRegistry(StartupEntry item, bool enable)
    {
        // Entries without an approval tag need no write and report success.
        if (string.IsNullOrEmpty(item.StartupApprovedTag))
            return true;
        // Any location not starting with HKLM, including startup-folder entries, is written under
        // the current-user hive.
        RegistryKey baseKey = item.Location.StartsWith("HKLM") ? Registry.LocalMachine : Registry.CurrentUser;
        // Startup-folder entries are approved under StartupFolder, 32-bit Run entries under Run32.
        string subKey = item.Location.EndsWith("StartupFolder") ? StartupFolderKeyPath
            : item.Location.Contains("Wow6432Node") ? RunKeyPath + "32" : RunKeyPath;
        return this.TryUpdateRegistryKey(baseKey, subKey, item.StartupApprovedTag, enable, item);
    }
    public static void SetDialogOwner(DependencyObject rootVisual)
    {
        if (StartupApprovalManager._rootVisual != rootVisual)
            StartupApprovalManager._rootVisual = rootVisual;
    }
    private bool TryUpdateRegistryKey(RegistryKey baseKey, string subKey, string name, bool enable, StartupEntry item)
    {
        try
        {
            using (RegistryKey writableKey = baseKey.OpenSubKey(subKey, true))
            {
                if (writableKey != null)
                {
                    // The value is twelve bytes: the first is 2 when enabling and 3 when
                    // disabling, and the other eleven stay zero.
                    byte[] bytes = new byte[12];
                    bytes[0] = enable ? (byte)2 : (byte)3;
                    writableKey.SetValue(name, bytes, RegistryValueKind.Binary);
                    return true;
                }
                // A missing subkey is reported as failure and is not created.
                return false;
            }
        }
        catch (System.Security.SecurityException)
        {
            // Only a security exception shows a message to the user, raised on the UI thread
            // through the dispatcher. Any other exception just returns false.
            Application.Current.Dispatcher.Invoke((Action)(() =>
                new WindowErrorShow((MainWindow)Window.GetWindow(StartupApprovalManager._rootVisual), LocService.GetString("OperationFailedMsg"), "LandeLio").ShowDialog()));
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
