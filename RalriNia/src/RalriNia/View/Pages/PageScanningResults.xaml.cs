/*
 * Shows the total size of garbage a scan found and sends the user on to a details page, a clearing
 * page or back to the start screen. The constructor stores the garbage groups and the details
 * page, fills in the summary size and decides whether clearing is allowed. The click handlers
 * later read that stored state. Clearing first needs activation, and both clearing and going back
 * to start can ask for confirmation while the main window's overlay is shown.
 */
using RalriNia.Resources;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using RalriNia.View.Pages.Base;
using Shared.Model;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using Shared.Services;
using Shared.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using RalriNia.Model;
using RalriNia.Controller.Services;
using Shared.Extensions;
using CybeDor.Model.Enums;

namespace RalriNia.View.Pages
{ 
    public partial class PageScanningResults : Page
    {
        private readonly List<GarbageGroup> garbageGroups;
        private readonly PageResultDetails pageResultDetails;

        private bool IsSmartScan = false;

        public PageScanningResults(List<GarbageGroup> garbageGroups, PageResultDetails pageResultDetails, bool IsSmartScan)
        {
            this.garbageGroups = garbageGroups;
            this.pageResultDetails = pageResultDetails;
            this.IsSmartScan = IsSmartScan;
            InitializeComponent();

            tbTotalSize.Text = SharedFileUtility.FormatFileSize(garbageGroups.Sum(x => x.TotalSize));
            // Clear is enabled only when the groups together hold at least one item counted as
            // checked or null. For example, counts of 0 and 3 give 3, so the button is enabled.
            // Back-to-start reads this flag again to decide whether to confirm.
            btnClear.IsEnabled = garbageGroups.Sum(x => x.CountIsCheckedOrNullItems) > 0;

            this.Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the animation when the page unloads, for example after navigating away.
            LottieAnimation.StopAnimation();
        }

        private async void ShowDetails_Click(object sender, RoutedEventArgs e)
        {      
            if (NavigationService != null)
            {
                // Navigates to the same details page instance passed to the constructor, so its
                // PageIsLoaded state carries over to the clear handler.
                NavigationService.Navigate(pageResultDetails);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Without activation a modal purchase window opens instead, and no clearing or
            // navigation follows.
            if (!Model.Authentication.AuthManagment.Instance.HasActivation())
            {
                WinPurchaseSubcription winPurchaseSubcription = new WinPurchaseSubcription((IJWindow)Window.GetWindow(this));
                winPurchaseSubcription.ShowDialog();
            }
            else
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                var ContinueBtnText = LocService.GetString("btnContine");
                var BtnBackText = LocService.GetString("btnBack");
                var Description = LocService.GetString("WindowQuestionLeftRight_GoToClear");
                var confirmDialog = new WindowQuestionLeftRight(mainWindow, Description, EnumBtnPriority.Rigth, BtnBackText, ContinueBtnText);
                mainWindow.OverlayRectangle.Visibility = Visibility.Visible;

                // The confirmation appears only if the details page has never loaded. A user who
                // has already viewed the details is not asked.
                if (pageResultDetails.PageIsLoaded == false)
                {
                    confirmDialog.ShowDialog();
                }

                mainWindow.OverlayRectangle.Visibility = Visibility.Hidden;

                // The PageIsLoaded check comes first, so when the dialog was skipped its Answer is
                // not relied on.
                if (pageResultDetails.PageIsLoaded ||
                    confirmDialog.Answer == EnumBtnPriority.Rigth)
                {
                    if (NavigationService != null)
                    {
                        NavigationService.Navigate(new PageClearing(garbageGroups, IsSmartScan));
                    }
                }
            }
        }
         
        private void btnBackToStart_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            var backToStartText = LocService.GetString("btnBackToStart");
            var cancelText = LocService.GetString("btnCancel");
            var Description = LocService.GetString("WindowQuestionLeftRight_BackToStart");
            var confirmDialog = new WindowQuestionLeftRight (mainWindow, Description , EnumBtnPriority.Rigth, cancelText, backToStartText);

            // Confirmation is asked only when there is something to clear. Otherwise the page goes
            // straight back to start.
            if (btnClear.IsEnabled)
            {
                mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
                confirmDialog.ShowDialog();
                mainWindow.OverlayRectangle.Visibility = Visibility.Hidden;
            }

            if (btnClear.IsEnabled == false || confirmDialog.Answer == EnumBtnPriority.Rigth)
            {
                // The groups go through the cleanup service's BackToStart before the start page
                // opens with the main window's current group. The menu is re-enabled only when
                // navigation is possible.
                new GarbageCleanupService().BackToStart(garbageGroups);

                if (NavigationService != null)
                {
                    NavigationService.Navigate(new PageStart(mainWindow.CurrentGroup));
                    mainWindow.SetMenuEnabled(true);
                }
            }
        }
    }
}
