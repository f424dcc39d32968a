/*
 * A named menu entry that carries an EnumMenuCheck value and a selection flag, and reports
 * selection changes through INotifyPropertyChanged.
 */
using Shared.Model.Enums;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CybeDor.Model.Enums;

namespace RalriNia.Model.ComponentModel;

public class MenuCheckItem : INotifyPropertyChanged
{
    public EnumMenuCheck enumGarbageChecked { get; set; }
    public string Name { get; set; }
    
    private bool _IsSelected = false;

    public bool IsSelected
    {
        get => _IsSelected;
        set
        {
            // Every assignment raises IsSelected, even when the value is unchanged.
            _IsSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }

    // Событие, о котором будет уведомлять объект
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
