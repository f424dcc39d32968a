/*
 * Collects Windows helpers: elevation and OS-version checks, shell and DWM calls through P/Invoke,
 * process termination, and running-app detection through BaseCleaner types. It also covers UI
 * language selection, splitting a command line into executable and arguments, and registry lookups
 * for the default browser and machine GUID. SetLanguadgeUI reads and saves through
 * SettingsUtility's cached settings, so LoadSettings must have run. In turn, SettingsUtility's
 * static constructor creates an instance to call GetDeviceUUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using RalriNia.Controller.Cleaners;
using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Model;
using RalriNia.Model.Uninstaller;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace RalriNia.Controller.Utilities
{
    public class WindowsUtility
    {
        #region Interop

        /// <summary>
        /// SHCNE_ASSOCCHANGED tells the shell that file associations changed so it refreshes them;
        /// for this event both item pointers are passed as zero.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private const uint SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;

        /// <summary>
        /// Returns an HRESULT, which SetWinHeaderColor ignores.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        #endregion
        public WinRegistryUtility winRegistry;
        public WindowsUtility() 
        {
            winRegistry = new WinRegistryUtility();
        }

        public bool IsAdmin()
        {
            try
            {
                using var windowsIdentity = WindowsIdentity.GetCurrent();
                var windowsPrincipal = new WindowsPrincipal(windowsIdentity);

                return windowsPrincipal
                    .IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error determining if user has administrator rights");
                return false;
            }
        }

        /// <summary>
        /// Pointer size reflects the process, so a 32-bit process on 64-bit Windows reads false.
        /// </summary>
        public bool Is64BitProcess => IntPtr.Size == 8;

        public bool IsSupportedOS()
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var version = Environment.OSVersion.Version;

                    // Windows 11 also reports major version 10, so it passes; any other major
                    // version fails.
                    return version is
                    {
                        // Windows 10 is 10.0.*
                        Major: 10, 

                        // 10240 = first Win10 release; anything below is unsupported
                        Build: >= 10240
                    };  
                }
                
                return false;
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error determining OS version");
                return false;
            }
        }

        public enum EnumWindowsVersion
        {
            Windows10,
            Windows11,
            UnKnown
        }

        public EnumWindowsVersion GetWindowsVersion()
        {
            var operatingSystem = Environment.OSVersion;
            var version = operatingSystem.Version;

            // Build 22000 is the boundary: 19045 maps to Windows10, 22631 to Windows11.
            if (version.Major == 10 && version.Build < 22000)
            {
                return EnumWindowsVersion.Windows10;
            }
            else if (version.Major == 10 && version.Build >= 22000)
            {
                return EnumWindowsVersion.Windows11;
            }
            else
            {
                return EnumWindowsVersion.UnKnown;
            }
        }

        public int ShellChangeNotify()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            return 0;
        }

        public bool KillProcess(string processName)
        {
            try
            {
                // An empty name and no matching process both count as success. A process that
                // cannot be killed sets false, but the loop goes on with the rest. WaitForExit has
                // no timeout, and only OperationCanceledException is caught here.
                var success = true;
                
                if (string.IsNullOrEmpty(processName))
                {
                    return success;
                }

                var processes = Process.GetProcessesByName(processName);
                
                if (!processes.Any())
                {
                    return true;
                }
                
                foreach (var p in processes)
                {
                    try
                    {
                        p.Kill();
                        p.WaitForExit();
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

        public Dictionary<string, string> CheckAppsIsRunning(List<Type> cleanerTypes)
        {
            Dictionary<string, string> runningApps = [];

            foreach (var cleanerType in cleanerTypes)
            {
                // Each type must derive from BaseCleaner and have a public parameterless
                // constructor, or the cast or Activator throws.
                var cleaner = (BaseCleaner) Activator.CreateInstance(cleanerType);
                if (cleaner.IsRunning())
                {
                    // Add throws if two running cleaners report the same AppName.
                    runningApps.Add(cleaner.AppName, cleaner.ProcessName);
                }
            }

            return runningApps;
        }

        public void SetWinHeaderColor(Window window, int color)
        {
            // The handle is zero until the window has a native window, in which case nothing
            // changes.
            nint hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd != IntPtr.Zero)
            {
                int colorValue;

                colorValue = color;
                // Size is four bytes, the width of the int the attribute expects.
                DwmSetWindowAttribute(hwnd, DWMWA_CAPTION_COLOR, ref colorValue, Marshal.SizeOf(typeof(int)));

                // The caption text gets this fixed value whatever caption colour was passed.
                colorValue = 0xFFFFFF;
                DwmSetWindowAttribute(hwnd, DWMWA_TEXT_COLOR, ref colorValue, Marshal.SizeOf(typeof(int)));
            }
        }

        public void SetLanguadgeUI()
        {
            // Picks, in order, the saved language if it is available, then the current culture
            // name if available, then en-EN. Only the last two save, since the first leaves the
            // value unchanged. Example: saved empty and culture de-DE not available gives en-EN.
            try
            {
                var allowLangs = new ConfigCleaner().dictAvailableUILangs;
                var selectLang = SettingsUtility.GetSettings().Lang;
                var defLang = CultureInfo.CurrentCulture.Name;

                if (!string.IsNullOrEmpty(selectLang) && allowLangs.ContainsKey(selectLang))
                {
                    SettingsUtility.GetSettings().Lang = selectLang;
                    return;
                }
                
                if (allowLangs.ContainsKey(defLang))
                {
                    SettingsUtility.GetSettings().Lang = defLang;
                    SettingsUtility.SaveSettings();
                    return;
                }

                SettingsUtility.GetSettings().Lang = "en-EN";
                SettingsUtility.SaveSettings();
            } 
            catch (Exception e)
            {
                LoggerService.LogError(e, "error installing interface language");
                SettingsUtility.GetSettings().Lang = "en-EN";
            }
        }

        public ProcessStartCommand SeparateArgsFromCommand(string fullCommand)
        {
            // Null throws, blank text gives null, and text without any dot goes to
            // SeparateNonDottedCommand.
            if (fullCommand == null)
                throw new ArgumentNullException("fullCommand");
            fullCommand = fullCommand.Trim();
            if (string.IsNullOrEmpty(fullCommand))
                return null;
            int firstDotIndex = fullCommand.IndexOf('.');
            if (firstDotIndex < 0) //-no dots-
                return SeparateNonDottedCommand(fullCommand);

            int splitIndex;
            const StringComparison InCmp = StringComparison.InvariantCulture;

            int driveSeparatorIndex = fullCommand.IndexOf(":\\", InCmp);
            int firstSpaceIndex = fullCommand.IndexOf(' ');
            // Example: rundll32.exe C:\Windows\x.dll,Run has no invalid file-name character before
            // the drive, so it splits at the last space before C:, giving file rundll32.exe and
            // arguments starting at that space.
            if (firstSpaceIndex >= 0 && firstSpaceIndex < driveSeparatorIndex)
            {
                //space found before drive:\ maybe file name with space before the path
                int spaceBeforeDotIndex = fullCommand.IndexOfAny(SeparateArgsFromCommandInvalidChars,
                    0, driveSeparatorIndex - 1);
                if (spaceBeforeDotIndex < 0)
                {
                    int backSlashIndex = fullCommand.IndexOf('\\');
                    if (backSlashIndex >=0 && backSlashIndex > driveSeparatorIndex)
                    {
                        //-dot found before full file path, we must split on drive path
                        int indexOfLastSpaceBeforePath = fullCommand.LastIndexOf(' ', driveSeparatorIndex);
                        return new ProcessStartCommand(fullCommand.Substring(0, indexOfLastSpaceBeforePath).TrimEnd(Array.Empty<char>()), fullCommand.Substring(indexOfLastSpaceBeforePath));
                    }
                }

            }
            //-search for correct place to split in general case
            splitIndex = fullCommand.IndexOf('"', 0, firstDotIndex);
            //-handle . located inside " "
            if (splitIndex >= 0)
            {
                //-search for closing "
                splitIndex = fullCommand.IndexOf('"', splitIndex + 1);
                splitIndex += 1;//-we must set split after closing quote
            }
            if (splitIndex < 0)//-maybe we will not split on " end but we must find end of exe file name
            {
                // Unquoted case: walk the dots left to right until one counts as the executable's
                // extension. That is when the next invalid character or space after it comes
                // before any further backslash; the split then goes at the next space, or at that
                // character if there is none. For C:\my.dir\app.exe -q, the first dot is followed
                // by a backslash, so the walk resumes there and splits at the space after app.exe.
                int curindex = 0;
                while (true)
                {
                    //-first dot is extension dot
                    int dotIndex = fullCommand.IndexOf('.', curindex);
                    if (dotIndex < 0)
                        break;
                    int invalidFileNameIndex = fullCommand.IndexOfAny(SeparateArgsFromCommandInvalidChars, dotIndex);
                    int fileNameSpaceIndex = fullCommand.IndexOf(' ', dotIndex);
                    if (invalidFileNameIndex < 0)
                    {
                        // No space and no invalid character after this dot: no split, and the
                        // whole text becomes the file name.
                        if (fileNameSpaceIndex < 0)
                            break;//-last file name
                        else
                            invalidFileNameIndex = fileNameSpaceIndex;
                    }
                    //-check if valid file name ends with \ instead of space or invalid char
                    int subfolderIndex = fullCommand.IndexOf('\\', dotIndex);
                    if (invalidFileNameIndex < subfolderIndex || subfolderIndex < 0)//-good ending of file name without spaces in subfolders (i.e unquoted 'c:\windows.dirname\') ?
                    {
                        splitIndex = (fileNameSpaceIndex < 0) ? invalidFileNameIndex : fileNameSpaceIndex;
                        break; //-yes, we can split here
                    }
                    //-no good file name ends find next one basing on last \ symbol
                    int nextExtIndex = fullCommand.IndexOfAny(SeparateArgsFromCommandInvalidChars, invalidFileNameIndex + 1);

                    int nextSubfolderIndex = fullCommand.IndexOf('\\', invalidFileNameIndex + 1);
                    if (nextExtIndex > 0 && (nextSubfolderIndex < 0 || nextExtIndex < nextSubfolderIndex))
                    {
                        int nextPointIndex = fullCommand.IndexOf('.', invalidFileNameIndex + 1);
                        if (nextPointIndex < 0 || nextExtIndex < nextPointIndex)
                        {
                            splitIndex = (fileNameSpaceIndex < 0) ? invalidFileNameIndex : fileNameSpaceIndex;
                            break; //-yes, we can split here
                        }                       
                    }

                  curindex = subfolderIndex;
                }
            }
            return SeparateCommand(fullCommand, splitIndex);
        }

        /// <summary>
        /// Path's invalid file-name characters (on Windows: quote, slashes, colon, wildcards,
        /// control characters and others) plus comma and semicolon; a space is not among them.
        /// </summary>
        private readonly char[] SeparateArgsFromCommandInvalidChars = [.. 
          Path.GetInvalidFileNameChars()
          .Concat([',', ';'])];
        
        /// <summary>
        /// A split index outside the string means no arguments; otherwise both sides are
        /// whitespace-trimmed, and quotes are stripped only from the ends of the file name.
        /// </summary>
        private ProcessStartCommand SeparateCommand(string fullCommand, int splitIndex)
        {
            string fileName;
            string arguments = string.Empty;

            if (splitIndex < 0 || splitIndex >= fullCommand.Length)
            {
                fileName = fullCommand;
            }
            else
            {
                fileName = fullCommand.Substring(0, splitIndex).TrimEnd(Array.Empty<char>());
                arguments = fullCommand.Substring(splitIndex).TrimStart(Array.Empty<char>());
            }

            fileName = fileName.Trim(['"']);
            return new ProcessStartCommand(fileName, arguments);
        }

        /// <summary>
        /// Searching starts after :\ so the drive colon is skipped, unless an invalid character
        /// appears before the drive. The first invalid character other than backslash must follow a
        /// space: C:\tools\app /s gives C:\tools\app and /s. With no such character the whole text,
        /// quotes stripped, is the file name; otherwise FormatException is thrown.
        /// </summary>
        private ProcessStartCommand SeparateNonDottedCommand(string fullCommand)
        {           
            const StringComparison InCmp = StringComparison.InvariantCulture;          
            int driveSeparatorIndex = fullCommand.IndexOf(":\\", InCmp);
            int searchShift = driveSeparatorIndex < 0 ? 0 : driveSeparatorIndex + 2; //:\ symbols
            char[] invalidCharsExceptBackslash = [.. SeparateArgsFromCommandInvalidChars.Except(['\\'])];
            if (searchShift > 0 && fullCommand.IndexOfAny(invalidCharsExceptBackslash, 0, searchShift - 2) >= 0)
              searchShift = 0;
            int fileNameSpaceIndex = fullCommand.IndexOfAny(invalidCharsExceptBackslash, searchShift);
            if (fileNameSpaceIndex < 0) return new ProcessStartCommand(fullCommand.Trim(['"'])); //-No spaces
            else if (fileNameSpaceIndex > 0 && fullCommand[fileNameSpaceIndex - 1] == ' ') 
                return new ProcessStartCommand(fullCommand.Substring(0, fileNameSpaceIndex - 1).TrimEnd(Array.Empty<char>()), fullCommand.Substring(fileNameSpaceIndex));
            else throw new FormatException("Error\n" + fullCommand);
        }

        public string GetDefaultBrowserPath()
        {
            // Reads the http UserChoice ProgId, then that ProgId's open command under
            // HKEY_CLASSES_ROOT, and keeps the first non-empty piece between quote characters:
            // "C:\B\b.exe" --x %1 yields C:\B\b.exe. A missing key or value ends in the catch and
            // gives an empty string.
            try
            {
              string protocol = "http";
              string userChoiceKey = $@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\{protocol}\UserChoice";

              using (RegistryKey userChoice = Registry.CurrentUser.OpenSubKey(userChoiceKey))
              {
                if (userChoice != null)
                {
                  string progId = userChoice.GetValue("ProgId").ToString();

                  using (RegistryKey progIdKey = Registry.ClassesRoot.OpenSubKey($@"{progId}\shell\open\command"))
                  {
                    if (progIdKey != null)
                    {
                      string command = progIdKey.GetValue(null).ToString();
                      command = command.Split(['"'], StringSplitOptions.RemoveEmptyEntries)[0]; // Убирает кавычки и параметры
                      return command;
                    }
                  }
                }
              }

              throw new InvalidOperationException("Not found default browser in system");
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error");
                return "";
            }
        }

        public string GetDeviceUUID()
        {
            // If the Cryptography key cannot be opened in either registry view, GetValue throws
            // and the result is an empty string. If the 64-bit key lacks MachineGuid, the text
            // default is returned.
            try
            {
                using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey peerKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using RegistryKey subKey = localKey.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);
                using RegistryKey peerSubKey = peerKey.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);
                object regValue = subKey.GetValue("MachineGuid", "default");
                object peerValue = peerSubKey.GetValue("MachineGuid", "default");

                if (regValue != null)
                {
                    return regValue.ToString();
                }

                if (peerValue != null) 
                {
                    return peerValue.ToString();
                }
            }
            catch (Exception exe)
            {
                LoggerService.LogError(exe, "Error getting device UUID for app activation");
                return "";
            }

            return "";
        }
    }
}
