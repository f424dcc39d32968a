/*
 * Provides a cleaner with four garbage categories that work against HKEY_CURRENT_USER through the
 * _registryCleaner field, and the file category also scans directories through a DirectoryCleaner.
 * Each category method creates its own GarbageDirectoryService from the incoming GarbageResult and
 * passes it to every call, so results gather in one collector per category. Registry calls run in
 * every mode, directory scans run only in analysis mode, and CleanRegistryAsync adds one extra
 * step in clearing mode. Cancellation returns the partly filled collector; any other exception is
 * logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Shared.Model;
using Shared.Services;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Garbage;

using Microsoft.Win32;


[Cleaner]
public class RegistryGarbageCleaner : GarbageCleanerBase
{
    /// <summary>
    /// Created at field initialisation and shared by all four category methods; every registry pass
    /// goes through its _jE member.
    /// </summary>
    private readonly _mc _registryCleaner = new _mc();
    private readonly DirectoryCleaner _directoryCleaner;
    
    public RegistryGarbageCleaner()
    {
        _directoryCleaner = new DirectoryCleaner();
    }
    
    /// <summary>
    /// DisplayName and ProcessName return the same fixed string.
    /// </summary>
    public override string DisplayName => "Mb9781948adf3406494ae504c6a898005";
    public override string Description => LocService.GetString("_0C79");
    public override string ProcessName => "Mb9781948adf3406494ae504c6a898005";
    public override MenuIcon Icon => new MenuIcon { Name = "disco" };
    public override bool IsSupported => true;

    /// <summary>
    /// The b argument is not read; these entries set only Name, TitleName and funcClearing, leaving
    /// Description and Icon unset.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult b) => new List<GarbageCategory>
    {
        new GarbageCategory { Name = "M0a3258722af04b96a0ce5ef02bad0a02", TitleName = LocService.GetString("_6D69_2"), funcClearing = CleanRegistryAsync },
        new GarbageCategory { Name = "M02f6a15fced944f4abee83be2c7f89fa", TitleName = LocService.GetString("_5113_2"), funcClearing = CleanFilesAsync },
        new GarbageCategory { Name = "M99f965d363814813a48801b5d469b5e6", TitleName = LocService.GetString("_04B5_2"), funcClearing = CleanSharedRegistryAsync },
        new GarbageCategory { Name = "Me63c9f48f38f426d9e9bb8f25666587f", TitleName = LocService.GetString("_D3FE_2"), funcClearing = CleanRunHistoryAsync },
    };

    public async Task<GarbageDirectoryService> CleanRegistryAsync(GarbageResult b)
    {
        GarbageDirectoryService dir = new GarbageDirectoryService(b, false);

        try
        {
            // Each call passes Registry.CurrentUser, the shared dir and a pair of strings; second
            // strings repeat across calls, and the fourth call's second string equals DisplayName.
            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M2fcf18bc5c6543dab43269df31bcd4d5",
                "M7d5fc3c9993e4ed7b9548482f71873a0");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "Me22030e4a6664e4cb383350294e9669c",
                "M5c084496ff664b0181475bad883b1d69");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M0049cf80a7fe462e87186aac670312b0",
                "M0ec5a82d97d4471bb0081e944d636dff");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M81ecf79f0819482c87b85bd4b12440d8",
                "Mb9781948adf3406494ae504c6a898005");

            // _6b is called only in clearing mode and sits after the first four registry calls and
            // before the remaining eight, so in that mode it runs after those four have added to
            // dir.
            if (b.IsClearingMode)
            {
                _registryCleaner._6b();
            }

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M5bf58f01d08445e5bb450a8f99fbcd99",
                "Mcec405edc4ad49c69d95739723cf1988");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M18bb15eaf3d9428b8a9a547f7e9285da",
                "Mb9781948adf3406494ae504c6a898005");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M40fdc4562b844555ae43f2841bab053c",
                "M7d5fc3c9993e4ed7b9548482f71873a0");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "Meb105633023246ce8e87eca52c9a1e87",
                "M7d5fc3c9993e4ed7b9548482f71873a0");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "Mfca5c6551a62431d996289920054f648",
                "Mcec405edc4ad49c69d95739723cf1988");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M3b6e0c1f8a2d4e7b9c5a1d3f6e8b2c40",
                "Mcec405edc4ad49c69d95739723cf1988");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M6a1d9e4c2b7f4a3e8d5c0b9f1e2a7d36",
                "M7d5fc3c9993e4ed7b9548482f71873a0");

            _registryCleaner._jE._i(
                Registry.CurrentUser, dir, "M9e2c7b4a1d6f4c8e3b0a5d7f2c9e1b48",
                "M0ec5a82d97d4471bb0081e944d636dff");
        }
        catch (OperationCanceledException ) { return  dir; }
        catch (Exception ex)
        {
            // This tag is shared with CleanFilesAsync, so the log entry alone does not tell the
            // two methods apart.
            LoggerService.LogError(ex, "_5");
            return null;
        }

        return dir;
    }
    
    public async Task<GarbageDirectoryService> CleanFilesAsync(GarbageResult b)
    {
        GarbageDirectoryService dir = new GarbageDirectoryService(b, false);

        try
        {
            // The four scans use two base paths and three DeleteMode values and are skipped
            // outside analysis mode.
            if (b.IsAnalizeMode)
            {
                _directoryCleaner._jC(ProgramFilesPath, "_23B0", Shared.Model.Enums.DeleteMode.FileOnly, dir);
                _directoryCleaner._jC(LocalAppDataPath, "_113F", Shared.Model.Enums.DeleteMode.FileOnly, dir);
                _directoryCleaner._jC(LocalAppDataPath, "_FA96", Shared.Model.Enums.DeleteMode.Directory, dir);
                _directoryCleaner._jC(LocalAppDataPath, "_1A22", Shared.Model.Enums.DeleteMode.DirectoryRecurse, dir);
            }
            
            // Runs in every mode, after the scans when they run; if a scan throws, this call is
            // skipped.
            _registryCleaner._jE._i(Registry.CurrentUser, dir, "M91691c4ed50b4683bb0dc9cbb02f3fcd", "M7d5fc3c9993e4ed7b9548482f71873a0");
            // Success returns from inside try; a non-cancel exception is logged and falls through
            // to the null return below.
            return dir;
        }
        catch (OperationCanceledException) { return dir; }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_5");
        }

        return null;
    }

    public async Task<GarbageDirectoryService> CleanSharedRegistryAsync(GarbageResult b)
    {
        GarbageDirectoryService dir = new GarbageDirectoryService(b, false);

        try
        {
            // A single registry pass whose second string matches the one used by two calls in
            // CleanRegistryAsync.
            _registryCleaner._jE._i(Registry.CurrentUser, dir, "M5c9099c0e91d4b829284399c9677b04b", "M5c084496ff664b0181475bad883b1d69");
            return dir;
        }
        catch (OperationCanceledException ) { return  dir; }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "_6");
        }

        return null;
    }

    public async Task<GarbageDirectoryService> CleanRunHistoryAsync(GarbageResult b)
    {
        GarbageDirectoryService dir = new GarbageDirectoryService(b, false);

        try
        {
            // Two passes in order into one dir; if the first throws OperationCanceledException,
            // the second is skipped and dir holds only the first's entries.
            _registryCleaner._jE._i(Registry.CurrentUser, dir, "M07639b8e3361460e80099adb38b8f10f", "M5c084496ff664b0181475bad883b1d69");
            _registryCleaner._jE._i(Registry.CurrentUser, dir, "M43b41b6036154820b8657cee984d018d", "Mcec405edc4ad49c69d95739723cf1988");
            return dir;
        }
        catch (OperationCanceledException ) { return dir; }
        catch (Exception ex)
        {
            // After logging, control falls through to the null return.
            LoggerService.LogError(ex, "_7");
        }

        return null;
    }
}
