/*
 * Describes one application's garbage as a list of categories and aggregates their figures.
 * TotalSize and CountIsCheckedOrNullItems add up only the categories whose IsCheckedOrNull is
 * true, while CountItems counts every category's items regardless of selection. GetChild and
 * ProcessNames build new lists on each access.
 */
using RalriNia.Model.Garbage;
using System.Collections.Generic;
using System.Linq;

namespace RalriNia.Model
{
    public class GarbageApp : GarbageBase
    {
        public override long TotalSize => GarbageCategories.Sum(category => category.IsCheckedOrNull() ? category.TotalSize : 0);
        public override long CountIsCheckedOrNullItems => GarbageCategories.Sum(category => category.IsCheckedOrNull() ? category.CountIsCheckedOrNullItems : 0);
        public override long CountItems => GarbageCategories.Sum(category => category.CountItems);
        public override List<GarbageBase> GetChild => GarbageCategories.Cast<GarbageBase>().ToList();
        public string ProcessName { get; set; }
        public List<string> ProcessNames => new List<string> { ProcessName };
        public List<GarbageCategory> GarbageCategories { get; set; } = new List<GarbageCategory>();
        public bool IsVisible = true;
        public bool IsNotRecommended = false;
    }
}
