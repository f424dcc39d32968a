namespace RalriNia.Model.Uninstaller;

/// <summary>
/// How an installed program is removed: by MsiExec, by its own uninstaller (or deleting its
/// record), or as a Windows Store package.
/// </summary>
public enum UninstallerType
{
    Unknown,
    Msiexec,
    SimpleDelete,
    Windows
}
