/*
 * Implements a registry cleaner whose four categories each map to one method that collects items
 * into a fresh GarbageDirectoryService. Most work goes through systemHelper.Probe.ScanRegistry,
 * which receives Registry.CurrentUser, the holder and two strings per call. AnalyzeRegistryAsync
 * also runs FileDeleter searches under the local and roaming AppData folders. The file searches
 * are limited to analysis mode, but the registry scans run in every mode. CleanFullAsync also
 * calls PrepareCleaning when the GarbageResult is in clearing mode. Every method returns the
 * partial holder on cancellation and returns null after logging any other exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

[Cleaner]
public class RegistryCleaner : CleanerBase
{
    /// <summary>
    /// Shared by all four categories of this instance: its Probe runs every registry scan, and
    /// CleanFullAsync calls its PrepareCleaning.
    /// </summary>
    private WindowsSystemHelper systemHelper;
    /// <summary>
    /// Used only by AnalyzeRegistryAsync for its file searches.
    /// </summary>
    private FileDeleter fileDeleter;

    public RegistryCleaner()
    {
        systemHelper = new WindowsSystemHelper();
        fileDeleter = new FileDeleter();
    }

    public override string Id => Module.fj<string>(482250686);

    /// <summary>
    /// Looked up through LocService on every read rather than cached at construction.
    /// </summary>
    public override string Title => LocService.GetString(Module.fk<string>(363836655));

    public override MenuIcon Icon => new()
    {
        Name = Module.fk<string>(-825351896)
    };

    /// <summary>
    /// Four categories in a fixed order, each with a delegate bound to this instance. No
    /// description or icon is set, unlike the Explorer cleaner's categories.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult b)
    {
        return
        [
            new GarbageCategory
            {
                Name = Module.fh<string>(-7525394),
                TitleName = LocService.GetString(Module.fj<string>(-1601767936)),
                funcClearing = CleanFullAsync
            },
            new GarbageCategory
            {
                Name = Module.fh<string>(-1894843246),
                TitleName = LocService.GetString(Module.fi<string>(-404530716)),
                funcClearing = AnalyzeRegistryAsync
            },
            new GarbageCategory
            {
                Name = Module.fk<string>(289219518),
                TitleName = LocService.GetString(Module.fj<string>(-920755035)),
                funcClearing = CleanSingleKeyAsync
            },
            new GarbageCategory
            {
                Name = Module.fl<string>(-1073944558),
                TitleName = LocService.GetString(Module.fj<string>(-801236278)),
                funcClearing = CleanPartialAsync
            }
        ];
    }

    /// <summary>
    /// Contains no await, so all twelve scans run synchronously before the completed task is
    /// returned.
    /// </summary>
    public async Task<GarbageDirectoryService?> CleanFullAsync(GarbageResult b)
    {
        GarbageDirectoryService o = new(b, Module.fh<int>(150603730) != 0);
        try
        {
            // This first group of four scans runs before PrepareCleaning, whatever the mode.
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fj<string>(-378188681), Module.fl<string>(1217120741));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fj<string>(706944027), Module.fj<string>(482250686));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fk<string>(-2019144599), Module.fi<string>(-1027701400));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fk<string>(1291851645), Module.fj<string>(482250686));

            // Called only in clearing mode. It sits between the two groups, so moving it changes
            // which scans run before it.
            if (b.IsClearingMode)
                systemHelper.PrepareCleaning();

            // The remaining eight scans add to the same holder in order. An exception in any one
            // of them skips the rest.
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fh<string>(1899110181), Module.fl<string>(1217120741));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fh<string>(-1413562743), Module.fl<string>(1217120741));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fi<string>(-152254042), Module.fk<string>(-1356907322));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fj<string>(1222874635), Module.fj<string>(482250686));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fl<string>(-2103356972), Module.fi<string>(-1027701400));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fj<string>(854854469), Module.fi<string>(-1027701400));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fh<string>(-2107338199), Module.fh<string>(-1635815630));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fj<string>(-1673967218), Module.fh<string>(-1635815630));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Even scans that already succeeded are dropped here, because the caller receives null
            // instead of the holder.
            LoggerService.LogError(ex, Module.fi<string>(442221663));
            return null;
        }

        return o;
    }

    public async Task<GarbageDirectoryService?> AnalyzeRegistryAsync(GarbageResult b)
    {
        GarbageDirectoryService o = new(b, Module.fk<int>(-385760666) != 0);
        try
        {
            // File searches run only in analysis mode. The first two pass the same DeleteMode
            // expression, and the last two each use their own.
            if (b.IsAnalizeMode)
            {
                fileDeleter.Search(LocalAppDataPath, Module.fj<string>(1949451072), (DeleteMode)Module.fl<int>(-915062361), o);
                fileDeleter.Search(AppDataPath, Module.fj<string>(2122628860), (DeleteMode)Module.fl<int>(-915062361), o);
                fileDeleter.Search(AppDataPath, Module.fk<string>(1021170987), (DeleteMode)Module.fk<int>(1577522960), o);
                fileDeleter.Search(AppDataPath, Module.fk<string>(-2135932505), (DeleteMode)Module.fi<int>(-1302772954), o);
            }

            // Runs after the optional searches and in every mode, so in clearing mode this scan is
            // the only work done.
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fh<string>(-2063497539), Module.fh<string>(-1635815630));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, Module.fk<string>(-1762656679));
            return null;
        }

        return o;
    }

    /// <summary>
    /// Contains one scan and no mode check, so analysis and clearing both perform it.
    /// </summary>
    public async Task<GarbageDirectoryService?> CleanSingleKeyAsync(GarbageResult b)
    {
        GarbageDirectoryService o = new(b, Module.fj<int>(-1524859426) != 0);
        try
        {
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fh<string>(-547174709), Module.fj<string>(482250686));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, Module.fi<string>(1711104057));
            return null;
        }

        return o;
    }

    /// <summary>
    /// Contains two scans and no mode check; if the first throws anything but cancellation, the
    /// second never runs and null is returned.
    /// </summary>
    public async Task<GarbageDirectoryService?> CleanPartialAsync(GarbageResult b)
    {
        // The holder flag uses the same expression as the one in ExplorerCleaner's
        // AnalyzeExplorerAsync.
        GarbageDirectoryService o = new(b, Module.fl<int>(-525895419) != 0);
        try
        {
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fl<string>(-96291401), Module.fl<string>(1217120741));
            systemHelper.Probe.ScanRegistry(Registry.CurrentUser, o, Module.fi<string>(-235846630), Module.fi<string>(-1027701400));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, Module.fl<string>(2091207589));
            return null;
        }

        return o;
    }
}
