/*
 * Settings page for general options: it fills a language picker from the available UI languages,
 * writes the picked language code into the shared settings, and shows a restart button that saves
 * and relaunches the executable. Settings are also saved whenever the page unloads. Separate
 * helpers add or remove the running executable under the current user's Windows Run registry key,
 * which launches it at logon.
 */
using Shared.Model.Settings;
using RalriNia.Controller.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Shared.Services;

namespace RalriNia.View.Pages.Setting;

public partial class PageGeneral : Page
{
    #region Init
    private ProgramSettings programSettings;

    public PageGeneral(ProgramSettings programSettings)
    {
        InitializeComponent();

        this.programSettings = programSettings;
        // The restart button gets its localized caption here; in this class, only
        // cbLanguage_SelectionChanged makes it visible.
        tbNeedRestartProgram.Content = LocService.GetString("NeedRestartProgram");

        // Loaded fills the language list each time the page is shown, and Unloaded saves settings,
        // so navigating away keeps a chosen language even without a restart.
        this.Loaded += MainWindow_Loaded;
        this.Unloaded += Page_Unloaded;
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        LoadLanguages();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        SettingsUtility.SaveSettings();
    }
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddToStartup(string appName)
    {
        // The full path of the running executable becomes the Run value, so Windows starts this
        // same file at logon.
        string appPath = Process.GetCurrentProcess().MainModule!.FileName!;

        if (!File.Exists(appPath))
        {
            LoggerService.LogError(@"The application file does not exist.");
            return;
        }

        // The second argument opens the key for writing; OpenSubKey returns null if the key cannot
        // be opened.
        using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
        {
            if (runKey == null)
            {
                LoggerService.LogError(
                    "Unable to access the Windows startup registry key.");
                return;
            }

            try
            {
                // SetValue overwrites any existing value named appName, so repeated calls leave a
                // single entry.
                runKey.SetValue(appName, appPath);
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex,
                    "Unable to add the application to startup.");
            }
            finally
            {
                runKey.Close();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveFromStartup(string appName)
    {
        RegistryKey runKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
        if (runKey == null)
        {
            LoggerService.LogError(
                "No permissions to write registry keys.");
            return;
        }

        try
        {
            // DeleteValue(string) throws when the value is absent, so presence is checked first
            // and a missing entry is not an error.
            if (runKey.GetValue(appName) != null)
            {
                runKey.DeleteValue(appName);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Unable to remove the app from startup.");
        }
        finally
        {
            runKey.Close();
        }
    }

    #region Languages

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadLanguages()
    {
        // Each item is a key/value pair: Value is shown to the user, while Key (the language code)
        // is the selected value matched against the stored Lang.
        cbLanguage.ItemsSource = SettingsUtility.DictAvailableUILangs;

        cbLanguage.DisplayMemberPath = "Value";
        cbLanguage.SelectedValuePath = "Key";

        // The handler is detached while the stored language is preselected, so that selection is
        // not treated as a user change and does not show the restart button; the -= also prevents
        // a double subscription when Loaded fires again.
        cbLanguage.SelectionChanged -= cbLanguage_SelectionChanged;

        cbLanguage.SelectedValue = SettingsUtility.GetSettings().Lang;

        cbLanguage.SelectionChanged += cbLanguage_SelectionChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null selection fails the pattern test and changes nothing.
        if (cbLanguage.SelectedValue is string result)
        {
            SettingsUtility.GetSettings().Lang = result;
            tbNeedRestartProgram.Visibility = Visibility.Visible;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void tbNeedRestartProgram_Click(object sender, RoutedEventArgs e)
    {
        string currentExe = Process.GetCurrentProcess().MainModule!.FileName!;

        // Settings are saved before the new process starts, so the relaunched instance reads the
        // new language.
        SettingsUtility.SaveSettings();

        Process.Start(new ProcessStartInfo
        {
            FileName = currentExe,
            UseShellExecute = true
        });

        System.Windows.Application.Current.Shutdown();
    }

    #endregion
}
