/*
 * Implements an Explorer-related cleaner marked with the Cleaner attribute, offering two garbage
 * categories. The constructor builds two paths from AppDataPath once: Id returns the first, and
 * both analysis methods search under the second. GetCategories hands each analysis method out as a
 * category's funcClearing delegate. Each call of such a delegate fills a fresh
 * GarbageDirectoryService with matches found by the shared FileDeleter. Searches run only while
 * the GarbageResult reports IsAnalizeMode. Cancellation yields the partial holder, and any other
 * error is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;

[Cleaner]
public class ExplorerCleaner : CleanerBase
{
    /// <summary>
    /// Computed once in the constructor and returned by Id, so every read of Id gives the same
    /// string.
    /// </summary>
    private readonly string id;
    /// <summary>
    /// Fixed at construction; used by the only search in AnalyzeRecentAsync and the first search in
    /// AnalyzeExplorerAsync.
    /// </summary>
    private readonly string recentPath;
    private readonly FileDeleter fileDeleter;

    public ExplorerCleaner()
    {
        fileDeleter = new FileDeleter();

        string idSeparator = Module.fh<string>(-158326391);
        // Any slot not assigned below stays null, and string.Join writes null elements as empty
        // strings. The joined result therefore depends on the array length as well as on the two
        // filled slots.
        string[] idParts = new string[Module.fl<int>(-580818250)];
        idParts[Module.fl<int>(-525895419)] = AppDataPath;
        idParts[Module.fk<int>(-1187860935)] = Module.fh<string>(-927077026);
        id = string.Join(idSeparator, idParts);

        // Built the same way as id, but with its own separator, array length and second segment,
        // so the two paths can differ.
        string recentSeparator = Module.fi<string>(-751714445);
        string[] recentParts = new string[Module.fj<int>(-255716635)];
        recentParts[Module.fl<int>(-525895419)] = AppDataPath;
        recentParts[Module.fi<int>(1012689279)] = Module.fk<string>(-2005359306);
        recentPath = string.Join(recentSeparator, recentParts);
    }

    public override string Id => id;

    public override string Title => Module.fi<string>(1501373132);

    /// <summary>
    /// A new list is built on every read, so a caller changing it does not affect later reads.
    /// </summary>
    public override List<string> Keywords =>
    [
        Module.fj<string>(430438472)
    ];

    public override MenuIcon Icon => new()
    {
        Name = Module.fk<string>(1771973672),
        Width = Module.fk<int>(1446949761),
        Height = Module.fj<int>(-274644425)
    };

    /// <summary>
    /// Returns two new categories per call, with delegates bound to this instance, so both share
    /// fileDeleter and recentPath. Both look up their Description with the same argument.
    /// </summary>
    public override List<GarbageCategory> GetCategories(GarbageResult b)
    {
        return
        [
            new GarbageCategory
            {
                Name = Module.fk<string>(2056439623),
                TitleName = LocService.GetString(Module.fl<string>(1242257271)),
                Description = LocService.GetString(Module.fk<string>(1147085708)),
                Icon = new MenuIcon
                {
                    Name = Module.fk<string>(1678885601),
                    Height = Module.fj<int>(-274644425),
                    Width = Module.fi<int>(-316141353)
                },
                funcClearing = AnalyzeExplorerAsync
            },
            new GarbageCategory
            {
                Name = Module.fk<string>(1716017610),
                TitleName = LocService.GetString(Module.fh<string>(497862403)),
                Icon = new MenuIcon
                {
                    Name = Module.fk<string>(-690283197),
                    Height = Module.fk<int>(1446949761),
                    Width = Module.fh<int>(-2141555019)
                },
                Description = LocService.GetString(Module.fk<string>(1147085708)),
                funcClearing = AnalyzeRecentAsync
            }
        ];
    }

    /// <summary>
    /// Contains no await, so the body runs synchronously on the caller and the returned task is
    /// already complete.
    /// </summary>
    public async Task<GarbageDirectoryService?> AnalyzeExplorerAsync(GarbageResult b)
    {
        // A fresh holder per call; the int is turned into the bool argument by comparing it with
        // zero.
        GarbageDirectoryService o = new(b, Module.fl<int>(-525895419) != 0);
        try
        {
            // Outside analysis mode no search runs, and the untouched holder is returned.
            if (b.IsAnalizeMode)
            {
                // All three searches add to the same holder in this order. The first searches
                // under recentPath, and the other two search under the user profile root with
                // different arguments.
                fileDeleter.Search(recentPath, Module.fi<string>(1959719127), (DeleteMode)Module.fi<int>(56031797), o);
                fileDeleter.Search(UserProfilePath, Module.fk<string>(1767315194), (DeleteMode)Module.fl<int>(-580818250), o);
                fileDeleter.Search(UserProfilePath, Module.fi<string>(-109708293), (DeleteMode)Module.fj<int>(-255716635), o);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Failures other than cancellation discard anything already found: the caller gets
            // null, not a partial holder, whereas a cancellation keeps earlier matches.
            LoggerService.LogError(ex, Module.fi<string>(1315286557));
            return null;
        }

        return o;
    }

    public async Task<GarbageDirectoryService?> AnalyzeRecentAsync(GarbageResult b)
    {
        // Separate holder from the Explorer category, so results of the two categories never mix.
        GarbageDirectoryService o = new(b, Module.fi<int>(-578409400) != 0);
        try
        {
            // Single search, again skipped entirely unless analysis mode is on.
            if (b.IsAnalizeMode)
                fileDeleter.Search(recentPath, Module.fj<string>(844022174), (DeleteMode)Module.fj<int>(1666047372), o);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, Module.fi<string>(514741531));
            return null;
        }

        return o;
    }
}
