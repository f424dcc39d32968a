/*
 * Cleans Firefox data for three garbage categories (cache, history and cookies). GetCategories
 * exposes each one as a delegate that takes a GarbageResult and returns a GarbageDirectoryService.
 * In analyze mode each cleaning method passes glob patterns, rooted under the roaming or local
 * profile folders, to FileUtility.DeleteByPath, and every call uses the one service object that
 * the method returns. In clearing mode only the history category acts in this class: it edits each
 * profile's places.sqlite and favicons.sqlite in place through SqliteUtility instead of deleting
 * them. Cancellation returns the service built so far, and any other exception is logged and
 * yields null.
 */
using GlobExpressions;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using NLog;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RalriNia.Controller.Cleaners.Browsers
{
    [Cleaner]
    public class FireFox : Base.BaseCleaner
    {
        #region Props
        /// <summary>
        /// Roaming Firefox root, reported as AppPath.
        /// </summary>
        private readonly string mainPath;
        /// <summary>
        /// Roaming profiles folder, where most profile-relative patterns and the SQLite database
        /// globs are rooted.
        /// </summary>
        private readonly string profilesPath;
        private readonly FileUtility fileUtility;
        private SqliteUtility sqliteUtility;
        #endregion



        public FireFox() : base()
        {
            fileUtility = new FileUtility();
            sqliteUtility = new SqliteUtility();
            // mainPath and profilesPath are both built under the roaming AppData, and the cache
            // patterns use LocalApplicationData instead.
            mainPath = string.Join("\\", AppData, "Mozilla\\Firefox");
            profilesPath = string.Join("\\", AppData, @"Mozilla\Firefox\Profiles");
        }



        public override string AppPath => mainPath;
        public override string AppName => "Firefox";
        public override string ProcessName => "firefox";
        public override MenuIcon Icon => new MenuIcon() { Name = "FirefoxIcon", Width = 30, Height = 30 };
        public override bool IsVisible => true;



        /// <summary>
        /// Each category binds funcClearing to one of the methods below, and the mode flags on the
        /// GarbageResult handed to that delegate select what the method does.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new List<GarbageCategory>
            {
                new GarbageCategory()
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("BrowserFireFoxScanning"),
                    Icon = new MenuIcon(){ Name = "GarbageBrowserCache", Height = 30, Width = 30 },
                    funcClearing = c=> ClearCache(c),
                },

                new GarbageCategory()
                {
                    Name = "history",
                    TitleName = LocService.GetString("BrowserHistory"),
                    Description = LocService.GetString("BrowserFireFoxScanning"),
                    Icon = new MenuIcon(){ Name = "GarbageBrowserHistory", Height = 30, Width = 30 },
                    funcClearing = d=> ClearHistory(d),
                },

                new GarbageCategory()
                {
                    Name = "cookies" ,
                    TitleName = LocService.GetString("CookieFiles"),
                    Description = LocService.GetString("BrowserFireFoxScanning"),
                    Icon = new MenuIcon(){ Name = "GarbageBrowserCookie", Height = 30, Width = 30 },
                    funcClearing = e =>ClearCookies(e),
                },
            };
        }

        /// <summary>
        /// Contains no await, so the whole body runs synchronously and the returned task is already
        /// complete. With IsAnalizeMode false the method does nothing and returns the empty
        /// service.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            // One service is created per call, passed to every DeleteByPath call below and then
            // returned, so the caller gets the combined effect of all patterns.
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // Cache directories live under LocalApplicationData, so these four patterns
                    // are rooted there and use clearDirectory. netpredictions.sqlite sits in the
                    // roaming profile and is matched by glob.
                    this.fileUtility.DeleteByPath(LocalApplicationData, @"Mozilla\Firefox\Profiles\*\cache2", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, @"Mozilla\Firefox\Profiles\*\startupCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, @"Mozilla\Firefox\Profiles\*\jumpListCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, @"Mozilla\Firefox\Profiles\*\OfflineCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\netpredictions.sqlite", DeleteMode.glob, garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException ex)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                // Any other failure returns null rather than a partial service, so callers must
                // check for null.
                LoggerService.LogError(ex, "Error clearing cache in Firefox browser");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearCookies(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    this.fileUtility.DeleteByPath(profilesPath, @"*\cookies.txt", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\cookies.sqlite", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\cookies.sqlite-shm", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\cookies.sqlite-wal", DeleteMode.glob, garbageCategoryDirectoryService);
                    // The same http* storage pattern is passed twice, first in glob mode and then
                    // in deleteDirectory mode, so DeleteByPath handles the matched entries both
                    // ways.
                    this.fileUtility.DeleteByPath(profilesPath, @"*\storage\default\http*", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\storage\default\http*", DeleteMode.deleteDirectory, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException ex)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cookies in Firefox browser");
                return null;
            }
        }

        public async Task<GarbageDirectoryService> ClearHistory(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // Unlike the other patterns, this one has no leading profile wildcard, so it
                    // matches only a file sitting directly in the profiles folder.
                    this.fileUtility.DeleteByPath(profilesPath, @"SiteSecurityServiceState.txt", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(LocalApplicationData, @"Mozilla\Firefox\Profiles\*\thumbnails", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\history.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\downloads.rdf", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\downloads.sqlite", DeleteMode.glob, garbageCategoryDirectoryService);
                    this.fileUtility.DeleteByPath(profilesPath, @"*\AlternateServices.txt", DeleteMode.glob, garbageCategoryDirectoryService);
                }

                // Clearing mode does not delete these databases; it prunes rows so that bookmarks
                // survive. The two modes are separate flags, so both blocks run if both are set.
                if (garbageResult.IsClearingMode)
                {
                    // Glob returns paths relative to profilesPath, so they are combined back
                    // into full paths. Each profile's places.sqlite is pruned separately.
                    var profiles = Glob.Files(profilesPath, @"*\places.sqlite");
                    foreach (var relativeDbPath in profiles)
                    {
                        var dbPath = Path.Combine(profilesPath, relativeDbPath);
                        this.ClearFirefoxHistory(dbPath);
                    }
                    // Favicons are pruned per profile after history, and ClearFirefoxFavicons
                    // reads bookmarks from the places.sqlite next to each favicons.sqlite. Both
                    // helpers return a boolean that is ignored here, because each one logs its own
                    // failure.
                    profiles = Glob.Files(profilesPath, @"*\favicons.sqlite");
                    foreach (var relativeDbPath in profiles)
                    {
                        var dbPath = Path.Combine(profilesPath, relativeDbPath);
                        this.ClearFirefoxFavicons(dbPath);
                    }
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException ex)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing search and download history files in Firefox browser");
                return null;
            }
        }

        /// <summary>
        /// Builds one SQL script from whichever tables exist and runs it in a single ExecuteSQLite3
        /// call. Rows tied to bookmarks are kept, and everything else counted as history is removed
        /// or reset. Returns false if the file is missing or any step throws.
        /// </summary>
        private bool ClearFirefoxHistory(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    LoggerService.LogError($"Error clearing table Favicons. File {path} is not found");
                    return false;
                }

                string sql = "";
                // The presence of moz_places gates every statement whose filter refers to it,
                // because those subqueries would fail on a database without that table.
                bool moz_placesExisted = sqliteUtility.TableExists(path, "moz_places");

                if (moz_placesExisted)
                {
                    // A place is removed only when the left join finds no bookmark pointing to it.
                    // Bookmarked places stay, but their visit data is reset by the next statement.
                    string whereClause = "where id in (select moz_places.id from moz_places left join moz_bookmarks on moz_bookmarks.fk = moz_places.id where moz_bookmarks.id is null);";
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_places", whereClause);
                    sql += "update moz_places set visit_count=0, frecency=-1, last_visit_date=null;";

                    // Must follow the moz_places delete: annotations whose place was just removed
                    // now fail the join and are dropped as orphans.
                    whereClause = "where id in (select moz_annos.id from moz_annos left join moz_places on moz_annos.place_id = moz_places.id where moz_places.id is null);";
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_annos", whereClause);
                }

                // Favicon rows still referenced by a surviving place are kept, and every other
                // favicon row is deleted.
                if (moz_placesExisted && sqliteUtility.TableExists(path, "moz_favicons"))
                {
                    string whereClause = "where id not in (select favicon_id from moz_places where favicon_id is not null);";
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_favicons", whereClause);
                }

                // Origins no longer used by any remaining place are deleted, and the surviving
                // origins get frecency -1, matching the reset applied to places.
                if (moz_placesExisted && sqliteUtility.TableExists(path, "moz_origins"))
                {
                    string whereClause = "where id not in (select distinct origin_id from moz_places)";
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_origins", whereClause);
                    sql += "update moz_origins set frecency=-1;";
                }

                if (sqliteUtility.TableExists(path, "moz_meta"))
                {
                    sql += "delete from moz_meta where key like 'origin_frecency_%';";
                }

                // Not guarded by TableExists; it clears every visit row unconditionally.
                sql += "delete from moz_historyvisits;";

                // moz_inputhistory is not checked for existence. Only input entries whose place
                // survived the earlier delete are kept.
                if (moz_placesExisted)
                {
                    string whereClause = "where place_id not in (select distinct id from moz_places)";
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_inputhistory", whereClause);
                }

                if (sqliteUtility.TableExists(path, "moz_hosts"))
                {
                    sql += sqliteUtility.GetCmdForClearTable(path, "moz_hosts", "");
                    sql += "delete from moz_hosts;";
                }

                // Nothing is sent to the database until this call, so an exception while building
                // the script leaves the file untouched.
                sqliteUtility.ExecuteSQLite3(path, sql);
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while trying to clear tables in DB " + path);
                return false;
            }
        }

        /// <summary>
        /// Prunes favicons.sqlite so that only icons for bookmarked sites remain. It runs in two
        /// passes: the first removes page mappings, and the second deletes icons chosen in C# from
        /// what the first pass left.
        /// </summary>
        private bool ClearFirefoxFavicons(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    LoggerService.LogError("Error clearing History table. File" + path + " is not found");
                    return false;
                }

                string sql = "";
                // places.sqlite is expected in the same profile folder. Attaching it as "places"
                // lets the first script filter icon pages by bookmarked URLs.
                string placesPath = Path.Combine(Path.GetDirectoryName(path), "places.sqlite");
                sql += "attach database \"" + placesPath + "\" as places;";

                // {0} is a schema prefix and {1} an extra condition. With ("places.", "") the
                // query reads from the attached database. With ("", " and url NOT LIKE
                // 'javascript:%'") it runs against places.sqlite directly and skips javascript:
                // bookmarks.
                string queryGetUrls = "select url from {0}moz_places where id in (select distinct fk from {0}moz_bookmarks where fk is not null){1}";
                string whereClause = "where page_url not in (" + string.Format(queryGetUrls, "places.", "") + ")";
                // Pages whose URL is not bookmarked lose their icon entry, and mappings that point
                // at those removed pages are then dropped.
                sql += sqliteUtility.GetCmdForClearTable(path, "moz_pages_w_icons", whereClause);
                whereClause = "where page_id not in (select id from moz_pages_w_icons)";
                sql += sqliteUtility.GetCmdForClearTable(path, "moz_icons_to_pages", whereClause);

                // This first run must happen before the queries below, which look for icons left
                // without any mapping.
                sqliteUtility.ExecuteSQLite3(path, sql);

                // Reads the id and icon_url of every icon that no page mapping refers to any more.
                var noPagesIcons = sqliteUtility.GetSqlitePair(
                    path, "select id, icon_url from moz_icons where (id not in (select icon_id from moz_icons_to_pages))", null
                    );

                var bookmarkedUrlsList = sqliteUtility.GetSQLiteValues<string>(
                    placesPath, string.Format(queryGetUrls, "", " and url NOT LIKE 'javascript:%'"),
                    reader => reader[0].ToString(),
                    null
                 );

                // Bookmarks and icons are both reduced to scheme plus host, so they can be
                // compared by site.
                List<string> bookmarkedUrlsDomains = bookmarkedUrlsList.Select(x => RemovePathFromUrl(x)).ToList();

                var notMatchedIcons = noPagesIcons
                    .Where(pair => !bookmarkedUrlsDomains.Contains(RemovePathFromUrl(pair.Value)) || new Uri(pair.Value).AbsolutePath.Count(ch => ch == '/') > 1)
                    .Select(pair => pair.Key).ToList();

                // The ids are joined into one IN list; for example, 4, 9 and 12 become "where (id
                // in (4,9,12))".
                string iconIdsToDelete = string.Join(",", notMatchedIcons);
                whereClause = $"where (id in ({iconIdsToDelete}))";
                sql += sqliteUtility.GetCmdForClearTable(path, "moz_icons", whereClause);

                // sql still holds the attach and the first two deletes, so this execution repeats
                // them before deleting the selected icons.
                sqliteUtility.ExecuteSQLite3(path, sql);
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while trying to clear tables in DB " + path);
                return false;
            }
        }

        /// <summary>
        /// Returns only the scheme and host, or an empty string for null or empty input. A
        /// malformed URL throws UriFormatException.
        /// </summary>
        private string RemovePathFromUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                url = url.TrimStart("fake-favicon-uri:".ToCharArray());
                Uri uri = new Uri(url);
                UriBuilder builder = new UriBuilder(uri.Scheme, uri.Host);
                return builder.ToString();
            }
            else return "";
        }
    }
}
