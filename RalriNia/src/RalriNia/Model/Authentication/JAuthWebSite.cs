/*
 * Signs a user in by email against a remote mail API and keeps the resulting session on shared
 * authentication state. SignInMailClient posts the recipient address, plus a code when verifying,
 * as JSON to endpoints built from SettingsUtility.SignInMailApiUrl. When a reply passes its checks
 * and carries a token, it writes the token into AuthManagment.Instance.AuthWebSite, calls
 * SetAuthType and then SaveData. AuthWebSite holds the token, email and auth type fields along
 * with a SubscriptionService; HasAuthentication and HasActivation read that state, and Remove
 * clears it and saves again. The client methods return a result string and catch exceptions inside
 * their own bodies.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using RalriNia.Model.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Extensions;
using Shared.Services;
using Shared.Utilities;
using RalriNia.Controller.Extensions;
using RalriNia.Controller.Utilities;

namespace RalriNia.Model.Authentication
{
    /// <summary>
    /// Request payload holding only the recipient address; Serialize turns it into the JSON body
    /// posted by SendSignInMailAsync and SignInAsync.
    /// </summary>
    class RequestBody {
        public string email_recipient { get; set; }
    }

    /// <summary>
    /// Adds the code the user entered; only VerifyCodeAsync sends this shape.
    /// </summary>
    class RequestBodyWithCode : RequestBody
    {
        public string verification_code { get; set; }
    }
}

/// <summary>
/// Each method creates and disposes its own HttpClient and the class has no fields, so calls share
/// no state except what they write to AuthManagment.Instance.
/// </summary>
public class SignInMailClient
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<string> SendSignInMailAsync(string recipientEmail)
    {
        string empty;
        try
        {
            string jUrlSignInMailApi = SettingsUtility.SignInMailApiUrl + Module.fh<string>(320875897);
            EncryptionUtils encryptionUtils = new EncryptionUtils(Module.fl<string>(1217120741));
            // The hashed input c is the address followed by a fixed suffix, so the same address
            // always produces the same token.
            string c = recipientEmail + Module.fi<string>(771936972);
            string jMd5 = encryptionUtils.CalculateMD5(c);
            // The Authorization value is Base64 of the UTF-8 bytes of c, a separator and the MD5
            // of c, which lets the receiver recompute the hash from the address it finds; changing
            // the suffix or the separator changes every token sent.
            string jToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(c + Module.fj<string>(-53976112) + jMd5));
            using (HttpClient client = new HttpClient())
            {
                // If this timeout elapses, SendAsync throws and the catch block supplies the
                // result instead.
                client.Timeout = TimeSpan.FromSeconds(Module.fk<double>(1698752040));
                RequestBody requestBody = new RequestBody { email_recipient = recipientEmail };
                string requestBodyJson = requestBody.Serialize();
                StringContent content = new StringContent(requestBodyJson, System.Text.Encoding.UTF8, Module.fk<string>(-335749935));
                var request = new HttpRequestMessage(HttpMethod.Post, jUrlSignInMailApi)
                {
                    Content = content
                };
                request.Headers.Add(Module.fj<string>(-1268091472), Module.fi<string>(-1579741241));
                request.Headers.Authorization = new AuthenticationHeaderValue(Module.fh<string>(1264950466), jToken);
                HttpResponseMessage response = await client.SendAsync(request);
                // Any 2xx status yields the fixed success result, whatever the reply body holds.
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    empty = Module.fj<string>(482250686);
                }
                else
                {
                    string result = await response.Content.ReadAsStringAsync();
                    string responseBody = result;
                    LoggerService.LogError(Module.fi<string>(-799178961) + jUrlSignInMailApi);
                    // Failed statuses become a formatted message that includes the status enum, so
                    // a 404 reply fills the format with NotFound.
                    empty = string.Format(Module.fh<string>(-2105675627), response.StatusCode);
                }
            }
        }
        catch (Exception ex)
        {
            Exception exception = ex;
            // Every failure, such as a timeout or a network error, lands here: SPMUpgrader is
            // called with this instance before logging, and a fixed error string is returned, so
            // the exception never reaches the caller.
            SPMUpgrader.UpgradeServicePointManager(this);
            LoggerService.LogError(exception, Module.fh<string>(-680320555));
            empty = Module.fh<string>(-121769160);
        }
        return empty;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<string> SignInAsync(string recipientEmail)
    {
        string empty;
        try
        {
            // Builds a bearer token the same way as SendSignInMailAsync, but posts to a different
            // endpoint suffix and interprets the reply.
            string jUrlSignInMailApi = SettingsUtility.SignInMailApiUrl + Module.fk<string>(-1007277005);
            string c = recipientEmail + Module.fi<string>(771936972);
            EncryptionUtils encryptionUtils = new EncryptionUtils(Module.fi<string>(-1027701400));
            string jMd5 = encryptionUtils.CalculateMD5(c);
            string jToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(c + Module.fl<string>(-822856469) + jMd5));
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(Module.fk<double>(1698752040));
                RequestBody requestBody = new RequestBody { email_recipient = recipientEmail };
                string requestBodyJson = requestBody.Serialize();
                StringContent content = new StringContent(requestBodyJson, System.Text.Encoding.UTF8, Module.fl<string>(1778917316));
                var request = new HttpRequestMessage(HttpMethod.Post, jUrlSignInMailApi)
                {
                    Content = content
                };
                request.Headers.Add(Module.fi<string>(2080784858), Module.fl<string>(1778917316));
                request.Headers.Authorization = new AuthenticationHeaderValue(Module.fk<string>(-1758079690), jToken);
                HttpResponseMessage response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string strResult = responseBody;
                    // If j is null or a key is missing, the ?. chains and ?? fallbacks give token,
                    // email and message defaults, so the Equals calls below never run on null.
                    JObject j = strResult.JsonParse();
                    string token = j?[Module.fl<string>(740090652)]?.ToString() ?? Module.fh<string>(-1635815630);
                    string email = j?[Module.fk<string>(-568918302)]?.ToString() ?? Module.fi<string>(-1027701400);
                    string message = j?[Module.fl<string>(110831658)]?.ToString() ?? Module.fl<string>(1217120741);
                    // The checks run in order: a matching message returns a localized string, then
                    // an email field that differs from the expected value is returned as the
                    // result, then a missing token is reported; the session is stored only when
                    // every check passes.
                    if (message.Equals(Module.fi<string>(323582350), StringComparison.Ordinal))
                    {
                        empty = LocService.GetString(Module.fj<string>(369071485));
                    }
                    else if (!email.Equals(Module.fl<string>(984889829), StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty email field returns a fixed fallback instead of the empty text.
                        empty = string.IsNullOrEmpty(email) ? Module.fi<string>(479694806) : email;
                    }
                    else if (string.IsNullOrEmpty(token))
                    {
                        empty = Module.fl<string>(300708004);
                    }
                    else
                    {
                        // The token is set before SaveData so that the saved state already
                        // contains it.
                        AuthManagment.Instance.AuthWebSite.UserToken = token;
                        // The address is passed as SetAuthType's type argument, so unless it
                        // equals the special value it is stored as both Email and AuthType.
                        AuthManagment.Instance.AuthWebSite.SetAuthType(recipientEmail, Module.fl<string>(1217120741));
                        AuthManagment.Instance.SaveData();
                        empty = Module.fk<string>(-1356907322);
                    }
                }
                else
                {
                    string result = await response.Content.ReadAsStringAsync();
                    string responseBody = result;
                    LoggerService.LogError(Module.fl<string>(-738118660) + jUrlSignInMailApi);
                    empty = string.Format(Module.fh<string>(-2105675627), response.StatusCode);
                }
            }
        }
        catch (Exception ex)
        {
            Exception exception = ex;
            SPMUpgrader.UpgradeServicePointManager(this);
            LoggerService.LogError(exception, Module.fl<string>(-1916605964));
            empty = Module.fl<string>(-83751813);
        }
        return empty;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<string> VerifyCodeAsync(string recipientEmail, string code)
    {
        string empty;
        try
        {
            // Unlike the other two calls, no Authorization header is added here; the server
            // receives only the address and the code.
            string jUrlSignInMailApi = SettingsUtility.SignInMailApiUrl + Module.fj<string>(-1387610229);
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(Module.fh<double>(2019850788));
                RequestBodyWithCode requestBody = new RequestBodyWithCode { email_recipient = recipientEmail, verification_code = code };
                string requestBodyJson = requestBody.Serialize();
                StringContent content = new StringContent(requestBodyJson, System.Text.Encoding.UTF8, Module.fh<string>(398146789));
                var request = new HttpRequestMessage(HttpMethod.Post, jUrlSignInMailApi)
                {
                    Content = content
                };
                request.Headers.Add(Module.fi<string>(2080784858), Module.fk<string>(-335749935));
                HttpResponseMessage response = await client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    string strResult = responseBody;
                    JObject j = strResult.JsonParse();
                    string token = j?[Module.fk<string>(1837382505)]?.ToString() ?? Module.fh<string>(-1635815630);
                    string email = j?[Module.fh<string>(-969255114)]?.ToString() ?? Module.fh<string>(-1635815630);
                    string message = j?[Module.fh<string>(-275895301)]?.ToString() ?? Module.fh<string>(-1635815630);
                    // Same ordered checks as SignInAsync; only a reply that passes them all stores
                    // the token and saves.
                    if (message.Equals(Module.fi<string>(323582350), StringComparison.Ordinal))
                    {
                        empty = LocService.GetString(Module.fk<string>(1604214138));
                    }
                    else if (!email.Equals(Module.fi<string>(1592464744), StringComparison.OrdinalIgnoreCase))
                    {
                        empty = string.IsNullOrEmpty(email) ? Module.fl<string>(1614148823) : email;
                    }
                    else if (string.IsNullOrEmpty(token))
                    {
                        empty = Module.fk<string>(-233154767);
                    }
                    else
                    {
                        AuthManagment.Instance.AuthWebSite.UserToken = token;
                        // The session is stored with the address and a fixed service value, and
                        // the call then returns that same fixed value as its success result.
                        AuthManagment.Instance.AuthWebSite.SetAuthType(recipientEmail, Module.fk<string>(-1356907322));
                        AuthManagment.Instance.SaveData();
                        empty = Module.fk<string>(-1356907322);
                    }
                }
                else
                {
                    string result = await response.Content.ReadAsStringAsync();
                    string responseBody = result;
                    LoggerService.LogError(Module.fj<string>(-909535201) + jUrlSignInMailApi);
                    // Uses its own format string for failed statuses, with the status enum filled
                    // in as in the other methods.
                    empty = string.Format(Module.fl<string>(1039812660), response.StatusCode);
                }
            }
        }
        catch (Exception ex)
        {
            Exception exception = ex;
            SPMUpgrader.UpgradeServicePointManager(this);
            LoggerService.LogError(exception, Module.fk<string>(-1343040540));
            empty = Module.fh<string>(456099958);
        }
        return empty;
    }
}

namespace RalriNia.Model.Authentication
{
/// <summary>
/// Authentication state kept by AuthManagment; members marked JsonProperty are serialized, and
/// TariffToken is excluded by JsonIgnore.
/// </summary>
public class AuthWebSite
{
	[JsonProperty]
	public string AuthService { get; set; } = Module.fk<string>(-1356907322);
	[JsonProperty]
	public string Email { get; set; } = Module.fh<string>(-1635815630);

	[MethodImpl(MethodImplOptions.NoInlining)]
	public AuthWebSite()
	{
		// Creating Subscription here gives every newly constructed instance a non-null
		// subscription that holds a reference back to this object.
		Subscription = new SubscriptionService(this);
	}

	[JsonProperty]
	public SubscriptionService Subscription { get; set; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetAuthType(string type, string authservice)
	{
		// One specific type value takes this branch, which resets Email, assigns fixed type values
		// and keeps the given service; any other value is treated as an email address and stored
		// in both Email and AuthType.
		if (type == Module.fh<string>(-2078876330))
		{
			Email = Module.fk<string>(-1356907322);
			AuthCommonType = Module.fi<string>(805682580);
			AuthType = Module.fj<string>(-557318486);
			AuthService = authservice;
		}
		else
		{
			Email = type;
			AuthService = Module.fj<string>(482250686);
			AuthCommonType = Module.fl<string>(1080594998);
			AuthType = type;
		}
	}

	[JsonProperty]
	public string UserToken { get; set; } = Module.fk<string>(-1356907322);
	[JsonProperty]
	public string AuthType { get; set; } = Module.fl<string>(1217120741);
	[JsonProperty]
	public string AuthCommonType { get; set; } = Module.fh<string>(-1635815630);
	[JsonIgnore]
	public string TariffToken { get; set; } = Module.fl<string>(-877779300);

	public string GetEncryptUserToken()
	{
		// Returns UserToken passed through ToBase64; the stored token is left as it was.
		return UserToken.ToBase64();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool HasAuthentication()
	{
		// Signed in here means only that a non-empty token is stored; the token itself is not
		// checked against the server.
		return !string.IsNullOrEmpty(UserToken);
	}

	/// <summary>
	/// True only while signed in and the subscription the billing server last reported is active
	/// and not expired.
	/// </summary>
	public bool HasActivation()
	{
		// The && chain stops early, so Subscription is not queried when no token is stored or when
		// it is null.
		return HasAuthentication() && Subscription != null && Subscription.IsSubscriptionService();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Remove()
	{
		// The token and subscription info are cleared before SaveData, so the persisted state no
		// longer holds them.
		UserToken = Module.fk<string>(-1356907322);
		Subscription?.ClearSubscriptionInfo();
		AuthManagment.Instance.SaveData();
		return Module.fj<int>(1197436239) != 0;
	}
}
}
