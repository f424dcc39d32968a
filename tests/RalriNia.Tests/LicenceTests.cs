using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using Shared.Services;
using StubServers;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RalriNia.Tests
{
    public class LicenceTests
    {
        // App.config points LicenseApiURL at this port.
        private const int LicensePort = 47380;

        private static readonly string AuthFile = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "AuthData.enc");
        private static readonly string SettingsFile = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "settings.json");

        [Fact]
        public async Task KeyIsSentRefusedAndNothingIsActivated()
        {
            var backup = File.Exists(AuthFile) ? File.ReadAllBytes(AuthFile) : null;
            using (var server = new LicenseServerStub(LicensePort))
            {
                try
                {
                    server.Start();
                    Directory.CreateDirectory(SettingsUtility.PathToUserSettingsFolder);
                    File.Delete(AuthFile);
                    var auth = AuthManagment.Instance;
                    auth.LoadData();
                    Assert.False(auth.HasActivation());
                    await auth.SaveData();
                    var saved = File.ReadAllBytes(AuthFile);

                    var error = await auth.KeyLicense.RunUpdate("PRO", "ABCD-1234-EFGH");

                    Assert.Equal(LocService.GetString("LicenseKeyNotFoundOnServer"), error);
                    Assert.Equal(1, server.Refused);
                    Assert.False(auth.HasActivation());
                    Assert.True(auth.KeyLicense.IsEmpty());
                    Assert.Equal(saved, File.ReadAllBytes(AuthFile));

                    Assert.Equal(LocService.GetString("PromoCodeIsWrong"), await auth.PromoCode.RunUpdate("SPRING-2024"));
                    Assert.False(auth.HasActivation());
                }
                finally
                {
                    if (backup == null) File.Delete(AuthFile); else File.WriteAllBytes(AuthFile, backup);
                }
            }
        }

        [Fact]
        public void DeveloperModeInSettingsFileActivatesNothing()
        {
            var backup = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            try
            {
                Directory.CreateDirectory(SettingsUtility.PathToUserSettingsFolder);
                File.WriteAllText(SettingsFile, "{ \"IsDeveloperMode\": true }");
                SettingsUtility.LoadSettings();

                Assert.False(SettingsUtility.GetValueInBool("IsDeveloperMode"));
                Assert.False(new AuthManagment().HasActivation());
            }
            finally
            {
                if (backup == null) File.Delete(SettingsFile); else File.WriteAllText(SettingsFile, backup);
            }
        }
    }
}
