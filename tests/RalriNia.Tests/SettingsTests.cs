using RalriNia.Controller.Utilities;
using Shared.Model.Enums;
using Shared.Model.Settings;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The tests share the user's settings file and the registry: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriNia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadAgainWithEnumsAsNames()
        {
            var file = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "settings.json");
            var backup = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                SettingsUtility.SaveSettings(new ProgramSettings
                {
                    Lang = "fr-FR",
                    GroupForSmartScan = new Dictionary<EnumCleanerMenu, bool> { { EnumCleanerMenu.Browsers, false }, { EnumCleanerMenu.Recycle, true } }
                });

                var loaded = SettingsUtility.LoadSettings();

                Assert.Equal("fr-FR", loaded.Lang);
                Assert.False(loaded.GroupForSmartScan[EnumCleanerMenu.Browsers]);
                Assert.True(loaded.GroupForSmartScan[EnumCleanerMenu.Recycle]);
                Assert.Contains("\"Recycle\"", File.ReadAllText(file));
                Assert.Same(loaded, SettingsUtility.GetSettings());
            }
            finally
            {
                if (backup == null) File.Delete(file); else File.WriteAllText(file, backup);
            }
        }
    }
}
