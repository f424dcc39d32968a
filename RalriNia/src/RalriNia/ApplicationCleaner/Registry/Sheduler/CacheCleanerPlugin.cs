/*
 * Defines a cleaner plugin for the "Sheduler" category that is selected by default and offers one
 * garbage category, whose clearing delegate runs CleanAsync through ClearAsync. In analyze mode
 * CleanAsync passes a new GarbageDirectoryService to the cleaner's _GN. Otherwise it awaits _nm on
 * the result and then removes the checked items.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Services;
using RalriNia.Model.Garbage;
using RalriNia.Model;
namespace RalriNia.ApplicationCleaner.Registry.Sheduler;
[CleanerAttribute]
public class CacheCleanerPlugin : CleanerBase
{
    public CacheCleanerPlugin()
    {
    }

    public override string CategoryKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return "Sheduler";
        }
    }

    public override string LocalizedTitle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return LocService.GetString("SheduledTasksClengingTitle");
        }
    }

    public override MenuIcon Icon
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Only Name is set on the default value, so every other MenuIcon field keeps its
            // default.
            MenuIcon result = default(MenuIcon);
            result.Name = "Clock";
            return result;
        }
    }

    public override bool IsSelectedByDefault
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> BuildCategories(GarbageResult b)
    {
        List<GarbageCategory> list = new List<GarbageCategory>();
        GarbageCategory garbageCategory = new GarbageCategory();
        garbageCategory.Name = "ShedulerDetailsForUnactualAppScheduler";
        garbageCategory.TitleName = LocService.GetString("ShedulerDetailsForUnactualAppSchedulerTitle");
        garbageCategory.Description = LocService.GetString("ShedulerDetailsForUnactualAppSchedulerDescription");
        // The method group binds ClearAsync, so invoking funcClearing runs CleanAsync on the given
        // result.
        garbageCategory.funcClearing = ClearAsync;
        garbageCategory.IsVisible = true;
        list.Add(garbageCategory);
        return list;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> CleanAsync(GarbageResult b)
    {
        try
        {
            GarbageDirectoryService directoryService = new GarbageDirectoryService(b, true);
            GarbageCleaner2 cleaner = new GarbageCleaner2();
            // Analyze mode returns before _nm runs, so b.garbageItems is left untouched.
            if (b.IsAnalizeMode)
            {
                cleaner._GN(directoryService);
                return directoryService;
            }
            await cleaner._nm(b);
            // Keeps only the items whose IsChecked is false in a new list; for example, five items
            // with two checked leave three.
            b.garbageItems = b.garbageItems.Where(file => !file.IsChecked).ToList();
            return directoryService;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Scanning for AvailableSoftware");
            return null;
        }
    }

    private Task<GarbageDirectoryService> ClearAsync(GarbageResult b)
    {
        return CleanAsync(b);
    }
}
