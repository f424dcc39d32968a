/*
 * Clears Chromium browser data kept in SQLite files by building one string of SQL statements per
 * database file and passing it to a single ExecuteSQLite3 call. ClearChromeFavicons and
 * ClearChromeHistory each expand a glob under a base path and read the schema version from the
 * sibling History file's meta table. They then choose which tables to clear from that number.
 * ClearChromeHistory first asks GetChromeBookmarkIds for the urls rows that back bookmarks, so
 * those rows are excluded from the delete. GetChromeBookmarkIds parses the Bookmarks JSON through
 * GetChromeBookmarkUrls and the recursive ExtractUrls. Every query goes through the one
 * SqliteUtility created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using GlobExpressions;
using Newtonsoft.Json.Linq;

using RalriNia.Controller.Cleaners.Base;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Cleaners.Browsers
{
    public class Chromium : BaseCleaner
    {
        private SqliteUtility sqliteUtility;

        public Chromium()
        {
            sqliteUtility = new SqliteUtility();
        }

        /// <summary>
        /// Returns an empty list, so this cleaner offers no garbage categories to the caller.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new();
        }

        public override string AppPath => Path.Combine(LocalApplicationData, @"Chromium\User Data");
        public override string AppName => "Chromium";

        public override string ProcessName => "chromium.exe";

        public override MenuIcon Icon => new MenuIcon { Name = "ChromeIcon" };
        public override bool IsVisible => true;

        /// <summary>
        /// Returns the full paths of the "Default" and "Profile*" directories directly under
        /// mainPath. It returns an empty list when mainPath does not exist or when listing throws.
        /// </summary>
        public List<string> GetProfiles(string mainPath)
        {
            try
            {
                List<string> profileDirectories = new List<string>();

                if (Directory.Exists(mainPath))
                {
                    // "Default" is matched by its exact name and "Profile*" matches names such as
                    // "Profile 1" and "Profile 2". Default always comes first in the result.
                    string[] profilePaths = [.. Directory.GetDirectories(mainPath, "Default"), .. Directory.GetDirectories(mainPath, "Profile*")];

                    foreach (string profilePath in profilePaths)
                    {
                        // For an absolute mainPath, GetDirectories already returns rooted paths.
                        // Path.Combine then returns its second argument unchanged, e.g. "C:\X\User
                        // Data\Profile 1".
                        profileDirectories.Add(Path.Combine(mainPath, profilePath));
                    }
                }

                return profileDirectories;
            }
            catch (Exception ex)
            {
                // Logging and returning an empty list lets callers iterate the result without
                // their own error handling.
                LoggerService.LogError(ex, "Error defining profiles for path " + mainPath);
                return new();
            }
        }

        /// <summary>
        /// Deletes favicon rows whose pages are no longer in the sibling History database, for each
        /// file the glob matches. It returns false as soon as any file fails, and the files after
        /// it are not processed.
        /// </summary>
        public bool ClearChromeFavicons(string basePath, string path)
        {
            try
            {
                foreach (string relativePath in Glob.Files(basePath, path))
                {
                    string sqlitePath = Path.Combine(basePath, relativePath);
                    if (!File.Exists(sqlitePath))
                    {
                        LoggerService.LogError("Error clearing table Favicons. File " + sqlitePath + " is not found");
                        continue;
                    }

                    string historyPath = Path.Combine(Path.GetDirectoryName(sqlitePath), "History");

                    // When History is missing, the value 38 is assumed so that the file takes the
                    // newer-schema branch below.
                    int historyVersion = File.Exists(historyPath) ? GetChromeHistoryVersion(historyPath, "History") : 38;
                    string statements = "";
                    if (historyVersion >= 4)
                    {
                        string whereClause = "";
                        if (File.Exists(historyPath))
                        {
                            // Attaching History inside the same statement string lets the subquery
                            // refer to History.urls. Without a History file the where clause stays
                            // empty.
                            statements += "attach database \"" + historyPath + "\" as History;";
                            whereClause = "WHERE page_url NOT IN (SELECT DISTINCT url FROM History.urls)";
                        }

                        // Order matters: icon_mapping is pruned first, so the two NOT IN
                        // subqueries below see only the mappings that survived.
                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "icon_mapping", whereClause);
                        whereClause = "WHERE icon_id NOT IN (SELECT DISTINCT icon_id FROM icon_mapping)";
                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "favicon_bitmaps", whereClause);
                        // Example: if icon_mapping now references only icon_id 7, every favicons
                        // row with an id other than 7 matches this clause.
                        whereClause = "WHERE id NOT IN (SELECT DISTINCT icon_id FROM icon_mapping)";
                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "favicons", whereClause);
                    }
                    else if (historyVersion == 3)
                    {
                        string whereClause = "";
                        if (File.Exists(historyPath))
                        {
                            statements += "attach database \"" + historyPath + "\" as History;";
                            // In this older schema the urls table points at favicons directly
                            // through favicon_id, so no icon_mapping table is involved.
                            whereClause = "WHERE id NOT IN (SELECT DISTINCT favicon_id FROM History.urls)";
                        }

                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "favicons", whereClause);
                    }
                    else
                    {
                        // Versions below 3 are rejected. The outer catch logs the error and
                        // returns false, so the remaining glob matches are left untouched.
                        throw new InvalidOperationException($"{sqlitePath} is version {historyVersion}");
                    }

                    sqliteUtility.ExecuteSQLite3(sqlitePath, statements);
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while trying to clear tables in DB " + Path.Combine(basePath, path));
                return false;
            }
        }

        /// <summary>
        /// For each matched History file, removes url rows that no bookmark points at, plus visits,
        /// keyword search terms and, depending on the schema version, downloads and segments. It
        /// returns false on the first failure.
        /// </summary>
        public bool ClearChromeHistory(string basePath, string path)
        {
            try
            {
                foreach(var relativePath in Glob.Files(basePath, path))
                {
                    string sqlitePath = Path.Combine(basePath, relativePath);
                    // A missing file is logged and skipped, and the loop continues with the next
                    // match.
                    if (!File.Exists(sqlitePath))
                    {
                        LoggerService.LogError("Error clearing History table. File" + sqlitePath + " is not found");
                        continue;
                    }

                    // Shortcuts could have been made for the urls table. ex: google.com.
                    // To keep the bookmarks working, get a list of ids before we delete.
                    string whereClause = "";
                    // Reads the Bookmarks file in the same directory as this database, so bookmark
                    // ids come from the profile being cleared.
                    List<int> bookmarkIds = GetChromeBookmarkIds(sqlitePath);
                    if (bookmarkIds.Count > 0)
                    {
                        // Example: bookmark ids 5 and 12 give "WHERE id NOT IN (5,12)". The values
                        // are ints, so they need no quoting.
                        string bookmarkIdString = string.Join(",", bookmarkIds);
                        whereClause = "WHERE id NOT IN (" + bookmarkIdString + ")";
                    }

                    string statements = sqliteUtility.GetCmdForClearTable(sqlitePath, "urls", whereClause);

                    // Clear the visits table
                    statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "visits", "");

                    statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "keyword_search_terms", "");

                    // The path is this History file itself, because GetChromeHistoryVersion
                    // combines its directory with "History".
                    int historyVersion = GetChromeHistoryVersion(sqlitePath, "History");
                    // Example: version 25 adds downloads, segments and segment_usage. Version 30
                    // also adds downloads_url_chains. Version 19 adds none of these.
                    if (historyVersion >= 20)
                    {
                        if (historyVersion >= 28)
                        {
                            statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "downloads", "");
                            statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "downloads_url_chains", "");
                        }
                        else
                        {
                            statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "downloads", "");
                        }

                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "segments", "");
                        statements += sqliteUtility.GetCmdForClearTable(sqlitePath, "segment_usage", "");
                    }

                    sqliteUtility.ExecuteSQLite3(sqlitePath, statements);
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while trying to clear tables in DB " + Path.Combine(basePath, path));
                return false;
            }
        }

        /// <summary>
        /// Retrieves the Chrome history version from the History database's meta table.
        /// </summary>
        private int GetChromeHistoryVersion(string path, string fileName = "History")
        {
            // When path is already the History file, combining its directory with fileName yields
            // the same path.
            string historyDb = System.IO.Path.Combine(Path.GetDirectoryName(path), fileName);

            // Takes the first value returned. If meta has no version row, the list indexer throws,
            // and the calling Clear method catches it and returns false.
            return sqliteUtility.GetSqliteInt(historyDb, "select value from meta where key='version'")[0];
        }

        /// <summary>
        /// Retrieves a list of URLs from the Chrome Bookmarks file.
        /// </summary>
        private List<string> GetChromeBookmarkUrls(string path)
        {
            string bookmarkJson = File.ReadAllText(path);
            JObject jsonObject = JObject.Parse(bookmarkJson);
            HashSet<string> urls = new HashSet<string>();

            foreach (var root in jsonObject["roots"])
            {
                JProperty property = (JProperty)root;
                ExtractUrls(property.Value, urls);
            }

            // The HashSet drops duplicate URLs, so a page bookmarked in several folders is queried
            // only once.
            return new List<string>(urls);
        }

        /// <summary>
        /// Recursively extracts URLs from a JSON node.
        /// </summary>
        private void ExtractUrls(JToken node, HashSet<string> urls)
        {
            // Arrays, strings and other non-object tokens are skipped without error.
            if (node.Type != JTokenType.Object) return;

            var type = (string)node["type"];
            if (type == null) return;
            // Folders recurse into every child. A node of any other type adds its "url" value only
            // when its type is "url" and that value is present.
            if (type == "folder")
            {
                foreach (var child in (JArray)node["children"])
                {
                    ExtractUrls(child, urls);
                }
            }
            else if (type == "url" && node["url"] != null)
            {
                urls.Add((string)node["url"]);
            }
        }

        /// <summary>
        /// Retrieves a list of bookmark table IDs from the History database given a Bookmark file.
        /// </summary>
        private List<int> GetChromeBookmarkIds(string historyPath)
        {
            string bookmarksPath = System.IO.Path.Combine(Path.GetDirectoryName(historyPath), "Bookmarks");
            
            // Returns an empty list when there is no Bookmarks file, which leaves
            // ClearChromeHistory with an empty where clause for urls.
            if (!File.Exists(bookmarksPath)) // chrome does not save bookmark
                return new();

            List<string> bookmarkUrls = GetChromeBookmarkUrls(bookmarksPath);
            List<int> ids = new List<int>();

            foreach (string url in bookmarkUrls)
            {
                // One parameterized query is run per bookmark URL, so the URL text is never
                // concatenated into SQL.
                List<int> matches = sqliteUtility.GetSqliteInt(
                    historyPath,
                    "SELECT id FROM urls WHERE url = @url",
                    new SQLiteParameter("@url", url)
                );
                if (matches.Count > 0)
                {
                    // Only the first matching id is kept when urls has several rows with the same
                    // URL.
                    ids.Add(matches.First());
                }
            }

            return ids;
        }
    }
}
