using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using Shared.Services;
using Shared.Utilities;
using StubServers;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RalriNia.Tests
{
    /// <summary>
    /// Sign-in by e-mail code, the subscription and telemetry against the stand-in servers, on the
    /// ports App.config names.
    /// </summary>
    public class AccountTests
    {
        private const int BillingPort = 47381, MailPort = 47382, TelemetryPort = 47383;
        private const string Email = "user@example.com";

        private static readonly string AuthFile = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "AuthData.enc");

        [Fact]
        public async Task SignInByEmailCodeStoresTheToken() => await SignedOutInRussianUi(async auth =>
        {
            using var server = new MailSignInServerStub(MailPort);
            server.Start();

            Assert.Equal("", await auth.AuthSelfMail.AuthSendCode(Email));
            Assert.NotEqual("", await auth.AuthSelfMail.AuthCheckCode(Email, "wrong"));
            Assert.False(auth.AuthWebSite.HasAuthentication());

            Assert.Equal("", await auth.AuthSelfMail.AuthCheckCode(Email, server.LastCodeFor(Email)));
            Assert.True(auth.AuthWebSite.HasAuthentication());
            Assert.True(new AuthManagment().AuthWebSite.HasAuthentication());
        });

        [Fact]
        public async Task SignedInButUnpaidHasNoActivation() => await SignedOutInRussianUi(async auth =>
        {
            using var server = new BillingServerStub(BillingPort);
            server.Start();
            auth.AuthWebSite.UserToken = "account-tests";

            Assert.Equal("", await auth.AuthWebSite.Subscription.RefreshSubscription());
            Assert.False(auth.AuthWebSite.HasActivation());
            Assert.False(auth.HasActivation());

            server.MarkPaid("account-tests");
            Assert.Equal("", await auth.AuthWebSite.Subscription.RefreshSubscription());
            Assert.True(auth.HasActivation());
        });

        [Fact]
        public async Task TelemetryEventArrivesWithItsNameAndVersion()
        {
            using var server = new TelemetryServerStub(TelemetryPort);
            server.Start();

            await TelemetryService.SendEventAsync("account_tests");

            var e = Assert.Single(server.Events);
            Assert.Equal("account_tests", (string)e["event_name"]);
            Assert.Equal(AssemblyUtility.AssemblyVersion, (string)e["source_version"]);
        }

        [Fact]
        public async Task ServerThatDoesNotAnswerIsAnError() => await SignedOutInRussianUi(async auth =>
        {
            // Nothing listens on the ports here.
            Assert.NotEqual("", await auth.AuthSelfMail.AuthSendCode(Email));
            auth.AuthWebSite.UserToken = "account-tests";
            Assert.NotEqual("", await auth.AuthWebSite.Subscription.RefreshSubscription());
            Assert.False(auth.HasActivation());
        });

        [Fact]
        public async Task ReplyThatIsNotJson() => await SignedOutInRussianUi(async auth =>
        {
            using var mail = NotJsonServer(MailPort);
            using var billing = NotJsonServer(BillingPort);

            Assert.NotEqual("", await auth.AuthSelfMail.AuthSendCode(Email));
            Assert.NotEqual("", await auth.AuthSelfMail.AuthCheckCode(Email, "123456"));
            Assert.False(auth.AuthWebSite.HasAuthentication());
            // The billing server's reply stores an empty subscription: no error, no activation.
            auth.AuthWebSite.UserToken = "account-tests";
            Assert.Equal("", await auth.AuthWebSite.Subscription.RefreshSubscription());
            Assert.False(auth.HasActivation());
        });

        /// <summary>
        /// Runs the test signed out in the Russian UI, then puts back the saved account data.
        /// </summary>
        private static async Task SignedOutInRussianUi(Func<AuthManagment, Task> test)
        {
            var backup = File.Exists(AuthFile) ? File.ReadAllBytes(AuthFile) : null;
            var auth = AuthManagment.Instance;
            SettingsUtility.StartUpKeys.Add("ru");
            try
            {
                auth.AuthWebSite.Remove();
                await test(auth);
            }
            finally
            {
                SettingsUtility.StartUpKeys.Remove("ru");
                if (backup == null) File.Delete(AuthFile); else File.WriteAllBytes(AuthFile, backup);
                auth.LoadData();
            }
        }

        /// <summary>
        /// Answers every request on the port with a 200 whose body is not JSON.
        /// </summary>
        private static HttpListener NotJsonServer(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("<html>not json</html>");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            return listener;
        }
    }
}
