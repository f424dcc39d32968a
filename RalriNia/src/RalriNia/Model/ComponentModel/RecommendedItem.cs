/*
 * Three levels of recommended items (group, app, category) that share a name, a nullable value and
 * an apply-to-all-sub-items flag.
 */
using System.Collections.Generic;

namespace RalriNia.Model.ComponentModel
{

    public class RecommendedBase
    {
        public bool IsApplyForAllSubItems { get; set; } = true;
        public bool? Value { get; set; } = false;
        public string Name { get; set; }
    }
    public class RecommendedGroup : RecommendedBase
    {
        public bool IsApplyForSmartScan = false;
        /// <summary>
        /// The child lists are public fields that start empty, so a new group or app never has a
        /// null list.
        /// </summary>
        public List<RecommendedApp> recommendedApps = new List<RecommendedApp>();
    }

    public class RecommendedApp: RecommendedBase
    {
        public List<RecommendedCategory> recommendedCategories = new List<RecommendedCategory>();
    }

    public class RecommendedCategory : RecommendedBase
    {
    }
}
