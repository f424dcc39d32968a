/*
 * Groups the tariffs that share one device count into a single selectable entry with its own
 * caption. Only IsSelected raises PropertyChanged. DeviceCount and Tariffs are plain properties,
 * so changing them raises no event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace RalriNia.Model.Authentication
{
    public class JTariffGroupByCountDevice : INotifyPropertyChanged
    {
        public string TitleDeviceCount
        {
            get
            {
                // The caption is rebuilt on every read by appending the word directly to
                // DeviceCount.
                return DeviceCount.ToString() + "устройств" ;
            }
        }
        public string DeviceCount { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The check skips the event when the same value is set again.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public List<JTariff> Tariffs { get; set; }

        #region RaisePropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }
}
