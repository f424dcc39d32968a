using System.Globalization;
using System.Resources;

namespace Shared.Services
{
    /// <summary>
    /// The program's texts by key, in the UI culture (Properties/Strings.resx holds the English ones).
    /// </summary>
    public static class LocService
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("Shared.Properties.Strings", typeof(LocService).Assembly) { IgnoreCase = true };

        /// <summary>
        /// A key with no text gives the key itself.
        /// </summary>
        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }

    /// <summary>
    /// Keys of texts that the pages name through these classes rather than as literals.
    /// </summary>
    public static class EngStringResource
    {
        public static string RemovingSearchObjects => LocService.GetString(nameof(RemovingSearchObjects));
    }

    public static class ResourcesKeys
    {
        public static class General
        {
            public const string Cancel = "General_Cancel";
            public const string Continue = "General_Continue";
            public const string SortedBy = "General_SortedBy";
            public const string ProgramName = "General_ProgramName";
        }

        public static class ControlModules
        {
            public static class Uninstaller
            {
                public const string UninstallerAppsPage_AppsGroupPage_AscendingOrder = nameof(UninstallerAppsPage_AppsGroupPage_AscendingOrder);
                public const string UninstallerAppsPage_AppsGroupPage_DefaultDescription = nameof(UninstallerAppsPage_AppsGroupPage_DefaultDescription);
                public const string UninstallerAppsPage_AppsGroupPage_DescendingOrder = nameof(UninstallerAppsPage_AppsGroupPage_DescendingOrder);
                public const string UninstallerAppsPage_AppsGroupPage_Sort_Date = nameof(UninstallerAppsPage_AppsGroupPage_Sort_Date);
                public const string UninstallerAppsPage_AppsGroupPage_Sort_Name = nameof(UninstallerAppsPage_AppsGroupPage_Sort_Name);
                public const string UninstallerAppsPage_AppsGroupPage_Sort_Size = nameof(UninstallerAppsPage_AppsGroupPage_Sort_Size);
                public const string UninstallerAppsPage_AppsInfoPage_Cancel_Info_Continue_Text = nameof(UninstallerAppsPage_AppsInfoPage_Cancel_Info_Continue_Text);
                public const string UninstallerAppsPage_AppsInfoPage_Cancel_Info_Text = nameof(UninstallerAppsPage_AppsInfoPage_Cancel_Info_Text);
                public const string UninstallerAppsPage_DeleteApp_QuestionText = nameof(UninstallerAppsPage_DeleteApp_QuestionText);
                public const string UninstallerAppsPage_RemoveApp_QuestionText = nameof(UninstallerAppsPage_RemoveApp_QuestionText);
                public const string UninstallerAppsPage_TryRemoveAppFromRegedit_DefaultError = nameof(UninstallerAppsPage_TryRemoveAppFromRegedit_DefaultError);
                public const string UninstallerAppsPage_TryUninstallApp_DefaultError = nameof(UninstallerAppsPage_TryUninstallApp_DefaultError);
            }
        }
    }
}

namespace Shared.Properties
{
    public static class NameResources
    {
        public const string IncorredEmailHeader = nameof(IncorredEmailHeader);
    }
}
