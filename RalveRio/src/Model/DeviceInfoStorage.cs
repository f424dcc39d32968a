/*
 * Holds a device's storage totals and derives the used percentage from them. The three sizes are
 * plain properties with no change notification. IsValidData decides whether DeviceInfo exposes the
 * object at all.
 */
using Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalveRio.Model;

public class DeviceInfoStorage : INotifyPropertyChanged
{

    private int _usedInPercent;
    private long _total;
    private long _free;
    private long _used;

    public long Total
    {
        get => _total;
        set => _total = value;
    }

    public long Free
    {
        get => _free;
        set => _free = value;
    }

    public long Used
    {
        get => _used;
        set => _used = value;
    }

    /// <summary>
    /// Computed from Used and Total on every read. For example, Used 30 and Total 120 gives
    /// 30/120·100 = 25. A Total of zero or below gives 0 instead of dividing by zero.
    /// </summary>
    public int UsedInPercent
    {
        get
        {
            if (Total <= 0)
                return 0;

            return (int)Math.Round((double)Used / Total * 100);
        }
        set => SetField(ref _usedInPercent, value);
    }
    /// <summary>
    /// Requires nonzero Total and Used and Used ≤ Total. Free is not checked, and negative values
    /// pass as long as Used ≤ Total and neither is zero.
    /// </summary>
    public bool IsValidData()
    {
        if (Total == 0 || Used == 0)
        {
            return false;
        }
        if (Total < Used)
        {
            return false;
        }
        return true;
    }



    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
