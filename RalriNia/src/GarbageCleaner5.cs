/*
 * Defines a cleaner plugin that builds two paths from a base value in its constructor and resolves
 * a list of instance paths from the root path. It offers three categories, each calling one of the
 * scan methods. Each scan method creates one GarbageDirectoryService per call and passes it to
 * every _8l call it makes, so all entries go into that single service. The scan methods do all
 * their work synchronously and return an already completed Task.
 */
using Shared.Model;
using Shared.Model.Annotation;
using Shared.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Model.Garbage;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// _instancePaths is assigned again in the constructor from _R(_rootPath), so its empty initializer
/// only applies until construction finishes.
/// </summary>
[CleanerAttribute]public class GarbageCleaner5:CleanerBase2{private readonly string _rootPath;private readonly string _secondaryPath;private readonly FileDeleter _deleter;private readonly List<string> _instancePaths=new List<string>();
/// <summary>
/// _rootPath is built by string.Join over an array whose size and slot positions come from Module,
/// with _cR in one slot and a Module string in another. It must be assigned before the last
/// statement, because _R receives it to fill _instancePaths. _secondaryPath is built the same way,
/// but with a different array size and second slot.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]public GarbageCleaner5(){_deleter=new FileDeleter();string[] rootParts=new string[Module.fh<int>(-407947665)];rootParts[Module.fh<int>(150603730)]=_cR;rootParts[Module.fj<int>(1197436239)]=Module.fh<string>(172786256);_rootPath=string.Join(Module.fl<string>(-1638856912),rootParts);string[] secondaryParts=new string[Module.fk<int>(-1705495253)];secondaryParts[Module.fh<int>(150603730)]=_cR;secondaryParts[Module.fk<int>(-1187860935)]=Module.fi<string>(838214979);_secondaryPath=string.Join(Module.fl<string>(-1638856912),secondaryParts);_instancePaths=_R(_rootPath);}public override string RootPath=>_rootPath;
/// <summary>
/// Each get returns the Module string directly; nothing is cached in a field.
/// </summary>
public override string DisplayName{[MethodImpl(MethodImplOptions.NoInlining)]get=>Module.fi<string>(-1709541182);}
/// <summary>
/// A new one-element list is created on every read, so a caller that changes it affects no other
/// caller.
/// </summary>
public override List<string> SearchPatterns{[MethodImpl(MethodImplOptions.NoInlining)]get=>new List<string>{Module.fk<string>(-247238853)};}
/// <summary>
/// Each read builds a fresh MenuIcon, with its name, width and height taken from Module values.
/// </summary>
public override MenuIcon Icon{[MethodImpl(MethodImplOptions.NoInlining)]get=>new MenuIcon{Name=Module.fl<string>(-2097058501),Width=Module.fk<int>(1446949761),Height=Module.fh<int>(-2141555019)};}
/// <summary>
/// Returns three new categories in the order cache, process-all, temp, and ignores the result
/// argument. Each title and description is a LocService lookup made at call time, so they follow
/// the current localization when this is called. Each funcClearing is bound to one of the private
/// wrappers below.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]public override List<GarbageCategory> GetCategories(GarbageResult result){return new List<GarbageCategory>{new GarbageCategory{Name=Module.fj<string>(-1445761999),TitleName=LocService.GetString(Module.fl<string>(1242257271)),Description=LocService.GetString(Module.fk<string>(-88687623)),Icon=new MenuIcon{Name=Module.fi<string>(-1830782729),Height=Module.fj<int>(-274644425),Width=Module.fi<int>(-316141353)},funcClearing=ClearCacheCategory},new GarbageCategory{Name=Module.fj<string>(-1182232217),TitleName=LocService.GetString(Module.fh<string>(55415491)),Description=LocService.GetString(Module.fl<string>(664776652)),Icon=new MenuIcon{Name=Module.fi<string>(-792849192),Height=Module.fi<int>(-316141353),Width=Module.fj<int>(-274644425)},funcClearing=ProcessAllCategory},new GarbageCategory{Name=Module.fj<string>(107981842),TitleName=LocService.GetString(Module.fh<string>(497862403)),Description=LocService.GetString(Module.fi<string>(-762875073)),Icon=new MenuIcon{Name=Module.fl<string>(-480751218),Height=Module.fk<int>(1446949761),Width=Module.fi<int>(-316141353)},funcClearing=ClearTempCategory}};}
/// <summary>
/// Records nothing unless result.IsAnalizeMode is set; otherwise it returns an empty service. In
/// analyze mode it makes nine _8l calls for each instance path, then two on _rootPath. The root
/// calls still run when _instancePaths is empty. A cancellation returns whatever has been gathered
/// so far. Any other exception is logged, and the task completes with null, so callers must check
/// for null. If the service constructor itself throws, the outer catch returns a faulted task
/// instead.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]public Task<GarbageDirectoryService> ScanCacheAsync(GarbageResult result){try{var directoryService=new GarbageDirectoryService(result,Module.fj<int>(-1524859426)!=0);try{if(result.IsAnalizeMode){foreach(var path in _instancePaths){_deleter._8l(path,Module.fj<string>(-1973596641),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fh<string>(1521701722),(DeleteMode)Module.fk<int>(-1705495253),directoryService);_deleter._8l(path,Module.fj<string>(-1899641420),(DeleteMode)Module.fh<int>(-407947665),directoryService);_deleter._8l(path,Module.fl<string>(195579026),(DeleteMode)Module.fk<int>(-1705495253),directoryService);_deleter._8l(path,Module.fk<string>(1422234703),(DeleteMode)Module.fh<int>(-1852620460),directoryService);_deleter._8l(path,Module.fh<string>(751486660),(DeleteMode)Module.fk<int>(-1705495253),directoryService);_deleter._8l(path,Module.fj<string>(1484739356),(DeleteMode)Module.fj<int>(-255716635),directoryService);_deleter._8l(path,Module.fi<string>(-1267428421),(DeleteMode)Module.fh<int>(-1852620460),directoryService);_deleter._8l(path,Module.fl<string>(-653371292),(DeleteMode)Module.fh<int>(-1852620460),directoryService);}_deleter._8l(_rootPath,Module.fj<string>(1520838997),(DeleteMode)Module.fh<int>(1903113164),directoryService);_deleter._8l(_rootPath,Module.fh<string>(-192587909),(DeleteMode)Module.fk<int>(-1705495253),directoryService);}return Task.FromResult(directoryService);}catch(OperationCanceledException){return Task.FromResult(directoryService);}catch(Exception ex){LoggerService.LogError(ex,Module.fl<string>(35517658));return Task.FromResult<GarbageDirectoryService>(null);}}catch(Exception ex){return Task.FromException<GarbageDirectoryService>(ex);}}
/// <summary>
/// Same structure as the cache scan, but with eight _8l calls per instance path and no calls on
/// _rootPath. With analyze mode off or no instance paths, the returned service stays empty.
/// Cancellation returns the partial service, any other error is logged and yields null, and a
/// constructor failure yields a faulted task.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]public Task<GarbageDirectoryService> ScanTempAsync(GarbageResult result){try{var directoryService=new GarbageDirectoryService(result,Module.fi<int>(-578409400)!=0);try{if(result.IsAnalizeMode){foreach(var path in _instancePaths){_deleter._8l(path,Module.fj<string>(187204880),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fk<string>(-550365879),(DeleteMode)Module.fj<int>(-1524859426),directoryService);_deleter._8l(path,Module.fk<string>(-1352466148),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fl<string>(-1667090103),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fh<string>(-1964415066),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fl<string>(-793031932),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fk<string>(-56051114),(DeleteMode)Module.fi<int>(56031797),directoryService);_deleter._8l(path,Module.fk<string>(1030515106),(DeleteMode)Module.fi<int>(56031797),directoryService);}}return Task.FromResult(directoryService);}catch(OperationCanceledException){return Task.FromResult(directoryService);}catch(Exception ex){LoggerService.LogError(ex,Module.fk<string>(1851276450));return Task.FromResult<GarbageDirectoryService>(null);}}catch(Exception ex){return Task.FromException<GarbageDirectoryService>(ex);}}
/// <summary>
/// For each instance path, clearing mode first calls _vg and then _ae on that path. After that,
/// checked separately, analyze mode makes twenty-five _8l calls for the same path, so with both
/// modes set the clearing calls come before that path's analysis. After the loop, analyze mode adds
/// two calls on _rootPath. Because the flags are tested inside the loop, each path is handled
/// completely before the next one begins. Errors are handled the same way as in the two scan
/// methods.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]public Task<GarbageDirectoryService> ProcessAllAsync(GarbageResult result){try{var directoryService=new GarbageDirectoryService(result,Module.fi<int>(-578409400)!=0);try{foreach(var path in _instancePaths){if(result.IsClearingMode){_vg(path,Module.fh<string>(-2043764173));_ae(path,Module.fi<string>(-204615348));}if(result.IsAnalizeMode){_deleter._8l(path,Module.fi<string>(273713393),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fh<string>(-173270186),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fh<string>(789706463),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fi<string>(-1805705400),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fk<string>(792688261),(DeleteMode)Module.fj<int>(1666047372),directoryService);_deleter._8l(path,Module.fl<string>(-369342887),(DeleteMode)Module.fj<int>(1666047372),directoryService);_deleter._8l(path,Module.fk<string>(843985845),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fi<string>(732059388),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fl<string>(95147614),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fi<string>(1044284300),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fi<string>(1200396756),(DeleteMode)Module.fj<int>(-1524859426),directoryService);_deleter._8l(path,Module.fi<string>(-712918208),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fh<string>(-19559688),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fl<string>(-479188549),(DeleteMode)Module.fi<int>(-1458885410),directoryService);_deleter._8l(path,Module.fl<string>(1079051447),(DeleteMode)Module.fh<int>(150603730),directoryService);_deleter._8l(path,Module.fi<string>(-400693296),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fk<string>(-732236662),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fj<string>(-1080181972),(DeleteMode)Module.fk<int>(-385760666),directoryService);_deleter._8l(path,Module.fj<string>(-657134375),(DeleteMode)Module.fj<int>(-1524859426),directoryService);_deleter._8l(path,Module.fl<string>(1133974278),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(path,Module.fj<string>(-2110287249),(DeleteMode)Module.fk<int>(-595609480),directoryService);_deleter._8l(path,Module.fl<string>(-1657675853),(DeleteMode)Module.fi<int>(-1458885410),directoryService);_deleter._8l(path,Module.fj<string>(-418096861),(DeleteMode)Module.fl<int>(123764303),directoryService);_deleter._8l(path,Module.fl<string>(339946791),(DeleteMode)Module.fh<int>(-1852620460),directoryService);_deleter._8l(path,Module.fl<string>(2117878111),(DeleteMode)Module.fh<int>(-1852620460),directoryService);}}if(result.IsAnalizeMode){_deleter._8l(_rootPath,Module.fi<string>(-420676042),(DeleteMode)Module.fi<int>(-578409400),directoryService);_deleter._8l(_rootPath,Module.fk<string>(-2005332143),(DeleteMode)Module.fl<int>(-525895419),directoryService);}return Task.FromResult(directoryService);}catch(OperationCanceledException){return Task.FromResult(directoryService);}catch(Exception ex){LoggerService.LogError(ex,Module.fl<string>(-813432660));return Task.FromResult<GarbageDirectoryService>(null);}}catch(Exception ex){return Task.FromException<GarbageDirectoryService>(ex);}}
/// <summary>
/// These wrappers only forward to the public methods so they can be assigned to funcClearing in
/// GetCategories. The cache and temp wrappers forward to the scan methods whose names match their
/// own.
/// </summary>
private Task<GarbageDirectoryService> ClearCacheCategory(GarbageResult result)=>ScanCacheAsync(result);private Task<GarbageDirectoryService> ProcessAllCategory(GarbageResult result)=>ProcessAllAsync(result);private Task<GarbageDirectoryService> ClearTempCategory(GarbageResult result)=>ScanTempAsync(result);}
