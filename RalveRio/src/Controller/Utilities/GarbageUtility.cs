using RalveRio.Model.Garbage;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalveRio.Controller.Utilities
{
    /// <summary>
    /// Provides utility methods for managing garbage items selections and states.
    /// </summary>
    public class GarbageUtility
    {
        /// <summary>
        /// Checks if the nullable boolean is true or null.
        /// </summary>
        /// <param name="isChecked">Nullable boolean to check.</param>
        /// <returns>True if the value is checked or null.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCheckedOrNull(bool? isChecked)
        {
            // Tri-state check: null stands for a partially checked parent, so it counts as checked
            // here.
            if (isChecked != true)
            {
                return isChecked == null;
            }

            return true;
        }

        /// <summary>
        /// Checks if the nullable boolean is false or null.
        /// </summary>
        /// <param name="isChecked">Nullable boolean to check.</param>
        /// <returns>True if the value is false or null.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsUnCheckedOrNull(bool? isChecked)
        {
            // Mirror of IsCheckedOrNull: false or null returns true, and only true returns false.
            if (isChecked != false)
            {
                return isChecked == null;
            }

            return true;
        }

        /// <summary>
        /// Recursively updates the checked state of child GarbageBase items.
        /// </summary>
        /// <param name="garbageBase">The parent GarbageBase item.</param>
        /// <param name="value">The checked state to set for children.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeChildStatus(GarbageBase garbageBase, bool? value)
        {
            if (garbageBase.GetChild != null)
            {
                if (garbageBase.GetChild.Count > 0)
                {
                    // Every descendant gets the same value, depth first. A null value is copied
                    // down as it is.
                    foreach (GarbageBase child in garbageBase.GetChild)
                    {
                        child.IsChecked = value;
                        ChangeChildStatus(child, value);
                    }

                    // The size total is refreshed after the children change. Nothing happens when
                    // the child list is null or empty.
                    garbageBase.UpdateTotalSize();
                }
            }
        }

        /// <summary>
        /// Updates the checked state of the parent GarbageBase item based on its children's states.
        /// </summary>
        /// <param name="garbageBase">The child GarbageBase item.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeParentStatus(GarbageBase garbageBase)
        {
            if (garbageBase.Parent != null)
            {
                GarbageBase? parent = garbageBase.Parent;
                if (parent != null)
                {
                    var childStates = new System.Collections.Generic.List<bool?>();

                    if (parent.GetChild != null)
                    {
                        foreach (GarbageBase child in parent.GetChild)
                        {
                            childStates.Add(child.IsChecked);
                        }

                        // All true gives true, all false gives false, and any mix or any null
                        // child gives null. Example: children true and false give a null parent.
                        // An empty child list matches the first test, so that parent becomes
                        // checked.
                        if (childStates.All(b => b == true))
                        {
                            parent.IsChecked = true;
                        }
                        else if (childStates.All(b => b == false))
                        {
                            parent.IsChecked = false;
                        }
                        else
                        {
                            parent.IsChecked = null;
                        }
                    }

                    parent.UpdateTotalSize();
                    // Recursion continues up to the root, so every ancestor's state and total
                    // follow the change.
                    ChangeParentStatus(parent);
                }
            }
        }

        /// <summary>
        /// Returns true if any App in the group's children is not recommended.
        /// </summary>
        public bool HasRecommendedGroup(GarbageGroup garbageGroup)
        {
            // True when at least one app is marked not recommended. An empty group gives false.
            return garbageGroup.GarbageApps.Any(b => b.IsNotRecommended);
        }

        /// <summary>
        /// Sets items in the group to their Recommended state:
        /// non-recommended items and their children become unchecked.
        /// </summary>
        /// <param name="garbageGroup">The garbage group to update.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItemsToRecommendedValues(GarbageGroup garbageGroup)
        {
            foreach (GarbageApp garbageGroupApp in garbageGroup.GarbageApps)
            {
                if (garbageGroupApp.IsNotRecommended)
                {
                    // Order matters: the app and its subtree are cleared first, then the ancestors
                    // are recomputed from children that already hold their final states.
                    garbageGroupApp.IsChecked = false;
                    ChangeChildStatus(garbageGroupApp, false);
                    ChangeParentStatus(garbageGroupApp);
                }
            }
        }

        /// <summary>
        /// Forces the garbage clear on the specified garbage group.
        /// </summary>
        /// <param name="garbageGroup">The garbage group to clear.</param>
        public void ForceGarbageClear(GarbageGroup garbageGroup)
        {
            garbageGroup = null!;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
