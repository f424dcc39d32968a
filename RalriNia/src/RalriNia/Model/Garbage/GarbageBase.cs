using System.ComponentModel;
using RalriNia.Model.Base;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.Model.Garbage;

public class GarbageBase : INotifyPropertyChanged, IGroup
{
    public virtual GarbageBase Parent { get; set; } = null;
       

    /// <summary>
    /// New nodes start checked.
    /// </summary>
    private bool? _isChecked = true;
    public string Name { get; set; }
    public string TitleName { get; set; }
    public string Description { get; set; }
    public virtual MenuIcon Icon { get; set; }
    public MenuIcon HoverIcon { get; set; } //неактивный
    public EnumCleanerMenu Tag { get; set; }
    public virtual long TotalSize { get; set; } = 0; // Для директорий это общий размер вложенных файлов
    public virtual long CountIsCheckedOrNullItems { get; } = 0; // Для директорий это количество отмеченных вложенных элементов
    public virtual long CountItems { get; } = 0; // Для директорий это количество вложенных элементов


    /// <summary>
    /// The sizes the result tree shows (formatted by ByteConverter).
    /// </summary>
    public long CommonSizeFormatted => TotalSize;
    public long SizeFormatted => TotalSize;

    public void UpdateTotalSize()
    {
        OnPropertyChanged("TotalSize");
        OnPropertyChanged(nameof(CommonSizeFormatted));
        OnPropertyChanged(nameof(SizeFormatted));
    }
        
    /// <summary>
    /// Also raises the sizes, since the totals depend on check state; nothing is passed on to
    /// children or parents.
    /// </summary>
    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged("IsChecked");
            UpdateTotalSize();
        }
    }      
        
    // Определяем, выбран ли файл
    public bool IsCheckedOrNull()
    {
        // null means indeterminate and counts as selected here, and as unselected in
        // IsUnCheckedOrNull.
        return IsChecked == true || IsChecked == null;
    }

    // Определяем, выбран ли или 
    public bool IsUnCheckedOrNull()
    {
        return IsChecked == false || IsChecked == null;
    }

    /// <summary>
    /// Event PropertyChange
    /// </summary>
    /// <param name="propertyName"></param>
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
        
    /// <summary>
    /// Stays null for types that do not override it.
    /// </summary>
    public virtual List<GarbageBase> GetChild { get; set; } = null;
}



/// <summary>
/// Model for staring
/// </summary>
public class GarbageResult
{
    private GaldeVexMode JMode;
    public List<GarbageFile> garbageItems;
    public double countOnePercent;
    public ProgressBar progressBar;
    public GarbageResult(GaldeVexMode JMode)
    {
        this.JMode = JMode;
    }
    /// <summary>
    /// Only for anlize mode
    /// </summary>
    public bool IsAnalizeMode
    {
        get
        {
            return JMode.Equals(GaldeVexMode.Analize);
        }
    }

    public bool IsClearingMode
    {
        get
        {
            return JMode.Equals(GaldeVexMode.Clearing);
        }
    }
}
