/*
 * Sets up a WPF application that keeps to one running instance per process name and accepts
 * authentication links handed over from later launches. A second launch writes its argument as one
 * text line to a named pipe, and the first instance reads it on a background listener that serves
 * one client at a time. HandleCommandLine turns a link into a stored device token, saves it and
 * refreshes the subscription. The pipe name is shared by the sending and listening sides, so both
 * must use the same constant. Startup switches are collected into SettingsUtility.StartUpKeys, and
 * unhandled dispatcher errors are logged and shown instead of ending the process.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Shared.Core;
using Shared.Core.Encryption;
using Shared.Model.Authentication;
using Shared.Services;
using Shared.Utilities;

#nullable disable

public partial class App : Application
{
    /// <summary>
    /// Both the pipe client and the pipe server use this name, so they only find each other while
    /// it matches.
    /// </summary>
    private const string PipeName = "AdminRestart";

    private const int OutOfRangeExitCode = -4;

    private static bool Once;

    private bool _contentLoaded;

    /// <summary>
    /// Binds the native user32 export directly, so the argument is the raw integer DPI awareness
    /// context.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext")]
    private static extern bool SetProcessDpiAwarenessContext(int dpiContext);

    /// <summary>
    /// Process.GetProcessesByName includes the current process, so a count above one means another
    /// process with the same name exists.
    /// </summary>
    private bool IsAlreadyRunning()
    {
        var current = Process.GetCurrentProcess();
        var others = Process.GetProcessesByName(current.ProcessName);
        return others.Length > 1;
    }

    /// <summary>
    /// Switches match case-insensitively, but the original spelling is stored, and a repeated
    /// switch is added once per occurrence. A null array throws on Length and is swallowed by the
    /// catch.
    /// </summary>
    private void ParseArguments(string[] args)
    {
        try
        {
            if (args.Length > 0)
            {
                foreach (var item in args)
                {
                    var lowerInput = item.ToLower();
                    switch (lowerInput)
                    {
                        case "-quiet":
                            SettingsUtility.StartUpKeys.Add(item);
                            break;
                        case "-rmq":
                            SettingsUtility.StartUpKeys.Add(item);
                            break;
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        LoggerService.LogInfo("=== APPLICATION EXITING ===");
        base.OnExit(e);
    }

    private void HandleException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        var errorMessage = "An unhandled error occurred: " + e.Exception.Message;
        LoggerService.LogError(e.Exception, errorMessage);
        MessageBox.Show(errorMessage, "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking the exception handled keeps the dispatcher running after the message box closes.
        e.Handled = true;
    }

    private void SendArgumentsToFirstInstance(string arg)
    {
        try
        {
            // Connect waits at most 1000 ms; if it times out, the exception is logged and Shutdown
            // is skipped, so this instance keeps running.
            using var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            pipeClient.Connect(1000);
            using (var writer = new System.IO.StreamWriter(pipeClient))
            {
                writer.WriteLine(arg);
                writer.Flush();
            }
            // Shutdown runs only after the line has been written and flushed.
            Shutdown();
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed to forward args to first instance.");
        }
    }

    private void InitializeInstanceListener()
    {
        Task.Run(ListenForNewInstances);
    }

    private async Task ListenForNewInstances()
    {
        string previousErrorMessage = null;
        string lastMessage = null;
        // Each pass builds a fresh server instance, so one connection is handled per pass and the
        // loop never ends.
        while (true)
        {
            try
            {
                var ps = new PipeSecurity();
                SecurityIdentifier currentUser;
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    currentUser = identity.User;
                }
                // Only the current Windows user is granted read/write access to the pipe.
                ps.AddAccessRule(new PipeAccessRule(currentUser, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                using var pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, ps);
                await pipeServer.WaitForConnectionAsync();
                using var reader = new System.IO.StreamReader(pipeServer);
                var arg = await reader.ReadLineAsync();
                HandleCommandLine(arg);
                // Resetting both trackers after a success lets a repeated error be logged again
                // later.
                lastMessage = "";
                previousErrorMessage = "";
            }
            catch (UnauthorizedAccessException ex)
            {
                var errorMessage = $"Error in instance listener ({ex.GetType()}):\n{ex.Message}";
                // Unauthorized-access errors and other errors keep separate last-message trackers,
                // so an identical message is logged only once per run of failures.
                if (previousErrorMessage != errorMessage)
                {
                    LoggerService.LogError(ex, "Instance listener hit an error.");
                    previousErrorMessage = errorMessage;
                }

                // The 3000 ms pause stops a failing pipe setup from spinning in a tight loop.
                await Task.Delay(3000);
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error in instance listener ({ex.GetType()}):\n{ex.Message}";
                if (lastMessage != errorMessage)
                {
                    LoggerService.LogError(ex, "Instance listener hit an error.");
                    lastMessage = errorMessage;
                }

                await Task.Delay(3000);
            }
        }
    }

    private void ForceAllWindowsTopMost()
    {
        try
        {
            // The listener calls this from a background thread, so window access is marshaled to
            // the UI dispatcher.
            Current.Dispatcher.BeginInvoke(() =>
            {
                var windows = Current.Windows.OfType<Window>();
                foreach (var win in windows)
                {
                    if (win == null || !win.IsLoaded)
                    {
                    }
                    else
                    {
                        // Setting Topmost on and then off brings the window to the front without
                        // leaving it pinned above others.
                        win.Topmost = true;
                        win.Topmost = false;
                    }
                }
            });
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed to force windows to top.");
        }
    }

    private async Task HandleCommandLine(string commandLine)
    {
        try
        {
            if (!IsAuthLink(commandLine))
            {
                return;
            }

            if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
            {
                return;
            }

            var token = commandLine.Replace("jwca://", "").Trim();
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }

            ForceAllWindowsTopMost();
            AuthManagment.Instance.AuthWebSite.UserToken = token;
            AuthManagment.Instance.AuthWebSite.AuthType = Constants.Constants.Device;
            // The token and auth type are saved before the subscription update, so they persist
            // even if RunUpdate throws.
            AuthManagment.Instance.SaveData();
            await AuthManagment.Instance.AuthWebSite.Subscription.RunUpdate();
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Failed to handle command line");
        }
    }

    /// <summary>
    /// The _contentLoaded guard makes repeat calls do nothing.
    /// </summary>
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }

        _contentLoaded = true;
        StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        var resourceLocator = new Uri("/GALDEVEX Cleaner;component/app.xaml", UriKind.Relative);
        LoadComponent(this, resourceLocator);
    }

    /// <summary>
    /// WPF needs the UI thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
