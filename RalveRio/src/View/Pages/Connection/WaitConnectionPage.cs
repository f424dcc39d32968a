/*
 * Runs a six-page instruction overlay on the connection-waiting screen. Opening it binds three
 * panels to a shared view model and resets to page 1. Back and Next keep CurrentPage within 1–6,
 * and each move calls NavigateToPage to load that page's image and texts from _pageTexts and
 * refresh the Back button. Next on the last page closes the overlay instead of advancing.
 */
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Properties.Language;
using RalveRio.Services;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RalveRio.View.Pages.Connection
{
    public partial class WaitConnectionPage : Page
    {
        private InstructionPageVM _instructionPageVm;  // Ссылка на ViewModel
        public WaitConnectionPage()
        {
            // The view model exists before InitializeComponent, but it becomes a DataContext only
            // when the overlay is opened.
            _instructionPageVm = new InstructionPageVM();  // Инициализация ViewModel
            InitializeComponent();
        }
        private void ShowInstructionOverlay_Click(object sender, RoutedEventArgs e)
        {
            spProgress.DataContext = _instructionPageVm;
            gridNavigation.DataContext = _instructionPageVm;
            spManTexts.DataContext = _instructionPageVm;
            InstructionOverlay.Visibility = Visibility.Visible;
            // Each opening starts from page 1, whatever page was shown last.
            _instructionPageVm.CurrentPage = 1;
            BackButton.Visibility = Visibility.Hidden;
            NavigateToPage();
        }
        /// <summary>
        /// Holds the header, upper text and optional lower text for each page number. The strings
        /// are looked up once, when the page is constructed. An empty lower text means that page
        /// shows a single step.
        /// </summary>
        readonly Dictionary<int, (string Header, string manTop, string manBottom)> _pageTexts = new()
        {
            {1, (LocService.GetString(LANG.Man_Header_1), LocService.GetString(LANG.Man_Text_1), "") },
            {2, (LocService.GetString(LANG.Man_Header_2), LocService.GetString(LANG.Man_Text_2), LocService.GetString(LANG.Man_2_WinGlove)) },
            {3, (LocService.GetString(LANG.Man_Header_3), LocService.GetString(LANG.Man_Text_3), "") },
            {4, (LocService.GetString(LANG.Man_Header_4), LocService.GetString(LANG.Man_Text_4), LocService.GetString(LANG.Man_4_WinGlove)) },
            {5, (LocService.GetString(LANG.Man_Header_5), LocService.GetString(LANG.Man_Text_5), LocService.GetString(LANG.Man_5_WinGlove)) },
            {6, (LocService.GetString(LANG.Man_Header_7), LocService.GetString(LANG.Man_Text_7), "") },
        };

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Page 1 has no predecessor, so Back does nothing there.
            if (_instructionPageVm.CurrentPage > 1)
            {
                _instructionPageVm.CurrentPage--;
                NavigateToPage();
                UpdateNavigationButtons();
            }
        }
        private void NavigateToPage()
        {
            // A relative pack URI built from Loc and the page number; for example, page 3 loads
            // /us/Resources/Images/InstructionGuide/Page_3.png.
            string imageUri = $"/{_instructionPageVm.Loc}/Resources/Images/InstructionGuide/Page_{_instructionPageVm.CurrentPage}.png";
            imgInstruction.Source = new BitmapImage(new Uri(imageUri, UriKind.Relative));
            _instructionPageVm.ManualHeader = _pageTexts[_instructionPageVm.CurrentPage].Header;
            // Steps is emptied and refilled each time so it holds only the current page's one or
            // two texts. The indexer needs CurrentPage to be one of the keys 1 to 6.
            _instructionPageVm.Steps.Clear();
            _instructionPageVm.Steps.Add(_pageTexts[_instructionPageVm.CurrentPage].manTop);
            if (!string.IsNullOrEmpty(_pageTexts[_instructionPageVm.CurrentPage].manBottom))
                _instructionPageVm.Steps.Add(_pageTexts[_instructionPageVm.CurrentPage].manBottom);
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Next on page 6 closes the overlay rather than moving past the last dictionary key.
            if (_instructionPageVm.CurrentPage < 6)
            {
                _instructionPageVm.CurrentPage++;
                UpdateNavigationButtons();
                NavigateToPage();

                UpdateNavigationButtons();
            }
            else
            {
                // The close handler ignores its arguments, so passing null is enough.
                CloseInstructionOverlay_Click(this, null);
            }
        }
        private void CloseInstructionOverlay_Click(object sender, MouseButtonEventArgs e)
        {
            InstructionOverlay.Visibility = Visibility.Collapsed;
        }
        private void UpdateNavigationButtons()
        {
            // Hidden, unlike Collapsed, keeps the button's layout space, so the other controls do
            // not shift on page 1.
            BackButton.Visibility = _instructionPageVm.CurrentPage > 1 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
