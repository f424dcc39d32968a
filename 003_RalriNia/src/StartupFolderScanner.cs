using System.Runtime.CompilerServices;
using Shared.Model.Files;
using Microsoft.Win32;
using System.IO;


public partial class StartupFolderScanner : IStartupEntryScanner
{
    private readonly string _fileName;
    private readonly string _folderPath;
    private readonly ProgramInfoResolver _programInfoResolver;
    private readonly ComFileInfoReader _fileInfoReader;

    private const string StartupApprovedFolderKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\StartupFolder";

    public StartupFolderScanner(string fileName, string folderPath, ProgramInfoResolver serviceScanner, ComFileInfoReader shButil)
    {
        _fileName = fileName;
        _folderPath = folderPath;
        _programInfoResolver = serviceScanner;
        _fileInfoReader = shButil;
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
