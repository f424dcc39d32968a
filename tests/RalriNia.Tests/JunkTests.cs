using System.Data.SQLite;
using System.IO;
using RalriNia.Controller.Cleaners.Browsers;
using Xunit;

namespace RalriNia.Tests
{
    public class JunkTests
    {
        [Fact]
        public void ChromeHistoryClearingDeletesRowsButKeepsBookmarkedUrl()
        {
            var dir = Path.Combine(Path.GetTempPath(), "JunkTests_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var history = Path.Combine(dir, "History");
            try
            {
                using (var connection = new SQLiteConnection("Data Source=" + history))
                {
                    connection.Open();
                    new SQLiteCommand("create table meta(key, value); insert into meta values('version', 30);" +
                        "create table urls(id integer primary key, url); insert into urls(url) values('https://kept.example'), ('https://gone.example');" +
                        "create table visits(id, url); insert into visits values(1, 1), (2, 2);", connection).ExecuteNonQuery();
                }
                File.WriteAllText(Path.Combine(dir, "Bookmarks"),
                    "{\"roots\":{\"bookmark_bar\":{\"type\":\"folder\",\"children\":[{\"type\":\"url\",\"url\":\"https://kept.example\"}]}}}");

                // SqlLiteUtility, through the browser cleaner's history clearing.
                Assert.True(new Chromium().ClearChromeHistory(dir, "History"));

                using (var connection = new SQLiteConnection("Data Source=" + history))
                {
                    connection.Open();
                    Assert.Equal("https://kept.example", new SQLiteCommand("select group_concat(url) from urls", connection).ExecuteScalar());
                    Assert.Equal(0L, new SQLiteCommand("select count(*) from visits", connection).ExecuteScalar());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
