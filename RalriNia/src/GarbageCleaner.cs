/*
 * Defines a CleanerBase2 subclass that supplies a root path, title, search patterns, menu icon and
 * three garbage categories. Each category's funcClearing delegate forwards to one of three Analyze
 * methods, so analysing and clearing share one code path and the GarbageResult's mode flags pick
 * which calls run. Each of those methods creates a GarbageDirectoryService, passes it with a base
 * path, a pattern and a DeleteMode to a series of FileDeleter calls, and returns it. The
 * constructor builds _dataPath, which is the base for most of these calls.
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

/// <summary>
/// Marked with the Cleaner attribute; the overrides below supply the values the base class reads,
/// each built from Module or LocService calls.
/// </summary>
[Cleaner]
public class GarbageCleaner : CleanerBase2
{
	/// <summary>
	/// Set once in the constructor and exposed unchanged through RootPath.
	/// </summary>
	private readonly string _rootPath;

	/// <summary>
	/// Base path for most FileDeleter calls below; readonly, so it stays fixed for the instance's
	/// lifetime.
	/// </summary>
	private readonly string _dataPath;

	/// <summary>
	/// One FileDeleter shared by all three Analyze methods; each cleaner instance creates its own.
	/// </summary>
	private readonly FileDeleter _fileDeleter;

	public GarbageCleaner()
	{
		_fileDeleter = new FileDeleter();
		// Both paths use string.Join with two segments and _QF first, so they share the leading
		// segment and differ only in the separator and second segment passed here.
		_rootPath = string.Join(Module.fk<string>(-414998387), new string[2] { _QF, Module.fh<string>(2021884305) });
		_dataPath = string.Join(Module.fh<string>(-158326391), new string[2] { _QF, Module.fj<string>(-1283119845) });
	}

	public override string RootPath => _rootPath;

	public override string Title
	{
		get
		{
			return Module.fi<string>(1921010798);
		}
	}

	public override List<string> SearchPatterns
	{
		get
		{
			// A fresh single-entry list is built on every read, so a caller that edits the
			// returned list does not change later results.
			return new List<string> { Module.fi<string>(-1895627757) };
		}
	}

	public override MenuIcon Icon
	{
		get
		{
			// A new MenuIcon on every read; its Width argument is the same one the first two
			// category icons use for Height.
			return new MenuIcon
			{
				Name = Module.fk<string>(317061734),
				Width = Module.fk<int>(1446949761),
				Height = Module.fl<int>(-2088842540)
			};
		}
	}

	public override List<GarbageCategory> GetCategories(GarbageResult b)
	{
		return new List<GarbageCategory>
		{
			new GarbageCategory
			{
				// The first and third categories pass the same argument to LocService for
				// Description.
				Name = Module.fj<string>(-1445761999),
				TitleName = LocService.GetString(Module.fk<string>(60519488)),
				Description = LocService.GetString(Module.fi<string>(781994276)),
				Icon = new MenuIcon
				{
					Name = Module.fl<string>(655343284),
					Height = Module.fk<int>(1446949761),
					Width = Module.fj<int>(-274644425)
				},
				funcClearing = ClearTempFiles
			},
			new GarbageCategory
			{
				Name = Module.fl<string>(-1980952604),
				TitleName = LocService.GetString(Module.fh<string>(55415491)),
				Description = LocService.GetString(Module.fk<string>(1403627954)),
				Icon = new MenuIcon
				{
					Name = Module.fi<string>(-792849192),
					Height = Module.fk<int>(1446949761),
					Width = Module.fi<int>(-316141353)
				},
				funcClearing = ClearCacheFiles
			},
			new GarbageCategory
			{
				Name = Module.fh<string>(-195497410),
				TitleName = LocService.GetString(Module.fi<string>(-1690815599)),
				Description = LocService.GetString(Module.fi<string>(781994276)),
				Icon = new MenuIcon
				{
					Name = Module.fi<string>(690836733),
					Height = Module.fi<int>(-316141353),
					Width = Module.fh<int>(-2141555019)
				},
				funcClearing = ClearLogFiles
			}
		};
	}

	/// <summary>
	/// Returns the service it created, even when cancelled; it returns null only after logging
	/// another exception. The body has no await, so it runs synchronously on the caller's thread
	/// and the task comes back already completed.
	/// </summary>
	public async Task<GarbageDirectoryService> AnalyzeTempFilesAsync(GarbageResult garbageResult)
	{
		// The second constructor argument is a bool from comparing a Module value with zero;
		// AnalyzeCacheFilesAsync passes the same comparison, while AnalyzeLogFilesAsync uses a
		// different value.
		GarbageDirectoryService garbageDirectoryService = new GarbageDirectoryService(garbageResult, Module.fk<int>(-385760666) != 0);
		try
		{
			// The per-pattern calls run only in analyze mode; each uses _dataPath as base and
			// receives the same service instance that the method returns.
			if (garbageResult.IsAnalizeMode)
			{
				// Each call passes a base path, a pattern, a DeleteMode cast from an int, and the
				// service; a cast to an enum is not range-checked, so any int value is passed on
				// as it is.
				_fileDeleter._8l(_dataPath, Module.fi<string>(2050876670), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(-1838137949), (DeleteMode)Module.fk<int>(1577522960), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(137561706), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(2072369530), (DeleteMode)Module.fk<int>(1577522960), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fk<string>(-331145783), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(2127292361), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fk<string>(1482903569), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(-507074836), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(908132613), (DeleteMode)Module.fj<int>(-255716635), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(-1639623548), (DeleteMode)Module.fl<int>(-580818250), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(2092920552), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fk<string>(1636796321), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(575924955), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(-224620071), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(-1981822579), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(2147040888), (DeleteMode)Module.fi<int>(56031797), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(879229147), (DeleteMode)Module.fk<int>(-595609480), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fk<string>(648166791), (DeleteMode)Module.fh<int>(-407947665), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(513439339), (DeleteMode)Module.fl<int>(-580818250), garbageDirectoryService);
			}
			// These three calls are outside the mode check, so they run in every mode, after the
			// analyze-mode calls when that flag is set. Each passes two Module values instead of a
			// DeleteMode.
			_fileDeleter._eK(_dataPath, Module.fl<string>(-1488200235), Module.fk<string>(-1165936887), garbageDirectoryService);
			_fileDeleter._eK(_dataPath, Module.fj<string>(-157007218), Module.fk<string>(-1683571205), garbageDirectoryService);
			_fileDeleter._eK(_dataPath, Module.fi<string>(-1523476584), Module.fi<string>(469791341), garbageDirectoryService);
			return garbageDirectoryService;
		}
		catch (OperationCanceledException)
		{
			// Cancellation is not treated as an error: the service is returned as the calls made
			// before it left it.
			return garbageDirectoryService;
		}
		catch (Exception exception)
		{
			// Any other failure is logged and null is returned, so callers of the category
			// delegates must handle a null result.
			LoggerService.LogError(exception, Module.fl<string>(289731085));
			return null;
		}
	}

	/// <summary>
	/// Same structure as AnalyzeTempFilesAsync, but every call is inside the analyze-mode check, so
	/// in other modes the new service is returned without any FileDeleter call.
	/// </summary>
	public async Task<GarbageDirectoryService> AnalyzeLogFilesAsync(GarbageResult garbageResult)
	{
		GarbageDirectoryService garbageDirectoryService = new GarbageDirectoryService(garbageResult, Module.fi<int>(-578409400) != 0);
		try
		{
			if (garbageResult.IsAnalizeMode)
			{
				_fileDeleter._8l(_dataPath, Module.fi<string>(-732922931), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fj<string>(2077749524), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(-468855033), (DeleteMode)Module.fk<int>(1577522960), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(1847971081), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(1960954313), (DeleteMode)Module.fl<int>(-580818250), garbageDirectoryService);
				// The last two calls use _QF instead of _dataPath as base path.
				_fileDeleter._8l(_QF, Module.fj<string>(248868528), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fh<string>(-565443648), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
			}
			return garbageDirectoryService;
		}
		catch (OperationCanceledException)
		{
			return garbageDirectoryService;
		}
		catch (Exception exception)
		{
			LoggerService.LogError(exception, Module.fl<string>(-190453019));
			return null;
		}
	}

	/// <summary>
	/// The only method here that checks IsClearingMode; when both flags are set, the clearing-mode
	/// calls run before the analyze-mode ones.
	/// </summary>
	public async Task<GarbageDirectoryService> AnalyzeCacheFilesAsync(GarbageResult garbageResult)
	{
		GarbageDirectoryService garbageDirectoryService = new GarbageDirectoryService(garbageResult, Module.fk<int>(-385760666) != 0);
		try
		{
			if (garbageResult.IsClearingMode)
			{
				// _vg and _ae each get _dataPath and one Module value but not the service
				// instance.
				_vg(_dataPath, Module.fi<string>(672089173));
				_ae(_dataPath, Module.fk<string>(-1399050928));
			}
			if (garbageResult.IsAnalizeMode)
			{
				// The base path changes further down from _dataPath to _QF and _cR, with _QF and
				// _cR entries interleaved, so check which base a new entry needs before inserting
				// it.
				_fileDeleter._8l(_dataPath, Module.fh<string>(1206383509), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(1367786977), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fi<string>(183769059), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(848373645), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fj<string>(-1378830534), (DeleteMode)Module.fk<int>(1577522960), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(1514635791), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fj<string>(1886031485), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fj<string>(1582502645), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fh<string>(589878945), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_dataPath, Module.fl<string>(818558667), (DeleteMode)Module.fk<int>(1577522960), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fl<string>(-220267997), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				// This DeleteMode comes from the same Module argument that AnalyzeLogFilesAsync
				// uses for its constructor flag, and two entries later the temp and cache flag
				// argument is reused the same way.
				_fileDeleter._8l(_QF, Module.fh<string>(-373097704), (DeleteMode)Module.fi<int>(-578409400), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fh<string>(1263921035), (DeleteMode)Module.fi<int>(-578409400), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fi<string>(1734902246), (DeleteMode)Module.fk<int>(-385760666), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fh<string>(-257607009), (DeleteMode)Module.fh<int>(150603730), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fl<string>(379176019), (DeleteMode)Module.fh<int>(150603730), garbageDirectoryService);
				_fileDeleter._8l(_cR, Module.fi<string>(1568798417), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fk<string>(-1529624127), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fi<string>(-1623390314), (DeleteMode)Module.fj<int>(1666047372), garbageDirectoryService);
				_fileDeleter._8l(_QF, Module.fh<string>(-1336074353), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
				_fileDeleter._8l(_cR, Module.fi<string>(-1311165402), (DeleteMode)Module.fl<int>(-915062361), garbageDirectoryService);
				_fileDeleter._8l(_cR, Module.fi<string>(1548815671), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_cR, Module.fj<string>(829290462), (DeleteMode)Module.fh<int>(1903113164), garbageDirectoryService);
				_fileDeleter._8l(_cR, Module.fj<string>(102714025), (DeleteMode)Module.fi<int>(-1302772954), garbageDirectoryService);
			}
			return garbageDirectoryService;
		}
		catch (OperationCanceledException)
		{
			return garbageDirectoryService;
		}
		catch (Exception exception)
		{
			LoggerService.LogError(exception, Module.fk<string>(-1557629321));
			return null;
		}
	}

	/// <summary>
	/// Forwards the GarbageResult unchanged, so its mode flags decide which calls in
	/// AnalyzeTempFilesAsync run.
	/// </summary>
	private Task<GarbageDirectoryService> ClearTempFiles(GarbageResult b)
	{
		return AnalyzeTempFilesAsync(b);
	}

	private Task<GarbageDirectoryService> ClearCacheFiles(GarbageResult b)
	{
		// Delegate target for the second category; analysis and clearing both go through
		// AnalyzeCacheFilesAsync.
		return AnalyzeCacheFilesAsync(b);
	}

	private Task<GarbageDirectoryService> ClearLogFiles(GarbageResult b)
	{
		// Delegate target for the third category; it can produce a null task result if
		// AnalyzeLogFilesAsync logs an exception.
		return AnalyzeLogFilesAsync(b);
	}
}
