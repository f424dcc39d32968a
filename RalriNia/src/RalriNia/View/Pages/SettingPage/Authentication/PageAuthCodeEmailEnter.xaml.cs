/*
 * Page where the user enters a code emailed for authentication. It shows the target address and
 * runs a 30-second DispatcherTimer countdown that keeps the resend control disabled until zero.
 * The hyperlink asks the server for a new code and restarts the countdown only on success. A
 * verified code closes the hosting window and sends telemetry, while server error texts appear in
 * an error dialog. During each call the hosting window shows an overlay, and the timer is created
 * in the constructor and torn down on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using Shared.Services;

namespace RalriNia.View.Pages.SettingPage.Authentication;

public partial class PageAuthCodeEmailEnter : Page
{
    private string? emailRecipient = null;
    private readonly string _scene;

    private DispatcherTimer? _timer;
    private int _countdownSeconds;
    /// <summary>
    /// Number of seconds the resend control stays disabled after each countdown start.
    /// </summary>
    private readonly int
        initCountSeconds = 30;

    public PageAuthCodeEmailEnter(string? emailRecipient, string scene)
    {
        this.emailRecipient = emailRecipient;
        this._scene = scene;
        InitializeComponent();

        _countdownSeconds = initCountSeconds;
        _timer = new DispatcherTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        // One tick per second, each subtracting one, so a countdown from 30 ends after 30 ticks.
        _timer.Tick += Timer_Tick;

        this.Loaded += OnWindowLoaded;
        this.Unloaded += OnWindowUnloaded;
    }

    private async void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // A placeholder address is shown when no recipient was given.
        tbYouEmail.Text = emailRecipient ?? "youremail@youremail.com";
        tbDidNotReceiveCodeCheckSpamFolder.Text =
            LocService.GetString("Label_EmailSendCode");
        StartCountdown();
    }

    private void OnWindowUnloaded(object sender, RoutedEventArgs e)
    {
        if (_timer != null)
        {
            _timer.Stop();
            _timer.Tick -= Timer_Tick;
            _timer = null;
        }

        // Both page handlers are detached, so reloading this same instance does not run
        // OnWindowLoaded again.
        this.Loaded -= OnWindowLoaded;
        this.Unloaded -= OnWindowUnloaded;
    }

    private void StartCountdown()
    {
        // The counter is reset to the full value, so a countdown restarted mid-way counts from 30
        // again.
        _countdownSeconds = initCountSeconds;
        tbDidNotReceiveCodeCheckSpamFolder.Text =
            $"{LocService.GetString("Label_EmailSendCode")} {_countdownSeconds} {LocService.GetString("Label_Seconds_Second")}";
        tbSendNewCode.IsEnabled = false;
        _timer.Start();
    }
    private void Timer_Tick(object? sender, EventArgs e)
    {
        // Trace: starting at 30, the first tick shows 29; the 30th tick shows 0 and is at once
        // replaced by the send-new-code label.
        _countdownSeconds--;
        tbDidNotReceiveCodeCheckSpamFolder.Text =
            $"{LocService.GetString("Label_EmailSendCode")} {_countdownSeconds} {LocService.GetString("Label_Seconds_Second")}";
        if (_countdownSeconds <= 0)
        {
            _timer.Stop();
            tbSendNewCode.IsEnabled = true;
            tbDidNotReceiveCodeCheckSpamFolder.Text = LocService.GetString("Label_SendNewCode");
        }
    }

    private void ResendButton_Click(object sender, RoutedEventArgs e)
    {
        StartCountdown();
    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
        this.NavigationService?.Navigate(new PageAuthWelcome(_scene));
    }

    private async void OnAuthCodeValidationPassed()
    {
        try
        {
            ShowProgressBar(Visibility.Visible);
            string emailToSend = emailRecipient;
            // A null or empty result means the code was accepted; any other string is an error
            // message to show.
            var result = await AuthManagment.Instance.AuthSelfMail.AuthCheckCode(emailToSend, tbReceivedAuthCode.GetText());
            if (string.IsNullOrEmpty(result))
            {
                // The window closes before telemetry is awaited, so sending telemetry does not
                // keep the dialog open.
                Window.GetWindow(this).Close();

                await TelemetryService.SendAuthTelemetry("ENTER".ToString(),
                    emailToSend != emailRecipient ? true : false, _scene);
            }
            else
            {
                new WindowErrorShow((IJWindow)Window.GetWindow(this),
                    result,
                    LocService.GetString("Label_BadAuthCode")).ShowDialog();
            }
        }
        catch (Exception ex)
        {
            // Exceptions are only logged, not shown, and finally still removes the overlay.
            LoggerService.LogError(ex, "User AuthenticationService.AuthenticateWithMail");
        }
        finally
        {
            ShowProgressBar(Visibility.Collapsed);
        }
    }

    private void OnAuthCodeValidationFailed()
    {
    }

    private async void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ShowProgressBar(Visibility.Visible);

            string emailToSend = emailRecipient;
            // Same result rule as the code check: empty means the new code was sent, and only then
            // does the countdown restart.
            var result = await AuthManagment.Instance.AuthSelfMail.AuthSendCode(emailToSend);
            if (string.IsNullOrEmpty(result))
            {
                StartCountdown();
            }
            else
            {
                new WindowErrorShow((IJWindow)Window.GetWindow(this),
                    result,
                    LocService.GetString("Label_BadResultServ")).ShowDialog();
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "User login");
        }
        finally
        {
            ShowProgressBar(Visibility.Collapsed);
        }
    }

    private void ShowProgressBar(Visibility visibility)
    {
        try
        {
            // The cast expects the hosting window to implement IJWindow; a failed cast or missing
            // window throws, and the exception is logged here, so callers are not interrupted.
            var mainWin = (IJWindow)Window.GetWindow(this);
            mainWin.SetOverlay(visibility);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Error open window");
        }
    }
}
