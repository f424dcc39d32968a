/*
 * Represents a category of files whose size and counts are computed on each read from its
 * GarbageFiles list rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalveRio.Model.Garbage
{
    public class GarbageCategory : GarbageBase
    {
        public bool IsVisible = false;
        public bool IsExpanded = false;
        public override long TotalSize
        {
            get
            {
                // Adds the sizes of files that are checked or partly checked: files of 100, 30
                // (null) and 50 (unchecked) bytes give 130.
                return GetChild.Sum(b => b.IsCheckedOrNull() ? b.TotalSize : 0);
            }
        }


        public override long CountIsCheckedOrNullItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only files whose IsChecked is true are counted here; a partly checked (null)
                // file is not counted.
                return GetChild?.Count(b => b.IsChecked == true) ?? 0;
            }
        }

        public override long CountItems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return GetChild?.Count ?? 0;
            }
        }
        public override List<GarbageBase> GetChild
        {
            // Builds a new list on every read, so adding to it does not change the category; add
            // to GarbageFiles instead.
            get { return GarbageFiles.Cast<GarbageBase>().ToList(); }
        }

        private List<GarbageFile> _GarbageFiles = new List<GarbageFile>();

        public List<GarbageFile> GarbageFiles
        {
            get
            {
                return _GarbageFiles;
            }

            set
            {
                _GarbageFiles = value;
            }
        }
    }
}
