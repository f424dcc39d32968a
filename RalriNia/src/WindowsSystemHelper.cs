/*
 * Wraps a set of Windows queries and actions for the rest of the program: an admin check, OS
 * detection from the build number, a shell icon refresh, killing processes by name, listing
 * available cleaners, a dark window title bar through DWM, reading browser associations from the
 * registry, and stopping or starting services. The methods are independent and share no state, so
 * no call order is needed. Most of them catch exceptions, log through LoggerService and return a
 * fallback such as false or "Unknown". ServiceStart and most of KillProcessById let errors reach
 * the caller.
 */
using System.Diagnostics;
using System.Linq;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Interop;
using System.Security.Principal;
using Microsoft.Win32;

using Shared.Services;

public class WindowsSystemHelper
{
    /// <summary>
    /// Created once in the constructor; no method of this class reads it.
    /// </summary>
    public EnvironmentProbe Probe;

    /// <summary>
    /// With the IDLIST flag and both item pointers zero, this event tells the shell that file
    /// associations changed as a whole.
    /// </summary>
    private const uint SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0;

    private const int DWMWA_CAPTION_COLOR = 35;
    private const int DWMWA_TEXT_COLOR = 36;
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
    /// <summary>
    /// All bits set, which is -1 as an int; the unchecked cast is needed because 0xFFFFFFFF is
    /// outside the int range.
    /// </summary>
    private const int DWMWA_COLOR_DEFAULT = unchecked((int)0xFFFFFFFF);

    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>
    /// PreserveSig hands back the HRESULT as an int instead of throwing; the callers here ignore
    /// it.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

    /// <summary>
    /// Only major version 10 is mapped, with the build number separating 10 from 11.
    /// </summary>
    public enum WindowsVersion
    {
        Windows10,
        Windows11,
        UnKnown
    }

    public WindowsSystemHelper()
    {
        Probe = new EnvironmentProbe();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsAdmin()
    {
        try
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "[Functions] Failed to check admin privileges");
            return false;
        }
    }

    /// <summary>
    /// Pointers are 8 bytes in a 64-bit process and 4 in a 32-bit one.
    /// </summary>
    public bool Is64BitProcess
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => IntPtr.Size == 8;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsWindows11()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Version v = Environment.OSVersion.Version;
                // Build 22000 is the boundary: 10.0.22000 gives true and 10.0.19045 gives false.
                return v.Major == 10 && v.Build >= 22000?true:false;
            }
            return false;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "[Functions] Failed to check Windows version");
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public WindowsVersion GetWindowsOSVersion()
    {
        OperatingSystem osInfo = Environment.OSVersion;
        
        Version version = osInfo.Version;
        // Uses the same 22000 threshold as IsWindows11, so the two agree; any major version other
        // than 10 gives UnKnown. There is no platform check here.
        if (version.Major == 10 && version.Build < 22000)
        {
            return WindowsVersion.Windows10;
        }
        else if (version.Major == 10 && version.Build >= 22000)
        {
            return WindowsVersion.Windows11;
        }
        else
        {
            return WindowsVersion.UnKnown;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int RefreshWindowsIconCacheAndTrayIconCache()
    {
        // Makes the shell reload association data such as icons; the result is always 0.
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KillProcessById(string ProcessName)
    {
        try
        {
            bool success = true;
            // A null or empty name counts as success without touching any process.
            if (string.IsNullOrEmpty(ProcessName))
            {
                return success;
            }

            // The name is matched without an extension, as in "notepad" rather than "notepad.exe".
            Process[] processes = Process.GetProcessesByName(ProcessName);
            if (!processes.Any())
            {
                return true;
            }

            foreach (Process process in processes)
            {
                try
                {
                    // Waiting after Kill means the process has exited before the loop moves on. A
                    // failure on one process sets the result to false but does not stop the
                    // others.
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }

    public Dictionary<string, List<string>> CollectAvailableCleanTasks(List<Type> steps)
    {
        Dictionary<string, List<string>> availableTasks = new Dictionary<string, List<string>>();
        foreach (var taskType in steps)
        {
            // Each type is built with its parameterless constructor and cast to CleanerBase. Two
            // available cleaners with the same Name make Add throw, which is not caught here.
            var task = (CleanerBase)Activator.CreateInstance(taskType)!;
            if (task.IsAvailable())
            {
                availableTasks.Add(task.Name, task.AssociatedPaths);
            }
        }

        return availableTasks;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MakeDarkTitle(Window window, int enabled)
    {
        // The handle stays zero until the WPF window has its native window, and in that case
        // nothing is changed.
        IntPtr windowwork = new WindowInteropHelper(window).Handle;
        if (windowwork != IntPtr.Zero)
        {
            int enable = enabled;
            // A nonzero value turns on the dark title bar and 0 turns it off; the text colour is
            // then reset to the system default.
            DwmSetWindowAttribute(windowwork, DWMWA_USE_IMMERSIVE_DARK_MODE, ref enable, Marshal.SizeOf(typeof(int)));
            int use = DWMWA_COLOR_DEFAULT;
            DwmSetWindowAttribute(windowwork, DWMWA_TEXT_COLOR, ref use, Marshal.SizeOf(typeof(int)));
        }
    }

    // Gets the File Type Association
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetFTA()
    {
        try
        {
            // The ProgID from the .url UserChoice is looked up under
            // HKCR\<ProgID>\shell\open\command. Splitting on quotes keeps the first segment, so
            // "\"C:\Apps\b.exe\" \"%1\"" gives C:\Apps\b.exe. An unquoted command is returned
            // whole, arguments included.
            string fileExts = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\.url";
            string userChoice = fileExts + "\\UserChoice";
            using RegistryKey openShell = Registry.CurrentUser.OpenSubKey(userChoice);
            if (openShell != null)
            {
                string progId = openShell.GetValue("ProgID").ToString();

                using RegistryKey openSubkey = Registry.ClassesRoot.OpenSubKey(progId + "\\shell\\open\\command");
                if (openSubkey != null)
                {
                    string open = openSubkey.GetValue(null).ToString();
                    open = open.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries)[0];
                    return open;
                }
            }
            // Reached when either key is missing; the throw sends control to the catch, which logs
            // and returns "Unknown".
            throw new InvalidOperationException("Failed to retrieve Default Web Browser");
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "[Functions] Failed to read Default Web Browser");
            return "Unknown";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDefaultBrowser()
    {
        try
        {
            using RegistryKey current = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            using RegistryKey rksecond = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
            using RegistryKey rk1 = current.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", RegistryKeyPermissionCheck.ReadSubTree);
            using RegistryKey rk2 = rksecond.OpenSubKey(@"Applications", RegistryKeyPermissionCheck.ReadSubTree);

            // The 64-bit registry view is used even from a 32-bit process. GetValue returns
            // "IE.HTTP" when the Progid value is absent, so the first branch is taken whenever rk1
            // opened.
            object OpenWithForHttp = rk1.GetValue("Progid", "IE.HTTP");
            object OpenWithForHttpDefault = rk2.GetValue("Progid", "");
            if (OpenWithForHttp != null)
            {
                return OpenWithForHttp.ToString();
            }
            else if (OpenWithForHttpDefault != null)
            {
                return OpenWithForHttpDefault.ToString();
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "[Functions] Failed to read Windows Native Default Web Browser");
            return "Unknown";
        }

        return "InternetExplorer";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ServiceStop(string serviceName, int maxAttempts = 3, int timeoutMs = 500)
    {
        try
        {
            var service = new ServiceController(serviceName);
            // With the defaults (3 attempts, 500 ms each), waiting lasts about 1.5 s at most. Stop
            // is only sent when the service is Running, so a StopPending service is simply waited
            // on.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                if (service.Status == ServiceControllerStatus.Stopped) return true;
                if (service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                }
                // When the wait runs out, WaitForStatus throws a TimeoutException. It is caught
                // here, so a timeout moves on to the next attempt rather than ending the loop.
                try
                {
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMs));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                }
                // Refresh clears cached property values, so the check reads the service's current
                // state.
                service.Refresh();
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
            }
            return false; 
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access denied is logged as a warning rather than an error, but it still returns
            // false.
            LoggerService.LogWarning(ex, $"[Functions] Access denied while stopping service '{serviceName}'");
            return false;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"[Functions] Failed to stop service '{serviceName}'");
            return false;
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServiceStart(string serviceName)
    {
        var service = new ServiceController(serviceName);
        // Running or StartPending services are left alone. Otherwise it starts the service and
        // waits up to 10 s; a timeout or an unknown service throws to the caller.
        if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
        {
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10.0));
        }
    }
}
