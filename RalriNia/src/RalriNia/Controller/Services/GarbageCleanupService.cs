using System.Collections.Generic;
using System.Linq;
using RalriNia.Controller.Cleaners;
using RalriNia.Model;
using RalriNia.Model.ComponentModel;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Services
{
    /// <summary>
    /// The scan results as the pages use them: the check-box tree (a parent is checked when all
    /// its children are, unchecked when none is, undetermined in between), the recommended
    /// defaults from ConfigCleaner and the totals.
    /// </summary>
    public class GarbageCleanupService
    {
        /// <summary>
        /// Prepares the scan results for the details page: drops what holds nothing, links every
        /// node to its parent and applies the recommended defaults.
        /// </summary>
        public void PrepareResults(List<GarbageGroup> garbageGroups, bool isSmartScan)
        {
            foreach (var garbageGroup in garbageGroups)
            {
                foreach (var garbageApp in garbageGroup.GarbageApp)
                {
                    garbageApp.GarbageCategories = garbageApp.GarbageCategories.Where(x => x.GetChild.Count > 0).ToList();
                }
                garbageGroup.GarbageApp = garbageGroup.GarbageApp.Where(x => x.GarbageCategories.Count > 0).ToList();
                SetParents(garbageGroup);
            }

            SetsDefaultRecommendedGroup(garbageGroups, isSmartScan);
        }

        public bool CheckRecommendedGroup(List<GarbageGroup> garbageGroups, bool isSmartScan)
        {
            return garbageGroups.Any(x => GetRecommendedGroup(x, isSmartScan) != null);
        }

        /// <summary>
        /// Gives the items the recommended list names their recommended value (unchecked).
        /// </summary>
        public void SetsDefaultRecommendedGroup(List<GarbageGroup> garbageGroups, bool isSmartScan)
        {
            foreach (var garbageGroup in garbageGroups)
            {
                var recommendedGroup = GetRecommendedGroup(garbageGroup, isSmartScan);
                if (recommendedGroup == null) continue;

                foreach (var garbageApp in garbageGroup.GarbageApp)
                {
                    foreach (var recommendedApp in recommendedGroup.recommendedApps.Where(x => recommendedGroup.IsApplyForAllSubItems || x.Name == garbageApp.Name))
                    {
                        foreach (var garbageCategory in garbageApp.GarbageCategories)
                        {
                            var recommendedCategory = recommendedApp.recommendedCategories.FirstOrDefault(x => x.Name == garbageCategory.Name);
                            if (recommendedCategory == null && !recommendedApp.IsApplyForAllSubItems) continue;

                            SetIsChecked(garbageCategory, (recommendedCategory ?? (RecommendedBase)recommendedApp).Value);
                            ReviewParentStatus(garbageCategory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the node and everything under it.
        /// </summary>
        public void SetIsChecked(GarbageBase garbageBase, bool? value)
        {
            garbageBase.IsChecked = value;
            foreach (var child in garbageBase.GetChild ?? new List<GarbageBase>())
            {
                SetIsChecked(child, value);
            }
        }

        public void UncheckedChilds(GarbageBase garbageBase)
        {
            foreach (var child in garbageBase.GetChild ?? new List<GarbageBase>())
            {
                SetIsChecked(child, false);
            }
        }

        public void SetIsCheckedAndParent(GarbageBase garbageBase, bool? value)
        {
            garbageBase.IsChecked = value;
            ReviewParentStatus(garbageBase);
        }

        /// <summary>
        /// Recomputes every ancestor from its children.
        /// </summary>
        public void ReviewParentStatus(GarbageBase garbageBase)
        {
            var parent = garbageBase.Parent;
            if (parent?.GetChild == null) return;

            if (parent.GetChild.All(x => x.IsChecked == true))
                parent.IsChecked = true;
            else if (parent.GetChild.All(x => x.IsChecked == false))
                parent.IsChecked = false;
            else
                parent.IsChecked = null;

            ReviewParentStatus(parent);
        }

        /// <summary>
        /// Refreshes the sizes shown for every node and returns the checked total.
        /// </summary>
        public long CalculateTotalStorage(List<GarbageGroup> garbageGroups, bool isSmartScan)
        {
            foreach (var garbageGroup in garbageGroups)
            {
                garbageGroup.UpdateTotalSize();
                garbageGroup.GarbageApp.ForEach(x => x.UpdateTotalSize());
                garbageGroup.GarbageApp.SelectMany(x => x.GarbageCategories).ToList().ForEach(x => x.UpdateTotalSize());
            }
            return garbageGroups.Sum(x => x.TotalSize);
        }

        /// <summary>
        /// Drops the results, so they are not kept once the user leaves them.
        /// </summary>
        public void ClearGarbageGroups(List<GarbageGroup> garbageGroups)
        {
            garbageGroups.ForEach(x => x.GarbageApp.Clear());
        }

        public void BackToStart(List<GarbageGroup> garbageGroups) => ClearGarbageGroups(garbageGroups);

        private void SetParents(GarbageBase garbageBase)
        {
            foreach (var child in garbageBase.GetChild ?? new List<GarbageBase>())
            {
                child.Parent = garbageBase;
                SetParents(child);
            }
        }

        private RecommendedGroup GetRecommendedGroup(GarbageGroup garbageGroup, bool isSmartScan)
        {
            return new ConfigCleaner().GetRecommendedItems().FirstOrDefault(x => x.Name == garbageGroup.Name && (!isSmartScan || x.IsApplyForSmartScan));
        }
    }
}
