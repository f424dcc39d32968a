using System;

public class WalkSettings
{
    /// <summary>
    /// Null limits mean no limit. Recursive is the only filter the walker sets.
    /// </summary>
    public class WalkFilters
    {
        public bool Recursive { get; set; } = true;
        public bool SkipHidden { get; set; } = false;
        public bool FollowSymlinks { get; set; } = false;

        public long? MaxFileSize { get; set; } = null;
        public DateTime? ModifiedAfter { get; set; } = null;
        public int? MaxDepth { get; set; } = null;
    }

    public WalkFilters Filters { get; private set; } = new WalkSettings.WalkFilters();
    
    public void SetRecursive(bool value) => Filters.Recursive = value;
    public void SetSkipHidden(bool value) => Filters.SkipHidden = value;
    public void SetFollowSymlinks(bool value) => Filters.FollowSymlinks = value;

    public void SetMaxFileSize(long? value) => Filters.MaxFileSize = value;
    public void SetModifiedAfter(DateTime? value) => Filters.ModifiedAfter = value;
    public void SetMaxDepth(int? value) => Filters.MaxDepth = value;

    /// <summary>
    /// This replaces the filters object, so any reference held to the old Filters keeps its old
    /// values.
    /// </summary>
    public void ResetFilters()
    {
        Filters = new WalkSettings.WalkFilters();
    }
}
