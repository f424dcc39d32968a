/*
 * Defines bindable sort choices: SortGroup and SortOption each carry a display name and an
 * IsSelected flag. Each raises PropertyChanged only when IsSelected actually changes value, and
 * Name changes raise no notification. SortViewModel simply holds the two observable collections,
 * together with the selected group and option as plain fields that raise no change events.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SortingComponent
{
    public class SortOption : INotifyPropertyChanged
    {
        public string Name { get; set; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the value it already holds returns early, so bindings are not notified
                // when nothing changed.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SortGroup : INotifyPropertyChanged
    {
        public string Name { get; set; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SortViewModel
    {
        public ObservableCollection<SortGroup> SortGroups { get; set; }
        public ObservableCollection<SortOption> SortOptions { get; set; }
        public SortGroup SelectedGroup;
        public SortOption SelectedOption;
    }
}
