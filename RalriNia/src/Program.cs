/*
 * Keeps the WPF application to one running instance and passes web sign-in tokens from later
 * launches into the instance already running. A later launch can detect a same-named process and
 * send one text line over a named pipe named after the app registry id, then shut itself down. The
 * running instance listens on that pipe in an endless background loop and handles each line as a
 * sign-in token. Each token is stored in the shared AuthManagment singleton, saved, followed by a
 * subscription refresh and auth telemetry, and then the app's windows are brought to the front.
 * The class also records recognised startup arguments, logs shutdown, and reports unhandled
 * UI-thread exceptions.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Shared.Constants;
using Shared.Updates;
using Shared.Utilities;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using UI_Core;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class SingleInstanceApplication : Application
{
    const string EnvName = "AdminRestart";
    private const int DpiAwarenessContextPerMonitorAwareV2 = -4;
    private static bool _isInitialized;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetProcessDpiAwarenessContext(int value);


    /// <summary>
    /// Another instance counts as running when more than one process shares this process's name,
    /// the current process included; for example, two matches give true.
    /// </summary>
    private bool CheckRunning()
    {
        Process currentProc = Process.GetCurrentProcess();
        Process[] procList = Process.GetProcessesByName(currentProc.ProcessName);
        return procList.Length > 1;
    }

    /// <summary>
    /// Keeps only arguments whose lowercase form matches one of the two startup keys, and adds the
    /// argument as it was passed, not the lowered copy; any exception is swallowed so startup
    /// continues.
    /// </summary>
    private void RegisterWebServerNHostToStartUp(string[] args)
    {
        try
        {
            if (args.Length == 0)
                return;

            foreach (string arg in args)
            {
                switch (arg.ToLower())
                {
                    case SettingsUtility.LIVE_WEBHOST_STARTUP_KEY: SettingsUtility.StartUpKeys.Add(arg); break;
                    case SettingsUtility.WEBSERVER_STARTUP_KEY: SettingsUtility.StartUpKeys.Add(arg); break;
                }
            }
        }
        catch (System.Exception)  {  /* do not look for exceptions */ }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Shared.Services.LoggerService.LogInfo("Application is shutting down...");
        base.OnExit(e);
    }

    /// <summary>
    /// Setting Handled to true keeps the application alive after the error box is closed, instead
    /// of letting WPF end the process.
    /// </summary>
    private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        string MessageError = "An unexpected error has occurred in the application: " + e.Exception.Message;
        Shared.Services.LoggerService.LogError(e.Exception, MessageError);
        MessageBox.Show(
            MessageError,
            "Application error",
            MessageBoxButton.OK,
            MessageBoxImage.Error);

        e.Handled = true;
    }

    /// <summary>
    /// Sends one line to the instance that is already running. This process shuts down only after
    /// the line was written; if no listener connects within 1000 ms, the exception is logged and
    /// this process keeps running.
    /// </summary>
    private void SendMessageKill(string message)
    {
        try
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", Shared.Installation.Manifest.AppRegistryId, PipeDirection.Out))
            {
                client.Connect(1000); // try connect to IPC
                using (StreamWriter writer = new StreamWriter(client))
                {
                    // A single line matches the listener, which reads exactly one line per
                    // connection.
                    writer.WriteLine(message); // sends the command or message
                    writer.Flush();

                    // close App
                    Shutdown();
                }
            }
        }
        catch (System.Exception ex)
        { 
            Shared.Services.LoggerService.LogError(ex, "The pipe is not reachable."); 
        }
    }

    private void FWebAuthStartPipeListener()
    {
        Task.Run(WebAuthStartPipeListener);

    }

    /// <summary>
    /// Each pass creates a fresh server pipe, waits for one client, reads one line and disposes the
    /// pipe, so one connection carries one message. An error is logged only when its text differs
    /// from the last logged error of the same kind, so a repeating failure is written once; a
    /// handled message clears both, so a later failure is logged again.
    /// </summary>
    private async Task WebAuthStartPipeListener()
    {
        string OldError = String.Empty;
        string OldError2 = String.Empty;

        while (true)
        {
            try
            {
                // create a security descriptor
                PipeSecurity pipeSecurity = new PipeSecurity();

                // grants access to the current user only
                SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;

                // The access rule names only the current user's SID with read/write rights, so
                // clients under another account are not granted access by this rule.
                pipeSecurity.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));


                // create the named pipe
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(
                                Shared.Installation.Manifest.AppRegistryId,//pipe name
                                PipeDirection.In,          // only input
                                NamedPipeServerStream.MaxAllowedServerInstances, // max number
                                PipeTransmissionMode.Byte, // transmission mode
                                PipeOptions.None,          // default options
                               0,                          // input buffer size
                               0,                          // output buffer size
                               pipeSecurity                // pipe security descriptor
                               ))
                {

                    // wait for connection
                    await pipeServer.WaitForConnectionAsync();

                    using (StreamReader reader = new StreamReader(pipeServer))
                    {
                        string message = await reader.ReadLineAsync();

                        // process message
                        await FCallEventFromAPI(message);
                        OldError2 = String.Empty;
                        OldError = String.Empty;
                    }
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // in UnauthorizedAccessException exception, wait 3 segundos e  try again
                var currentError = $"Exceção: {ex.GetType()} - Mensagem: {ex.Message}";
                if (OldError != currentError)
                {
                    Shared.Services.LoggerService.LogError(ex, "Error accessing  the named pipe. Retrying...");
                    OldError = currentError;
                }

                // Access errors wait 3000 ms before the pipe is recreated, and other errors wait
                // 1000 ms, so a failing pipe does not spin the CPU.
                await Task.Delay(3000);

                // try again
                continue;
            }
            catch (System.Exception ex)
            {
                // handler others exceptions
                var currentError = $"Exceção: {ex.GetType()} - Mensagem: {ex.Message}";

                if (OldError2 != currentError)
                {
                    Shared.Services.LoggerService.LogError(ex, "Error listening in the named pipe.");
                    OldError2 = currentError;
                }


                await Task.Delay(1000);

                continue;
            }
        }

    }

    /// <summary>
    /// Called from the pipe's background task, so the window work is queued on the UI dispatcher
    /// with BeginInvoke. Setting Topmost to true and then to false raises each loaded window above
    /// the others without leaving it pinned on top.
    /// </summary>
    private void SafeBringWindowsToFront()
    {
        try
        {
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var Brothers = Current.Windows.OfType<Window>();
                foreach(var Win in Brothers)
                {
                    if (Win != null &&  Win.IsLoaded)
                    {
                        Win.Topmost = true;
                        Win.Topmost = false;

                    }
                }
            }));
        }
        catch (System.Exception ex)
        {
            Shared.Services.LoggerService.LogError(ex, "An error occurred when trying to bring the window to front.");
        }
    }

    /// <summary>
    /// Only acts when the message passes IsValidPipeMessage and the web auth reports
    /// HasAuthentication. The token is stored before saving, so SaveData writes the new value, and
    /// the subscription refresh and telemetry run after that.
    /// </summary>
    private async Task FCallEventFromAPI(string message)
    {
        try
        {
            if (IsValidPipeMessage(message) && RalriNia.Model.Authentication.AuthManagment.Instance.AuthWebSite.HasAuthentication())
            {
                // Removes URL-encoded double quotes (%22) and surrounding whitespace; for example,
                // "%22abc%22 " becomes "abc", and a message made only of such quotes becomes empty
                // and is ignored.
                var token = message.Replace("%22", "").Trim();

                if (string.IsNullOrWhiteSpace(token))
                    return;

                SafeBringWindowsToFront();

                RalriNia.Model.Authentication.AuthManagment.Instance.AuthWebSite.UserToken = token;
                RalriNia.Model.Authentication.AuthManagment.Instance.AuthWebSite.SetAuthType("Web",
                                                                                                Shared.Services.TelemetryService.LastAuthService);

                await RalriNia.Model.Authentication.AuthManagment.Instance.SaveData();

                await RalriNia.Model.Authentication.AuthManagment.Instance.AuthWebSite.Subscription.EnsureUserDataUpdated();

                await Shared.Services.TelemetryService.SendAuthTelemetry();

            }
        }
        catch (System.Exception AnyEx)
        {
            // Failures from any step are logged here so the listener loop that awaits this call
            // keeps running.
            Shared.Services.LoggerService.LogError(AnyEx, "Não foi possível executar o listen pipe");
        }

    }
}
