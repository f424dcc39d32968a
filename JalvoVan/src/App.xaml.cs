#pragma warning disable CA1416

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Passed to user32 SetProcessDpiAwarenessContext as the per-monitor-v2 context handle value.
    /// </summary>
    private const int DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4; // Per Monitor V2 (Windows 10 1703+)

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetProcessDpiAwarenessContext(System.IntPtr dpiFlag);

    /// <summary>
    /// async void is required by the override signature; exceptions after the first await would not
    /// reach the caller.
    /// </summary>
    protected override async void OnStartup(System.Windows.StartupEventArgs e)
    {
        // DPI Awareness
#pragma warning disable CA1416
        SetProcessDpiAwarenessContext(new System.IntPtr(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2));
#pragma warning restore CA1416

        // Exception Handler
        this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        // The dispatcher exception handler is attached before anything else can throw on the UI
        // thread.
        base.OnStartup(e);

        // Initialize Logger
        Shared.Services.LoggerService.InitLogger(StringResources.ResourceLookup.GetString("LOG_FILE_NAME_PREFIX", StringResources.Culture), StringResources.ResourceLookup.GetString("LOG_ADB_FOLDER_NAME", StringResources.Culture), RalriNia.Controller.Utilities.SettingsUtility.PathToUserSettingsFolder);

        // Log start
        Shared.Services.LoggerService.LogInfo(StringResources.ResourceLookup.GetString("LOG_APP_STARTED", StringResources.Culture));

        try
        {
            // The connection pages read the language setting
            RalriNia.Controller.Utilities.SettingsUtility.LoadSettings();

            // Open Main Window
            var mainWindow = new MainWindow2();
            // The main window is built and set as MainWindow before the loading dialog opens, so a
            // dialog close cannot trigger shutdown for lack of a main window. Its constructor
            // already subscribes to the device service.
            System.Windows.Application.Current.MainWindow = mainWindow;
            // First open Loading Window
            var loadingWindow = new JalvoVan.View.Helper.LoadingWindow();
            // Shutdown if not OK
            if (loadingWindow.ShowDialog() != true)
            {
                // Any dialog result other than true, including null when the dialog is closed,
                // ends the process with exit code -1.
                System.Windows.Application.Current.Shutdown(-1);
                return;
            }

            // Else open main window
            mainWindow.Show();
        }
        catch (System.Exception ex)
        {
            // Startup failures are logged and the app is shut down, since no window may be shown.
            Shared.Services.LoggerService.LogError(ex, StringResources.ResourceLookup.GetString("LOG_APP_LOADING_ERROR", StringResources.Culture));
            System.Windows.Application.Current.Shutdown(-1);
        }
    }

    /// <summary>
    /// Do when the application is closed
    /// </summary>
    protected override async void OnExit(System.Windows.ExitEventArgs e)
    {
        // Try to release the device service, ignoring errors
        try
        {
            Shared.Services.LoggerService.LogInfo(StringResources.ResourceLookup.GetString("LOG_DEVICE_CLEANING", StringResources.Culture));
            // Errors during disposal are swallowed so that base.OnExit always runs.
            RalveRio.Controller.Connection.DeviceManager.Instance.Dispose();
        }
        catch (System.Exception )
        {
        }
        finally
        {
            // Call base class OnExit
            base.OnExit(e);
        }
    }

    /// <summary>
    /// Handles uncaught exceptions in the WPF Dispatcher.
    /// </summary>
    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Handle the exception (e.g., display a message box, log the error)
        System.Windows.MessageBox.Show($"{StringResources.ResourceLookup.GetString("SOMETHING_WENT_WRONG", StringResources.Culture)}: {e.Exception.Message}", "Exception", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

        // Mark the exception as handled to prevent the application from crashing.
        e.Handled = true;
    }
}
