/*
 * Runs the settings dialog: it fills the menu buttons with MainMenuItem data, loads the program
 * settings, and on load opens either the auth or the license section depending on the UI culture
 * check. Clicking a menu button loads a matching page into MainFrameContent, and the general and
 * scan pages receive the same ProgramSettings object. Closing saves that object and hides the
 * parent window's overlay, which the constructor showed. The culture check is made in two places,
 * filling the buttons and choosing the first section, and both must agree.
 */
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.Pages.Setting;
using RalriNia.Model.ComponentModel;
using Shared.Model.Settings;
using Shared.Services;
using RalriNia.Controller.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.DialogWindow.JSettings
{
    public partial class WindowSettings : Window, IJWindow
    {
        /// <summary>
        /// Loaded once in the constructor, then handed to the general and scan pages and saved on
        /// closing, so whatever those pages change on this object is what gets written.
        /// </summary>
        private ProgramSettings programSettings;
        /// <summary>
        /// Window dimmed while this dialog exists; its overlay is shown in the constructor and
        /// collapsed again on closing.
        /// </summary>
        private IJWindow parentWindow;

        public WindowSettings(IJWindow parentWindow)
        {
            // The named buttons are created here, so FillMenuDataContent must run after this call.
            InitializeComponent();

            FillMenuDataContent();
            programSettings = SettingsUtility.GetSettings();

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;

            this.parentWindow = parentWindow;
            // The overlay is shown at construction, so creating this window without ever showing
            // it leaves the parent dimmed, because only Closing clears it.
            parentWindow.SetOverlay(Visibility.Visible);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RalriNia.Core.Loc.LocUtilities.SetCulture(this);

            // Both are hidden first so that exactly one of the two is visible after the branch
            // below.
            btnAuth.Visibility = btnLicense.Visibility = Visibility.Collapsed;

            // Same check as in FillMenuDataContent, so the button shown here is the one that was
            // given a DataContext.
            if (AuthManagment.Instance.IsRuUICulture())
            {
                // Raising Click runs the button's click handling to pick the first page, then
                // IsChecked makes the button's selected state match.
                btnAuth.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                btnAuth.IsChecked = true;
                btnAuth.Visibility = Visibility.Visible;
            }
            else
            {
                btnLicense.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                btnLicense.IsChecked = true;
                btnLicense.Visibility = Visibility.Visible;
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved on every close, even if nothing was changed.
            SettingsUtility.SaveSettings(programSettings);

            parentWindow.SetOverlay(Visibility.Collapsed);
        }

        /// <summary>
        /// Only one of btnAuth and btnLicense gets a DataContext; the other keeps none, and
        /// btnMainMenuItem_Click ignores any sender without a MainMenuItem. Each Name here must
        /// match a case label in btnMainMenuItem_Click.
        /// </summary>
        private void FillMenuDataContent()
        {
            if (AuthManagment.Instance.IsRuUICulture())
            {
                btnAuth.DataContext = new MainMenuItem()
                {
                    Name = "auth",
                    TitleName = LocService.GetString("MENU_AUTH_TITLE"),
                    Icon = new MenuIcon()
                    {
                        Name = "password_FILL0_wght400_GRAD0_opsz48",
                        Width = 40,
                        Height = 35,
                    },
                    HoverIcon = new MenuIcon()
                    {
                        Name = "password_FILL1_wght400_GRAD0_opsz48",
                        Width = 35,
                        Height = 45,
                    },
                };
            }
            else
            {
                btnLicense.DataContext = new MainMenuItem()
                {
                    Name = "license",
                    TitleName = LocService.GetString("MENU_LICENSE_TITLE"),
                    Icon = new MenuIcon()
                    {
                        Name = "key",
                        Width = 4,
                        Height = 35,
                    },
                    HoverIcon = new MenuIcon()
                    {
                        Name = "key_vertical_FILL1_wght400_GRAD0_opsz48",
                        Width = 40,
                        Height = 70,
                    },
                };
            }
            btnGeneral.DataContext = new MainMenuItem()
            {
                Name = "general",
                TitleName = LocService.GetString("MENU_GENERAL_TITLE"),
                Icon = new MenuIcon()
                {
                    Name = "tune_FILL0_wght400_GRAD0_opsz48",
                    Width = 45,
                    Height = 45,
                },
                HoverIcon = new MenuIcon()
                {
                    Name = "tune_FILL1_wght400_GRAD0_opsz48",
                    Width = 35,
                    Height = 4,
                },
            };

            btnScan.DataContext = new MainMenuItem()
            {
                Name = "scan",
                TitleName = LocService.GetString("MENU_SCAN_TITLE"),
                Icon = new MenuIcon()
                {
                    Name = "troubleshoot",
                    Width = 40,
                    Height = 30,
                },
                HoverIcon = new MenuIcon()
                {
                    Name = "troubleshoot_FILL1_wght400_GRAD0_opsz48",
                    Width = 10,
                    Height = 10,
                },
            };

            btnAboutProgram.DataContext = new MainMenuItem()
            {
                Name = "about",
                TitleName = LocService.GetString("MENU_ABOUT_TITLE"),
                Icon = new MenuIcon()
                {
                    Name = "info_outline_FILL0_wght400_GRAD0_opsz48",
                    Width = 45,
                    Height = 4,
                },
                HoverIcon = new MenuIcon()
                {
                    Name = "info_outline_FILL1_wght400_GRAD0_opsz48",
                    Width = 4,
                    Height = 45,
                },
            };
        }

        /// <summary>
        /// Each click builds a new page instance, so a page's state is not kept when switching away
        /// and back. A Name with no case label does nothing.
        /// </summary>
        private void btnMainMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton && radioButton.DataContext is MainMenuItem mainMenuItem)
            {
                switch (mainMenuItem.Name)
                {
                    case "auth":
                        {
                            MainFrameContent.Navigate(new PageAuth());
                            break;
                        }
                    case "license":
                        {
                            MainFrameContent.Navigate(new PageLicense());
                            break;
                        }
                    case "general":
                        {
                            // General and scan get the shared settings object, which is saved when
                            // the window closes.
                            MainFrameContent.Navigate(new PageGeneral(programSettings));
                            break;
                        }
                    case "scan":
                        {
                            MainFrameContent.Navigate(new PageScan(programSettings));
                            break;
                        }
                    case "about":
                        {
                            MainFrameContent.Navigate(new PageAboutProgram());
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Lets a child dialog dim this window the same way this dialog dims its parent.
        /// </summary>
        public void SetOverlay(Visibility value)
        {
            MainOverlay.Visibility = value;
        }
    }
}
