/*
 * Hosts the main navigation shell: a column of menu radio buttons whose DataContext is a cleaner
 * group, and a frame that shows the page for the chosen group. On load it reads settings, applies
 * the language, initialises authorisation and fills the menu from ConfigCleaner. It then simulates
 * a click on the smart scan button so a page appears at once, and opens a purchase dialog when no
 * activation was found. Clicking a menu item tints the background for that group and navigates the
 * frame, whose back history is cleared after every navigation. SetMenuEnabled and SetOverlay let
 * callers lock the menu and dim the window.
 */
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using RalriNia.Controller.Cleaners;
using RalriNia.Model;
using RalriNia.Model.Base;
using Shared.Model.Enums;
using RalriNia.View.DialogWindow.JSettings;
using RalriNia.View.Pages.Base;
using RalriNia.View.Pages.Garbage;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace RalriNia
{
    public partial class MainWindow : Window, IJWindow
    {
        /// <summary>
        /// Group of the last clicked menu item; null until the first click.
        /// </summary>
        public IGroup CurrentGroup = null;
        /// <summary>
        /// Button of the last clicked menu item; SetMenuEnabled leaves it untouched when it locks
        /// the menu.
        /// </summary>
        public RadioButton selectedRadioButton;
        private void FillMenuDataContent()
        {
            var configCleaner = new ConfigCleaner();

            // First throws if the configuration has no SmartScan group, and MainWindow_Loaded then
            // fails before any page is shown.
            btnSmartScreen.DataContext = configCleaner.GetGabageGroups().Where(x => (x.Tag == EnumCleanerMenu.SmartScan)).First();

            MenuGroupItems.ItemsSource = configCleaner.GetAllMenuGroups();
            btnSettings.DataContext = configCleaner.GetSettingMenuItem();
        }

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Only the page currently in the frame is disposed; earlier pages were already dropped
            // from the journal on navigation.
            if (MainFrameContent.Content is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsUtility.LoadSettings();
            RalriNia.Core.Loc.LocUtilities.SetCulture(this); // выбранный в настройках язык интерфейса

            // Activation is read before Init runs, and this earlier result decides below whether
            // the purchase dialog opens.
            var hasActivation = AuthManagment.Instance.HasActivation();
            AuthManagment.Instance.Init();

            FillMenuDataContent(); // заполняем данные интерфейса, акутальность данных на интерфейсе
            // Raising Click runs btnMainMenuItem_Click as if the user had pressed the button,
            // which navigates to the smart scan page. IsChecked is set separately because raising
            // the event does not check the radio button.
            btnSmartScreen.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            btnSmartScreen.IsChecked = true;

            new WindowsUtility().SetWinHeaderColor(this, 2368548);

            if (!hasActivation)
            {
                // ShowDialog blocks this handler until the purchase dialog closes.
                var purchaseSubcription = new WinPurchaseSubcription((IJWindow)Window.GetWindow(this));
                purchaseSubcription.ShowDialog();
            }
        }

        private void btnMainMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton btnMenuItem && btnMenuItem.DataContext is IGroup garbageGroup)//DataContext передается при инициализации интерфейса при создании элмента меню
            {
                // Saved first so that SetMenuEnabled can keep this button enabled while it
                // disables the others.
                selectedRadioButton = btnMenuItem;
                MainGrid.Background = CreateGradient(garbageGroup.Tag);
                CurrentGroup = garbageGroup;
                switch (garbageGroup.Tag)
                {
                    case EnumCleanerMenu.SmartScan:
                        // The smart scan page needs a GarbageGroup, so an IGroup of another type
                        // tagged SmartScan throws InvalidCastException here.
                        MainFrameContent.Navigate(new PageStartSmartScan((GarbageGroup)garbageGroup));
                        break;
                    default:
                        MainFrameContent.Navigate(new PageStart(garbageGroup));
                        break;
                }
            }
        }

        /// <summary>
        /// Passing false shows the overlay over the menu and disables the settings button and every
        /// menu radio button except the selected one; passing true reverses this. Before any button
        /// has been selected, all radio buttons change.
        /// </summary>
        public void SetMenuEnabled(bool value)
        {
            MainOverlayMenu.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            SetEnableAllRadioButtons(gridMenuBtn, selectedRadioButton, value);

            btnSettings.IsEnabled = value;
        }

        /// <summary>
        /// Walks the whole visual tree depth-first and recurses into every child, radio buttons
        /// included, so buttons nested at any depth under the parent are reached.
        /// </summary>
        private void SetEnableAllRadioButtons(DependencyObject parent, RadioButton currentBtn, bool value)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is RadioButton btn)
                {
                    if (btn != currentBtn)
                    {
                        btn.IsEnabled = value;
                    }
                }
                SetEnableAllRadioButtons(child, currentBtn, value);
            }
        }

        /// <summary>
        /// Builds a diagonal gradient from bottom-left (0,1) to top-right (1,0), with a stronger
        /// colour at offset 0 fading to a pale one at 1. Menu tags without a case get back a brush
        /// with no gradient stops.
        /// </summary>
        private LinearGradientBrush CreateGradient(EnumCleanerMenu enumCleanerMenu)
        {
            LinearGradientBrush gradientBrush = new LinearGradientBrush();
            gradientBrush.StartPoint = new Point(0, 1);
            gradientBrush.EndPoint = new Point(1, 0);

            switch (enumCleanerMenu)
            {
                case EnumCleanerMenu.SmartScan:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#BDA6FF"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#F4EEFF"), 1));
                    }
                    break;
                case EnumCleanerMenu.WindowsTrash:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFF7CE"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FAFCEC"), 1));
                    }
                    break;
                case EnumCleanerMenu.Browsers:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#B2EDFF"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#CEFFE2"), 1));
                    }
                    break;
                case EnumCleanerMenu.Mails:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#F4C6FF"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFDE9"), 1));
                    }
                    break;
                case EnumCleanerMenu.Downloads:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#B4E48E"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#EDFFE7"), 1));
                    }
                    break;
                case EnumCleanerMenu.Recycle:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFD7B3"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFF5E7"), 1));
                    }
                    break;
                case EnumCleanerMenu.UninstallerApp:
                    {
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#87BFFC"), 0));
                        gradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#DEEDFF"), 1));
                    }
                    break;
                default:
                    break;
            }

            return gradientBrush;

        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally and centred over this window; setting Owner keeps it above the main
            // window.
            var window = new WindowSettings((IJWindow)Window.GetWindow(this));
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void MainFrameContent_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (sender is Frame frame)
            {
                // Removing the entry after every navigation keeps the journal empty, so the frame
                // holds no previous pages and back navigation has nowhere to go.
                frame.NavigationService.RemoveBackEntry();// убирает ходу назад
            }
        }

        /// <summary>
        /// Shows or hides the dimming rectangle over the window; nothing else changes.
        /// </summary>
        public void SetOverlay(Visibility value)
        {
            OverlayRectangle.Visibility = value;
        }
    }
}
