/*
 * Drives the main window: on load it reads settings and activation state, fills the side menu from
 * an AppCleanup model, wires the update view model and opens the first menu entry, then checks for
 * updates and may show a purchase dialog. Menu clicks record the chosen group and button, repaint
 * the background with a per-group gradient and navigate the page frame, while the uninstaller
 * entry launches an executable next to the app instead. SetBusy leaves the last clicked menu
 * button as it is, and the frame keeps no back history, so only the current page is disposed on
 * close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.IO;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using RalriNia.View.DialogWindow.JSettings;
using RalriNia.View.Pages;
using RalriNia.View.Pages.Base;
using RalriNia.View.Pages.Garbage;
using RalriNia.View.Pages.Init;
using Shared.Model;
using Shared.Model.Authentication;
using Shared.Model.Base;
using Shared.Model.Enums;
using Shared.Services;
using Shared.Utilities;
using System.Diagnostics;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, IJWindow
{
    /// <summary>
    /// Group of the last clicked menu button, set in OnMenuButtonClick.
    /// </summary>
    public IGroup SelectedGroup;
    /// <summary>
    /// Button that SetBusy leaves untouched; while it is still null, SetBusy toggles every radio
    /// button.
    /// </summary>
    public RadioButton SelectedButton;
    /// <summary>
    /// Created in OnWindowLoaded, so OnUpdateLinkClick relies on the window having loaded first.
    /// </summary>
    private UpdateService _updateService;

    /// <summary>
    /// Binds the two fixed menu buttons, the group list and the start button to groups from one
    /// AppCleanup instance.
    /// </summary>
    private void InitializeMenu()
    {
        AppCleanup model = new AppCleanup();

        // First throws InvalidOperationException if GetMenuGroups returns no group with the wanted
        // tag.
        FirstMenuButton.DataContext = model.GetMenuGroups()
            .Where(x => x.Tag == EnumCleanerMenu.Smart)
            .First();
        SecondMenuButton.DataContext = model.GetMenuGroups()
            .Where(x => x.Tag == EnumCleanerMenu.Uninstaller)
            .First();
        GroupsList.ItemsSource = model.GetGroups();
        StartButton.DataContext = model.GetStartGroup();
    }

    public MainWindow()
    {
        InitializeComponent();
        // Startup work waits for Loaded so that the named controls and the visual tree exist
        // before the menu is set up.
        Loaded += OnWindowLoaded;
        Closed += OnWindowClosed;
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // Only the page currently in the frame is disposed; earlier pages are not kept because
        // back entries are removed after each navigation.
        if (PageFrame.Content is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    private async void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        SettingsUtility.LoadSettings();
        // Activation is read before Init runs, and the purchase dialog at the end depends on this
        // earlier value.
        var isUserSubscribed = AuthManagment.Instance.HasActivation();
        AuthManagment.Instance.Init();

        InitializeMenu();
        _updateService = new UpdateService(SettingsUtility.GetSettings().Lang);
        UpdateStatusText.DataContext = _updateService.UpdateVM;
        UpdateGrid.DataContext = _updateService.UpdateVM;
        // Raising Click invokes the button's Click handlers without changing its checked state, so
        // IsChecked is set separately.
        FirstMenuButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        FirstMenuButton.IsChecked = true;
        WinLicense winLicense = new WinLicense();
        winLicense.CreateBackgroundNetSpeed(this, 0);
        // Выполнение асинхронной операции
        await _updateService.CheckUpdateAsync();

        // The purchase dialog opens only after the update check finishes, and ShowDialog blocks
        // until it is closed.
        if (!isUserSubscribed)
        {
            new WinPurchaseSubcription((IJWindow)Window.GetWindow(this)).ShowDialog();
        }
    }

    /// <summary>
    /// Ignores senders that are not a RadioButton with an IGroup DataContext; for the Smart tag the
    /// explicit cast throws InvalidCastException if that group is not a GarbageGroup.
    /// </summary>
    private void OnMenuButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton button && button.DataContext is IGroup group)
        {
            SelectedButton = button;
            BackgroundGrid.Background = CreateMenuBrush(group.Tag);
            SelectedGroup = group;
            switch (group.Tag)
            {
                case EnumCleanerMenu.Smart:
                    PageFrame.Navigate(new PageStartSmartScan((GarbageGroup)group));
                    break;

                default:
                    PageFrame.Navigate(new PageStart(group));
                    break;
            }
        }
    }

    /// <summary>
    /// Handling the tunnelling PreviewMouseDown for the uninstaller group keeps the button from
    /// being pressed, so it is neither checked nor navigated; other groups fall through to normal
    /// click handling.
    /// </summary>
    private void OnSecondMenuButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is RadioButton button && button.DataContext is IGroup group)
        {
            if (group.Tag == EnumCleanerMenu.Uninstaller)
            {
                StartExternalTool();
                e.Handled = true;
            }
        }
    }

    private void StartExternalTool()
    {
        try
        {
            // The executable is looked up next to the application's own files, not in the current
            // working directory.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string toolName = "ExternalTool";
            string fileName = string.Concat(toolName, ".exe");
            string toolPath = Path.Combine(baseDirectory, fileName);
            if (!File.Exists(toolPath))
            {
                LoggerService.LogError(string.Concat("Executable not found: ", toolPath));
                return;
            }

            string processName = Path.GetFileNameWithoutExtension(fileName);
            // Any running process with this name, even one started from another folder, counts as
            // running and blocks a second launch.
            bool isRunning = Process.GetProcessesByName(processName).Length > 0;
            if (isRunning)
            {
                new WindowErrorShow((IJWindow)Window.GetWindow(this),
                    LocService.GetString("ExternalToolRunningTitle"),
                    LocService.GetString("ExternalToolRunningMessage")).ShowDialog();
                return;
            }

            // UseShellExecute lets the system shell start the file; any exception in this method
            // is logged and swallowed, so the user sees no message.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = toolPath,
                WorkingDirectory = Path.GetDirectoryName(toolPath),
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed to start external tool.");
        }
    }

    /// <summary>
    /// Passing true enables the menu and start button and hides the loading overlay; false shows
    /// the overlay and disables them, except SelectedButton, which keeps its current state.
    /// </summary>
    public void SetBusy(bool isEnabled)
    {

        LoadingOverlay.Visibility = isEnabled ? Visibility.Collapsed : Visibility.Visible;
        SetMenuButtonsEnabled(ButtonsGrid, SelectedButton, isEnabled);
        StartButton.IsEnabled = isEnabled;
    }

    /// <summary>
    /// Walks the visual tree depth-first from parent, also descending into each radio button's own
    /// children, so it only reaches buttons that are already in the visual tree.
    /// </summary>
    void SetMenuButtonsEnabled(DependencyObject parent, RadioButton excluded, bool isEnabled)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);

            if (child is RadioButton radioButton)
            {
                if (radioButton != excluded)
                {
                    radioButton.IsEnabled = isEnabled;
                }
            }
            SetMenuButtonsEnabled(child, excluded, isEnabled);
        }
    }

    private LinearGradientBrush CreateMenuBrush(EnumCleanerMenu menu)
    {

        // The gradient runs diagonally from the top-left to the bottom-right corner; with a first
        // stop at 0.6, the first colour fills up to 60% of that line and blends only over the last
        // 40%. Tags without a case get a brush with no gradient stops.
        LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
        myLinearGradientBrush.StartPoint = new Point(0, 0);
        myLinearGradientBrush.EndPoint = new Point(1, 1);
        switch (menu)
        {
            case EnumCleanerMenu.Smart:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF32B7FB"), 0.6));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF4A47E0"), 1));
                break;
            case EnumCleanerMenu.ImageFinder:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFA15FEE"), 0));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFCA35E1"), 1));
                break;
            case EnumCleanerMenu.Browser:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFA434C2"), 0.6));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFEA36A4"), 1));
                break;
            case EnumCleanerMenu.Downloads:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFE151E4"), 0.2));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFD949F0"), 1));
                break;
            case EnumCleanerMenu.Logs:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFDE789F"), 0.001));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFCA35E1"), 1));
                break;
            case EnumCleanerMenu.Trash:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFC44867"), 0.001));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFEA36A4"), 1));
                break;
            case EnumCleanerMenu.StartUp:
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFC98DF6"), 0.001));
                myLinearGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFEA36A4"), 1));
                break;

        }


        return myLinearGradientBrush;
    }

    public async void OnUpdateLinkClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The link is fetched on the first click and reused afterwards; exceptions are caught
            // here because this async void handler has no caller to observe them.
            if (_updateService.UpdateVM != null)
            {
                if (_updateService.UpdateVM.FileLink == null)
                {
                    await _updateService.GetFileLink();
                }

                if (_updateService.UpdateVM.FileLink != null)
                {
                    _ = Process.Start(new ProcessStartInfo(_updateService.UpdateVM.FileLink.AbsoluteUri)
                    {
                        UseShellExecute = true
                    });
                }
                else
                {
                    LoggerService.LogError("Ссылка на загрузку обновления не определена.");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Ошибка при загрузке обновления.");
        }
    }

    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
        // Owner centres the settings dialog over this window and ties it to this window, and
        // ShowDialog blocks until it is closed.
        new WindowSettings((IJWindow)Window.GetWindow(this))
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        }.ShowDialog();
    }

    private void OnFrameNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        var frame = sender as Frame;
        // Dropping the back entry after every navigation keeps the frame from holding previous
        // pages, so back navigation is not possible.
        frame?.NavigationService.RemoveBackEntry();
    }

    /// <summary>
    /// Sets the covering rectangle's visibility directly; it is separate from the loading overlay
    /// that SetBusy toggles.
    /// </summary>
    public void SetOverlay(Visibility value)
    {
        OverlayRectangle.Visibility = value;
    }
}
