/*
 * Starts the WPF application as a single, elevated instance on a supported Windows version, and
 * routes web sign-in links into it. OnStartup records recognised launch keys and claims a named
 * mutex. If another instance already holds the mutex, it forwards the first argument to that
 * instance over the named pipe and exits. The first instance checks the OS and administrator
 * rights, relaunching itself elevated when it can, then configures NLog and starts a background
 * pipe server. Each line that server receives goes to HandleDeepLink, which stores a web token and
 * refreshes the subscription, and OnExit releases and disposes the mutex that startup created.
 */
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.View.DialogWindow;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RalriNia
{
    public partial class App : Application
    {
        /// <summary>
        /// Machine-wide name shared by every launch; whichever process creates the mutex first
        /// counts as the running instance.
        /// </summary>
        private const string AppMutexName = "RalriNia_80nveiw43";
        /// <summary>
        /// Held for the lifetime of the first instance and set to null once released, so OnExit
        /// skips it.
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// Filled by the Mutex constructor: true only when this process created the mutex and
        /// therefore owns it.
        /// </summary>
        private static bool _isNewInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Runs before the single-instance check, so a second launch also records its
                // arguments, and a deep link passed as an argument falls into the unknown-key
                // branch and is logged.
                ProcessingStartUpKeys(e.Args);

                // With initiallyOwned set to true, the calling thread gets ownership only when the
                // mutex is newly created; a second process merely opens it.
                _mutex = new Mutex(true, AppMutexName, out _isNewInstance);
                if (!_isNewInstance)
                {
                    if (e.Args.Length > 0)
                    {
                        // Only the first argument is forwarded, and the second process shuts down
                        // whether or not the send succeeded.
                        SendDeepLinkToRunningInstance(e.Args[0]);
                    }
                    Shutdown();
                    return;
                }
                var winUtil = new WindowsUtility();
                if (!winUtil.IsSupportedOS())
                {
                    MessageBox.Show(LocService.GetString("SupportAfterWin10"), LocService.GetString("UnSupportedOS"), MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }
                // When the process is not elevated and the relaunch fails (for example,
                // Process.Start throws because the elevation prompt is declined), startup
                // continues in this unelevated process.
                if (!winUtil.IsAdmin())
                {
                    if (TryRestartWithAdminRights(e.Args))
                    {
                        Shutdown();
                        return;
                    }
                }

                // base.OnStartup runs only after every check has passed; the early exits return
                // before reaching it.
                base.OnStartup(e);

                // The logging configuration is loaded only here, after the checks, so anything
                // logged earlier in startup happens before it is set up.
                InitLogger();
                LoggerService.LogInfo("Launching the application");
                StartNamedPipeServer();

                // Subscribed last, so exceptions thrown earlier in OnStartup reach the catch below
                // instead.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error in during start application");
            }
        }
        private void InitLogger()
        {
            var logFolder = SettingsUtility.PathToUserSettingsFolder;
            Directory.CreateDirectory(logFolder);

            // Loads nlog.config by a relative path, then points the "logfile" target into a logs
            // folder under the user settings folder. The ${date} layout renders the current day as
            // day-month-two-digit-year, so a new file starts each day.
            LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration("nlog.config");
            var fileTarget = LogManager.Configuration.FindTargetByName<NLog.Targets.FileTarget>("logfile");
            if (fileTarget != null)
            {
                fileTarget.FileName = Path.Combine(logFolder, "logs", "${date:format=dd-MM-yy}.txt");

                // Needed so that loggers created before this point pick up the changed file name;
                // if the config has no "logfile" target, the configured targets are left as
                // loaded.
                LogManager.ReconfigExistingLoggers();
            }
        }

        private void ProcessingStartUpKeys(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    return;
                }

                foreach (var key in args)
                {
                    // Matching ignores case, but the key is stored exactly as passed, so "-PayPro"
                    // is kept in that spelling; exceptions are swallowed so an argument never
                    // stops startup.
                    switch (key.ToLower())
                    {
                        case "-paypro":
                            {
                                SettingsUtility.StartUpKeys.Add(key);
                                break;
                            }
                        case "-yookassa":
                            {
                                SettingsUtility.StartUpKeys.Add(key);
                                break;
                            }
                        default:
                            {
                                LoggerService.LogInfo("An unknown program launch key was passed");
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns true once an elevated copy has been launched with the same arguments joined by
        /// spaces, and false on any failure, in which case the caller keeps running unelevated.
        /// </summary>
        private bool TryRestartWithAdminRights(string[] args)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    UseShellExecute = true,
                    Verb = "runas"
                };

                if (args.Length > 0)
                {
                    processInfo.Arguments = string.Join(" ", args);
                }

                // The mutex is released before the new process starts, so the elevated copy
                // creates it afresh and counts as the new instance instead of forwarding to this
                // one.
                _mutex?.ReleaseMutex();
                _mutex?.Dispose();
                _mutex = null;

                Process.Start(processInfo);
                Current.Shutdown();

                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while restarting app with administrative rights");
                return false;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            LoggerService.LogInfo("Closing the application");

            if (_mutex != null)
            {
                try
                {
                    // When the mutex was opened rather than created, this thread never owned it
                    // and ReleaseMutex throws ApplicationException, which is logged; the finally
                    // block still disposes the handle.
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException ex)
                {
                    LoggerService.LogError(ex, "Attempted to release a mutex that was not owned");
                }
                finally
                {
                    _mutex.Dispose();
                    _mutex = null;
                }
            }

            base.OnExit(e);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = "An unexpected error occurred: " + e.Exception.Message;
            LoggerService.LogError(e.Exception, errorMessage);

            // Можно показать пользователю сообщение или выполнить другие действия
            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            // Установите Handled в true, чтобы предотвратить аварийное завершение приложения
            e.Handled = true;
        }

        private void SendDeepLinkToRunningInstance(string deepLink)
        {
            try
            {
                // Connects to the local pipe served by StartNamedPipeServer and writes one line.
                // If no server answers within 1000 ms, the timeout exception is logged and the
                // link is dropped.
                using (var pipeClient = new NamedPipeClientStream(".", "RalriNia_Pipe", PipeDirection.Out))
                {
                    pipeClient.Connect(1000); // Таймаут подключения - 1 секунда
                    using (var writer = new StreamWriter(pipeClient))
                    {
                        writer.WriteLine(deepLink);
                        writer.Flush();
                    }
                    Shutdown();
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Failed to send deep link to running instance");
            }
        }

        private void StartNamedPipeServer()
        {
            // Runs on a thread-pool thread, so the UI thread never blocks while waiting for
            // clients.
            Task.Run(async () =>
            {
                try
                {
                    // The descriptor is built with a single rule that grants read/write to the
                    // current user's SID.
                    var pipeSecurity = new PipeSecurity();
                    var sid = WindowsIdentity.GetCurrent().User; // Доступ для текущего пользователя
                    pipeSecurity.AddAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

                    // One connection per deep link, for as long as the program runs.
                    while (true)
                    using (var pipeServer = new NamedPipeServerStream(
                        "RalriNia_Pipe",
                        PipeDirection.In,
                        200,
                        PipeTransmissionMode.Byte,
                        PipeOptions.None,
                        0, 0, pipeSecurity))
                    {
                        // Each pass creates a fresh server instance, waits for one client, reads a
                        // single line, handles it and disposes the instance before the next pass.
                        // An exception anywhere leaves the loop for the catch, after which no
                        // further links are received.
                        await pipeServer.WaitForConnectionAsync();
                        using (var reader = new StreamReader(pipeServer))
                        {
                            var message = await reader.ReadLineAsync();
                            await HandleDeepLink(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, "Failed to start named pipe server or handle connection");
                }
            });
        }

        /// <summary>
        /// Called from the pipe server's thread-pool task, not from the UI thread. A link is acted
        /// on only when it starts with the web_oauth prefix and no web authentication exists yet;
        /// any other input is ignored without logging.
        /// </summary>
        private async Task HandleDeepLink(string deepLink)
        {
            try
            {
                if (deepLink?.StartsWith("jwc://web_oauth/") ?? false)
                {
                    if (!AuthManagment.Instance.AuthWebSite.HasAuthentication())
                    {
                        var userToken = deepLink.Replace("jwc://web_oauth/", "").Trim();
                        if (!string.IsNullOrWhiteSpace(userToken))
                        {
                            // Only queued to the UI thread and not awaited, so the windows may
                            // come forward before or after the token is saved.
                            SetAllWindowsTopMost();

                            AuthManagment.Instance.AuthWebSite.UserToken = userToken;
                            AuthManagment.Instance.AuthWebSite.AuthType = "Web";
                            // The token is persisted before the subscription refresh, so it is
                            // kept even if the refresh throws.
                            AuthManagment.Instance.SaveData();

                            await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Failed to handle deep link");
            }
        }
        /// <summary>
        /// Toggling Topmost on and then off raises each loaded window above other windows without
        /// leaving it pinned on top. BeginInvoke only queues the work, so this catch covers the
        /// scheduling alone; exceptions inside the action surface on the UI thread and reach
        /// App_DispatcherUnhandledException.
        /// </summary>
        private void SetAllWindowsTopMost()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var windows = Application.Current.Windows.OfType<Window>();
                    foreach (var window in windows)
                    {
                        if (window == null || !window.IsLoaded)
                        {
                            continue;
                        }
                        window.Topmost = true;
                        window.Topmost = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while setting windows in top status");
            }
        }
    }
}
