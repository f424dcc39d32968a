using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;


public partial class StartupFolderScanner : IStartupEntryScanner
{
    /// <summary>
    /// The entries' Location: the hive (HKCU or HKLM) and the StartupApproved key that holds
    /// their on/off values.
    /// </summary>
    private readonly string _location;
    private readonly string _folderPath;
    private readonly ProgramInfoResolver _programInfoResolver;
    private readonly ComFileInfoReader _fileInfoReader;

    private const string StartupApprovedFolderKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\StartupFolder";

    public StartupFolderScanner(string location, string folderPath, ProgramInfoResolver programInfoResolver, ComFileInfoReader fileInfoReader)
    {
        _location = location;
        _folderPath = folderPath;
        _programInfoResolver = programInfoResolver;
        _fileInfoReader = fileInfoReader;
    }

    /// <summary>
    /// Each file in the folder is one entry, named by its file name (the StartupApproved value
    /// name); a shortcut's target is read through the Shell.
    /// </summary>
    public IEnumerable<StartupEntry> EnumerateStartupEntries(HashSet<string> seen)
    {
        List<StartupEntry> list = new List<StartupEntry>();
        if (!Directory.Exists(_folderPath))
        {
            return list;
        }
        var approval = new StartupApprovalChecker(_location.StartsWith("HKLM") ? Registry.LocalMachine : Registry.CurrentUser, StartupApprovedFolderKey);
        foreach (string file in Directory.GetFiles(_folderPath))
        {
            try
            {
                string name = GetFileNameSafe(file);
                // desktop.ini is the folder's own settings file, not a program.
                if (name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase) || seen.Contains(name.ToLowerInvariant()))
                {
                    continue;
                }
                string target = Path.GetExtension(file).Equals(".lnk", StringComparison.OrdinalIgnoreCase)
                    ? _fileInfoReader.ReadFileProperties(file).Item1
                    : file;
                if (string.IsNullOrEmpty(target))
                {
                    continue;
                }
                StartupEntry entry = new StartupEntry
                {
                    Caption = _programInfoResolver.GetVersionAndDescription(target, Path.GetFileNameWithoutExtension(name)).Item2,
                    ExecutablePath = target,
                    IsEnabled = approval.IsApproved(name),
                    Location = _location,
                    StartupApprovedTag = name
                };
                list.Add(entry);
                seen.Add(name.ToLowerInvariant());
                RalriNia.View.Pages.Base.PageScaning.UpdateGroupName(entry.Caption);
            }
            catch (Exception)
            {
            }
        }
        return list;
    }

    /// <summary>
    /// Falls back to the raw path when Path.GetFileName throws, for example on characters that are
    /// not valid in a path.
    /// </summary>
    private string GetFileNameSafe(string path)
    {
        try
        {
            return Path.GetFileName(path);
        }
        catch
        {
            return path;
        }
    }
}
