namespace Shared.Model.Enums
{
    /// <summary>
    /// Tag of a menu group: which page and which cleaners serve it.
    /// </summary>
    public enum EnumCleanerMenu
    {
        SmartScan,
        WindowsTrash,
        Browsers,
        Mails,
        Downloads,
        Recycle,
        UninstallerApp,
        StartUp,
        DuplicateFiles,
        SystemCache,
        SafeToDelete,
        UnwantedPrograms,
        LargeOldFiles,
        AllFiles,
        Registry,
        Garbage_Complex
    }

    /// <summary>
    /// What a cleaner run does: find the garbage, or delete it.
    /// </summary>
    public enum GaldeVexMode
    {
        Analize,
        Clearing
    }

    /// <summary>
    /// How FileUtility.DeleteByPath treats its path.
    /// </summary>
    public enum DeleteMode
    {
        deleteFile,
        clearDirectory,
        clearFilesInDir,
        glob,
        deleteDirectory
    }

    public enum StatisticsMode
    {
        isRegistry
    }
}
