using RalriNia.Controller.Utilities;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace RalriNia.Core.Loc
{
    public static class LocUtilities
    {
        /// <summary>
        /// The language chosen in the settings becomes the UI culture that LocService reads, and
        /// the window's language. With no language chosen the system's stays.
        /// </summary>
        public static void SetCulture(Window window)
        {
            var lang = (SettingsUtility.GetSettings() ?? SettingsUtility.LoadSettings()).Lang;
            if (!string.IsNullOrEmpty(lang))
            {
                var culture = new CultureInfo(lang);
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            window.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
        }
    }
}
