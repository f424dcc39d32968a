/*
 * Small SQLite helpers that each open and close their own connection to the database file at the
 * given path. GetSQLiteValues runs a query with at most one bound parameter, maps each row through
 * a caller-supplied function and returns the distinct results. GetSqliteInt and GetSqlitePair are
 * preset mappings on top of it. TableExists guards GetCmdForClearTable, whose DELETE text
 * ExecuteSQLite3 then runs statement by statement.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace RalriNia.Controller.Utilities
{
    internal class SqliteUtility
    {
        public List<int> GetSqliteInt(string path, string sql, SQLiteParameter parameter = null)
        {
            // Convert.ToInt32 accepts the first column whether SQLite returns it as a 64-bit
            // integer or another convertible type.
            var factory = new System.Func<SQLiteDataReader, int>(reader => System.Convert.ToInt32(reader[0]));
            return GetSQLiteValues(path, sql, factory, parameter);
        }

        public List<KeyValuePair<int,string>> GetSqlitePair(string path, string sql, SQLiteParameter parameter = null)
        {
            var pairFactory = new System.Func<SQLiteDataReader, KeyValuePair<int, string>>(reader => new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
            return GetSQLiteValues(path, sql, pairFactory, parameter);
        }
        
        public List<T> GetSQLiteValues<T>(string path, string sql, System.Func<SQLiteDataReader, T> rowFactory, SQLiteParameter parameter = null)
        {
            // A HashSet collapses duplicates, so rows 3, 3, 5 yield two entries, and the list
            // order need not follow the query's ORDER BY.
            var values = new HashSet<T>();

            using var connection = new SQLiteConnection("Data Source=" + path);
            connection.Open();

            using var command = new SQLiteCommand(sql, connection);
            if (parameter != null)
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
            }

            using var reader = command.ExecuteReader();
            
            while (reader.Read())
            {
                // With a null factory the rows are still read, but the list comes back empty.
                if (rowFactory != null)
                {
                    T value = rowFactory(reader);
                    values.Add(value);
                }
            }

            return new List<T>(values);
        }
        
        public bool TableExists(string pathname, string table)
        {
            // The table name is bound as a parameter rather than spliced into the query text.
            var cmd = $"SELECT name FROM sqlite_master WHERE type='table' AND name=@table;";

            using var connection = new SQLiteConnection("Data Source=" + pathname);
            connection.Open();

            using var command = new SQLiteCommand(cmd, connection);
            command.Parameters.AddWithValue("@table", table);

            var result = command.ExecuteScalar();

            return result != null;
        }

        /// <summary>
        /// Table and where text are inserted verbatim, so where must carry its own WHERE keyword:
        /// (db, "cookies", "WHERE id=1") gives DELETE FROM cookies WHERE id=1;. A missing table
        /// gives an empty string, which ExecuteSQLite3 skips.
        /// </summary>
        public string GetCmdForClearTable(string path, string table, string @where = "")
        {
            if (!TableExists(path, table))
            {
                return "";
            }
            return $"DELETE FROM {table} {@where};";
        }

        public void ExecuteSQLite3(string path, string cmds)
        {
          using (var conn = new SQLiteConnection("Data Source="+path+";Version=3;"))
          {
              conn.Open();
              using (var cmd = conn.CreateCommand())
              {
                // Splits on every semicolon, including any inside quoted text, and skips blank
                // pieces; with no transaction, statements that ran before a failing one stay
                // applied.
                foreach (var cmd_text in cmds.Split(';'))
                {
                  if (!string.IsNullOrWhiteSpace(cmd_text))
                  {
                    cmd.CommandText = cmd_text;
                    cmd.ExecuteNonQuery();
                  }
                }
              }
          }
        }
    }
}
