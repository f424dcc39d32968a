/*
 * Bindable row describing a start-up program: its caption, icon, executable path, location and
 * approval tag, plus an IsEnabled flag that notifies views.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

public class StartupEntry : INotifyPropertyChanged
{
    public string Caption { get; set; }
    public string ExecutablePath { get; set; }
    public BitmapImage Icon { get; set; }
    public string IconBgColor { get; set; } =  "#18000000";
    private bool _isEnabled;
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Assigning an equal value is ignored, so bound views are notified only on a real
            // change.
            if (_isEnabled != value)
            {
                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }
    }
    public string Location { get; set; }
    public string StartupApprovedTag { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    private StartupApprovalManager _startupApprovalManager = new StartupApprovalManager();
}
