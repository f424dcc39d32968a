using System;
using System.Threading;
using System.Windows;
using RalveRio.Controller.Connection;
using RalveRio.Model.Helper;

namespace JalvoVan.View.Helper
{
    /// <summary>
    /// Starts the ADB server and shows its progress. DialogResult is true when the server runs,
    /// false when it could not be started (for example when adb\adb.exe beside the program is
    /// missing); closing the window cancels the start.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public LoadingWindow()
        {
            InitializeComponent();
            Closed += (s, e) => _cancellation.Cancel();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var deviceManager = DeviceManager.Instance;
            deviceManager.ProgressChanged += OnProgressChanged;
            bool started = false;
            try
            {
                started = await deviceManager.InitAdbServerAsync(_cancellation.Token);
            }
            catch (Exception ex)
            {
                // InitAdbServerAsync has logged the error.
                if (IsVisible) MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                deviceManager.ProgressChanged -= OnProgressChanged;
            }
            // A window closed meanwhile has already ended the dialog.
            if (IsVisible) DialogResult = started;
        }

        private void OnProgressChanged(object sender, ProgressEventArgs e) => Dispatcher.Invoke(() =>
        {
            tbStatus.Text = e.CurrentStage;
            pbProgress.Value = e.ProgressPercentage;
        });
    }
}
