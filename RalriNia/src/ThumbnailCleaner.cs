/*
 * Describes one thumbnail-cache category rooted at the Microsoft\Windows\Explorer folder below
 * RalriNiaData_Root. The constructor fixes that path, and CategoryId returns it. GetCategories
 * hands out a single GarbageCategory whose funcClearing is AnalyzeThumbnailsAsync. In analyze mode
 * that method feeds a fresh GarbageDirectoryService through five FileDeleter.AnalizeFileCount
 * calls: four against the Explorer folder and one against the root itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;


public class ThumbnailCleaner : CleanerBase
{
    private readonly FileDeleter _commonFunc;
    private readonly string _applocalDataPath;

    public override string CategoryId => _applocalDataPath;

    public override string DisplayName => "ThumbNailDescription";

    public override List<string> Keywords => new List<string> { "thumbnail" };

    public override MenuIcon Icon => new MenuIcon { Name = "FileIcon", Height = 25, Width = 35 };

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ThumbnailCleaner()
    {
        _commonFunc = new FileDeleter();
        // With a root of C:\Data this is C:\Data\Microsoft\Windows\Explorer, without a trailing
        // separator.
        _applocalDataPath = string.Join("\\", RalriNiaData_Root, @"Microsoft\Windows\Explorer");
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override List<GarbageCategory> GetCategories(GarbageResult result)
    {
        // The result argument is not read, and the list is rebuilt with freshly looked-up
        // localized strings on every call.
        return new List<GarbageCategory>
        {
            new GarbageCategory { Name = "Obsolete_File", TitleName = LocService.GetString("My_computer_Thumbnail"), Description = LocService.GetString("My_computer_ThumbnailDescription"), Icon = new MenuIcon { Name = "FolderIcon", Height = 20, Width = 25 }, funcClearing = AnalyzeThumbnailsAsync } //내 컴퓨터 썸네일 디렉토리 캐시
        };
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task<GarbageDirectoryService> AnalyzeThumbnailsAsync(GarbageResult result)
    {
        GarbageDirectoryService service = null;

        service = new GarbageDirectoryService(result, false);

        try
        {
            if (result.IsAnalizeMode)
            {
                //폴더 썸네일 디렉토리 캐시
                _commonFunc.AnalizeFileCount(_applocalDataPath, "iconcache*", DeleteMode.file, service);
                // These two names carry no wildcard and are passed with DeleteMode.directory,
                // unlike the file patterns around them.
                _commonFunc.AnalizeFileCount(_applocalDataPath, "ThumbCacheToDelete", DeleteMode.directory, service);
                _commonFunc.AnalizeFileCount(_applocalDataPath, "IconCacheToDelete", DeleteMode.directory, service);

                //[Vista] iconcache_*.db, thumbcache_*.db
                _commonFunc.AnalizeFileCount(_applocalDataPath, "*.db", DeleteMode.file, service);//iconcache_*.db, thumbcache_*.db
                // The thumbs.db lookup uses RalriNiaData_Root rather than the Explorer path.
                _commonFunc.AnalizeFileCount(RalriNiaData_Root, "thumbs.db", DeleteMode.file, service);
            }  
        }
        catch (OperationCanceledException) { return service; }
        catch (System.Exception ex)
        {
            // Any failure other than cancellation is logged and yields null. Cancellation returns
            // the same service object instead, so callers see either null or a service.
            LoggerService.LogError(ex, "galdevex Cleaner Error:");
            return null;
        }

        return service;
    }
}
