/*
 * Groups one app's garbage categories and rolls their sizes and counts up into the GarbageBase
 * totals. Size and selected-item counts include only categories where IsCheckedOrNull is true.
 * CountItems includes every category.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalveRio.Model.Garbage;

public class GarbageApp : GarbageBase
{
    private List<GarbageCategory> _garbageCategories;
    public bool IsVisible;
    public bool IsExpanded;
    public bool IsNotRecommended;
    public List<GarbageCategory> GarbageCategories
    {
        get => _garbageCategories;
        set => _garbageCategories = value;
    }

    public GarbageApp()
    {
        _garbageCategories = new List<GarbageCategory>();
        IsVisible = true;
        IsExpanded = false;
    }

    public override long TotalSize => GarbageCategories.Sum(x => x.IsCheckedOrNull() ? x.TotalSize : 0);
    public override long CountIsCheckedOrNullItems => GarbageCategories.Sum(x => x.IsCheckedOrNull() ? x.CountIsCheckedOrNullItems : 0);
    public override long CountItems => GarbageCategories.Sum(x => x.CountItems);
    /// <summary>
    /// Builds a new list on each access, so changes to the returned list do not affect
    /// GarbageCategories.
    /// </summary>
    public override List<GarbageBase> GetChild => GarbageCategories.Cast<GarbageBase>().ToList();
}
