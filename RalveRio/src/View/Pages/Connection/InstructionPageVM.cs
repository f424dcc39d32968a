/*
 * View-model state for a six-page instruction walkthrough, bound through INotifyPropertyChanged.
 * The constructor picks a locale code from saved settings and starts at page one. Setting
 * CurrentPage also sets ProgressText and NextText, so one assignment refreshes all three bound
 * labels.
 */
using RalriNia.Controller.Utilities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Shared.Services;

namespace RalveRio.View.Pages.Connection
{
    public class InstructionPageVM : INotifyPropertyChanged
    {
        private readonly string _loc;
        private int _currentPage;
        private string _progressText;
        private string _nextText;
        private string _manualHeader;

        public string Loc => _loc;
        
        public event PropertyChangedEventHandler? PropertyChanged;

        public InstructionPageVM()
        {
            // Any language other than "kor" falls back to "us".
            if (SettingsUtility.GetSettings().Lang == "kor")
                _loc = "kor";
            else _loc = "us";
            // This setter already fills both labels, so the next two lines assign the same values
            // again.
            CurrentPage = 1;
            NextText = LocService.GetString("NextButtonKey");
            ProgressText = "1/6";
            Steps = new ObservableCollection<string>();
        }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPage)));
                // For example, page 3 yields "3/6"; the value is not range-checked, so 7 yields
                // "7/6".
                ProgressText = $"{_currentPage}/6";
                // Only page 6 shows the confirm caption; every other page shows the next caption.
                NextText = _currentPage == 6 ? LocService.GetString("ConfirmKey") : LocService.GetString("NextButtonKey");
            }
        }
        public string ProgressText
        {
            get => _progressText;
            set { 
                _progressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressText)));
            }
        }
        public string NextText
        {
            get => _nextText;
            set
            {
                _nextText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NextText)));
            }
        }

        public string ManualHeader
        {
            get => _manualHeader;
            set { 
                _manualHeader = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ManualHeader)));
            }
        }
    
        /// <summary>
        /// Starts empty in the constructor; its auto setter raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<string> Steps { get; set; }   
    }
}
