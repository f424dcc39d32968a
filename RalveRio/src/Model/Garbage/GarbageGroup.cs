/*
 * Groups GarbageApp entries and rolls their sizes and counts up on each read instead of storing
 * them.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalveRio.Model.Garbage
{
    public class GarbageGroup : GarbageBase
    {
        private List<GarbageApp> _GarbageApps = new List<GarbageApp>();
        public override long TotalSize
        {
            get
            {
                // Skips apps whose IsChecked is false; an app that is checked or partly checked
                // adds whatever its TotalSize returns.
                return GarbageApps.Sum(b => b.IsCheckedOrNull() ? b.TotalSize : 0);
            }
        }


        public override long CountIsCheckedOrNullItems
        {
            get
            {
                // Counts from unchecked apps are dropped here, while CountItems below adds every
                // app's count.
                return GarbageApps.Sum(b => b.IsCheckedOrNull() ? b.CountIsCheckedOrNullItems : 0);
            }
        }

        public override long CountItems
        {
            get
            {
                return GarbageApps.Sum(b => b.CountItems);
            }
        }
        public override List<GarbageBase> GetChild
        {
            // A fresh copy on each read, so changes belong in GarbageApps.
            get { return GarbageApps.Cast<GarbageBase>().ToList(); }
        }

        public List<GarbageApp> GarbageApps
        {
            get
            {
                return _GarbageApps;
            }

            set
            {
                _GarbageApps = value;
            }
        }
    }
}
