/*
 * Holds walk options in a nested filter object. The setters write into that object, and
 * ResetFilters swaps it for a fresh one with default values.
 */
using System;

public class WalkSettings
{
    public class WalkFilters
    {
        public bool Recursive { get; set; } = true;
        public bool SkipHidden { get; set; } = false;
        public bool FollowSymlinks { get; set; } = false;

        public long? MinFileSize { get; set; } = null;
        public DateTime? ModifiedAfter { get; set; } = null;
        public int? MaxResults { get; set; } = null;
    }

    public WalkFilters Filters { get; private set; } = new WalkSettings.WalkFilters();
    
    public void SetRecursive(bool value) => Filters.Recursive = value;
    public void SetSkipHidden(bool value) => Filters.SkipHidden = value;
    public void SetFollowSymlinks(bool value) => Filters.FollowSymlinks = value;

    public void SetMinFileSize(long? value) => Filters.MinFileSize = value;
    public void SetModifiedAfter(DateTime? value) => Filters.ModifiedAfter = value;
    public void SetMaxResults(int? value) => Filters.MaxResults = value;

    public void ResetFilters()
    {
        // This replaces the whole object, so a Filters reference taken earlier keeps its old
        // values and does not track later setter calls.
        Filters = new WalkSettings.WalkFilters();
    }
}
