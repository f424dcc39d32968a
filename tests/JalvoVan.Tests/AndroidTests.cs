using RalveRio.Controller.Utilities;
using RalveRio.Model.Garbage;
using Xunit;

namespace JalvoVan.Tests
{
    public class AndroidTests
    {
        [Fact]
        public void CheckRulesFollowTheTreeAndTheSizes()
        {
            var group = new GarbageGroup();
            var app = new GarbageApp { Parent = group };
            var category = new GarbageCategory { Parent = app };
            var kept = new GarbageFile { TotalSize = 100, Parent = category };
            var dropped = new GarbageFile { TotalSize = 50, Parent = category };
            category.GarbageFiles = [kept, dropped];
            app.GarbageCategories.Add(category);
            group.GarbageApps.Add(app);
            var utility = new GarbageUtility();
            Assert.Equal(150, group.TotalSize);

            dropped.IsChecked = false;
            utility.ChangeParentStatus(dropped);
            Assert.Null(category.IsChecked);
            Assert.Null(app.IsChecked);
            Assert.Equal(100, group.TotalSize);

            app.IsChecked = false;
            utility.ChangeChildStatus(app, false);
            utility.ChangeParentStatus(app);
            Assert.False(kept.IsChecked);
            Assert.False(group.IsChecked);
            Assert.Equal(0, group.TotalSize);
        }
    }
}
