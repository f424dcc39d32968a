using System.Data.SQLite;
using System.IO;
using RalriNia.Controller.Cleaners.Browsers;
using RalriNia.Model;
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

                // SqliteUtility, through the browser cleaner's history clearing.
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

        [Fact]
        public void CategoryUnderVisibleAppCountsCheckedFilesAndFolderContents()
        {
            var inner = new GarbageDirectory { Items = { new GarbageFile { Size = 5 }, new GarbageFile { Size = 7, IsChecked = false } } };
            var category = new GarbageCategory
            {
                Parent = new GarbageApp(),
                GarbageDirectory = new GarbageDirectory { Items = { new GarbageFile { Size = 100 }, new GarbageFile { Size = 20, IsChecked = false }, inner } }
            };

            Assert.Equal(105, category.TotalSize);
        }
    }
}
