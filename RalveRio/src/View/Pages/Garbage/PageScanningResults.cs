/*
 * Summarizes a finished scan by showing the GarbageGroup's total size and lets the user view
 * details, start a cleanup or return to the device page. Cleanup and leaving both ask for
 * confirmation through a modal left/right dialog, with the main window's LoadingOverlay visible
 * while it is open. The IsPageResultDetailsLoaded flag passed by the creator skips the cleanup
 * question and goes straight to PageClearing.
 */
using LottieSharp.WPF;
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Model.Garbage;
using RalriNia.View.DialogWindow;
using CybeDor.Model.Enums;
using JalvoVan.View.Pages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RalveRio.Properties.Language;
using Shared.Model.Enums;
using Shared.Services;
using Shared.Extensions;
using System;
using RalveRio.Services;

namespace RalveRio.View.Pages.Garbage
{
    /// <summary>
    /// Логика взаимодействия для ScaningResult.xaml
    /// </summary>
    public partial class PageScanningResults : Page
    {
        GarbageGroup garbageGroup;
        BaseCleaner cleaner;

        /// <summary>
        /// When true, Clear proceeds without asking; the default false shows the confirmation.
        /// </summary>
        bool IsPageResultDetailsLoaded;
        public PageScanningResults(GarbageGroup garbageGroup, BaseCleaner cleaner, bool IsPageResultDetailsLoaded = false)
        {
            this.garbageGroup = garbageGroup;
            this.cleaner = cleaner;
            this.IsPageResultDetailsLoaded = IsPageResultDetailsLoaded;

            InitializeComponent();

            tbTotalSize.Text = SharedFileUtility.FormatFileSize(garbageGroup.TotalSize);
            // Clear is usable only when CountIsCheckedOrNullItems is above zero. The same enabled
            // state later decides whether leaving needs confirmation.
            btnClear.IsEnabled = garbageGroup.CountIsCheckedOrNullItems > 0;

            this.Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, RoutedEventArgs e)
        {
            LottieAnimation.StopAnimation();
        }

        private async void ShowDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Details are shown on a separate page that receives this page's group and
                // cleaner.
                NavigationService?.Navigate(new PageResultDetails(garbageGroup, cleaner));
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the page to be hosted in a MainWindow2, whose LoadingOverlay dims
            // the device list while the dialog is open.
            MainWindow2 mainWindow = (MainWindow2)Window.GetWindow(this);
            string rightButtonTitle = LocService.GetString(LANG.YES);
            string leftButtonTitle = LocService.GetString(LANG.NO);
            WindowQuestionLeftRight confirmWindow =
                new WindowQuestionLeftRight(mainWindow, LocService.GetString(LANG.MsgConfirm), EnumBtnPriority.Rigth, leftButtonTitle, rightButtonTitle);
            // ShowDialog blocks until the dialog closes, so the overlay stays visible exactly
            // while the question is on screen. When the flag skips the dialog, the overlay is
            // shown and hidden again at once.
            mainWindow.LoadingOverlay.Visibility = Visibility.Visible;
            if (!IsPageResultDetailsLoaded)
                confirmWindow.ShowDialog();

            mainWindow.LoadingOverlay.Visibility = Visibility.Collapsed;
            // Answer is read only when the dialog was shown; the right button (YES) confirms the
            // cleanup. Closing the dialog without a press leaves Answer at Left.
            if (IsPageResultDetailsLoaded || confirmWindow.Answer == EnumBtnPriority.Rigth)
            {
                NavigationService?.Navigate(new PageClearing(garbageGroup, cleaner));
            }
        }
        private void btnBackToStart_Click(object sender, RoutedEventArgs e)
        {
            MainWindow2 mainWindow = (MainWindow2)Window.GetWindow(this);
            string rightButtonTitle = LocService.GetString(LANG.PSR_ExitWithoutSavingDetails);
            string leftButtonTitle = LocService.GetString(LANG.PSR_SaveResultDetails);
            WindowQuestionLeftRight confirmWindow =
                new WindowQuestionLeftRight(mainWindow, LocService.GetString(LANG.MsgConfirm), EnumBtnPriority.Rigth, leftButtonTitle, rightButtonTitle);
            // A question is asked only while Clear is enabled; otherwise the page is left without
            // asking.
            if (btnClear.IsEnabled)
            {
                mainWindow.LoadingOverlay.Visibility = Visibility.Visible;
                confirmWindow.ShowDialog();
                mainWindow.LoadingOverlay.Visibility = Visibility.Collapsed;
            }
            // Leaving happens when there was nothing to ask about or the left button was chosen;
            // any other answer keeps the user on this page.
            if (!btnClear.IsEnabled || confirmWindow.Answer == EnumBtnPriority.Left)
            {
                // The results are dropped, and a full collection with pending finalizers is forced
                // before navigation so the scanned data can be reclaimed before the device page
                // loads.
                garbageGroup = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                var navigationService = NavigationService;
                if (navigationService != null)
                {
                    navigationService.Navigate(new DeviceInfoPage(cleaner.jDevice));
                    // The main window enters its loading state only after navigation has been
                    // requested, and only when a navigator exists.
                    mainWindow.SetLoadingState(true);
                }
            }
        }
    }
}
