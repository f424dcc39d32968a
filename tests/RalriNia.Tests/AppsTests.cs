using Microsoft.Win32;
using RalriNia.Controller.Utilities;
using Xunit;

namespace RalriNia.Tests
{
    public class AppsTests
    {
        [Fact]
        public void UninstallRecordIsFoundByFullPathAndRemovedThroughItsRoot()
        {
            const string testKey = @"Software\RalriNiaAppsTests";
            var registry = new WinRegistryUtility();
            try
            {
                string fullPath;
                using (var record = Registry.CurrentUser.CreateSubKey(testKey + @"\Uninstall\{0F0E0D0C-1111-2222-3333-444455556666}"))
                {
                    record.SetValue("DisplayName", "Test App");
                    fullPath = record.Name;
                }

                Assert.True(registry.DoesRegistryKeyExist(fullPath));
                Assert.False(registry.DoesRegistryKeyExist(fullPath + "Missing"));

                // As the uninstaller page removes the record of a program whose files are gone.
                var root = registry.GetBaseKeyFromString(registry.GetBaseKey(fullPath));
                Assert.Same(Registry.CurrentUser, root);
                root.DeleteSubKeyTree(registry.GetSubKey(fullPath));

                Assert.False(registry.DoesRegistryKeyExist(fullPath));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(testKey, false);
            }
        }

        [Theory]
        [InlineData("\"C:\\Program Files\\Some App\\unins000.exe\" /SILENT", "C:\\Program Files\\Some App\\unins000.exe", "/SILENT")]
        [InlineData("C:\\Program Files\\Some App\\app.exe --uninstall", "C:\\Program Files\\Some App\\app.exe", "--uninstall")]
        [InlineData("MsiExec.exe /X{0F0E0D0C-1111-2222-3333-444455556666}", "MsiExec.exe", "/X{0F0E0D0C-1111-2222-3333-444455556666}")]
        [InlineData("C:\\Tools\\tray.exe", "C:\\Tools\\tray.exe", "")]
        public void CommandLineSplitsIntoProgramAndArguments(string command, string program, string arguments)
        {
            var result = new WindowsUtility().SeparateArgsFromCommand(command);

            Assert.Equal(program, result.FileName);
            Assert.Equal(arguments, result.Arguments);
        }
    }
}
