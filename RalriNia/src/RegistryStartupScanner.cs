using System.Runtime.CompilerServices;
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ServiceProcess;
using System.IO;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.ExceptionServices;
using SearchOption = System.IO.SearchOption;


public partial class RegistryStartupScanner : IStartupEntryScanner
{
    private readonly ProgramInfoResolver _programInfoResolver;
    private readonly string _subKeyPath;
    private readonly RegistryKey _rootKey;
    private readonly string _location;

    private const string StartupApprovedRunKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
    private const string StartupApprovedRun32Key = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32";
    private const string Wow64RunKey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";

    public RegistryStartupScanner(ProgramInfoResolver programInfoResolver, string subKeyPath, RegistryKey rootKey, string location)
    {
        _programInfoResolver = programInfoResolver;
        _subKeyPath = subKeyPath;
        _rootKey = rootKey;
        _location = location;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<StartupEntry> EnumerateStartupEntries(HashSet<string> seen)
    {
        List<StartupEntry> list = new List<StartupEntry>();
        // The key is opened read-only. A missing key gives an empty list rather than an error.
        using (RegistryKey registryKey = _rootKey.OpenSubKey(_subKeyPath, false))
        {
            if (registryKey == null)
            {
                return list;
            }
			foreach (string valueName in registryKey.GetValueNames())
            {
                try
                {
                    // The unnamed default value and names already recorded are skipped.
                    if (string.IsNullOrEmpty(valueName) || seen.Contains(valueName.ToLowerInvariant()))
                    {
                        continue;
                    }
                    // A value that is not a string is turned into text through ToString. A null or
                    // empty result is skipped.
                    string value = registryKey.GetValue(valueName)?.ToString();
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    // A command line with no path that can be resolved is left out.
                    string executablePath = new RalriNia.Controller.Utilities.WindowsUtility().SeparateArgsFromCommand(value)?.FileName;
                    if (string.IsNullOrEmpty(executablePath))
                    {
                        continue;
                    }
                    bool isEnabled = new StartupApprovalChecker(_rootKey, string.Equals(_subKeyPath, Wow64RunKey, StringComparison.OrdinalIgnoreCase)
                        ? StartupApprovedRun32Key : StartupApprovedRunKey).IsApproved(valueName);
                    string description = _programInfoResolver.GetVersionAndDescription(executablePath, valueName).Item2;
                    StartupEntry entry = new StartupEntry
                    {
                        Caption = description,
                        ExecutablePath = executablePath,
                        IsEnabled = isEnabled,
                        Location = _location,
                        StartupApprovedTag = valueName
                    };
                    list.Add(entry);
                    // The name is recorded only after the entry is added, so a failed entry can
                    // still be matched by a later scanner.
                    seen.Add(valueName.ToLowerInvariant());
                    // Shows the caption of the current entry on the scanning page as progress.
                    RalriNia.View.Pages.Base.PageScaning.UpdateGroupName(entry.Caption);
                }
                catch (Exception)
                {
                }
            }
			return list;
        }
    }
}
