/*
 * Holds the app's activation state in one shared instance: a web-site account with subscription, a
 * key licence and a promo code. The constructor reads all three from an encrypted file, and
 * SaveData writes them back. The UI culture decides which source counts: a start-up key "ru" or
 * "en" overrides it, otherwise a "ru-RU" culture picks the web-site path. Init refreshes the
 * chosen source, HasActivation answers the overall question, and developer mode short-circuits
 * both. After a save, an open purchase or offer window is told to reprocess on the UI thread.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using RalriNia.View.DialogWindow;
using RalriNia.View.DialogWindow.Authentication;
using Shared.Extensions;
using Shared.Services;
using Shared.Utilities;
using RalriNia.Controller.Utilities;
using RalriNia.Controller.Extensions;

namespace RalriNia.Model.Authentication;
public class AuthManagment
{
    /// <summary>
    /// Created lazily by Instance, so the first access reads and decrypts the file in the
    /// constructor.
    /// </summary>
    private static AuthManagment? _instance = null;
    private const string DefaultKeyPhrase = "<ENCRYPTION_KEY_PHRASE>";
    /// <summary>
    /// Compared against the Base64 form of the code given to SetDeveloperCode, not against the raw
    /// input.
    /// </summary>
    private readonly string DeveloperCode = "QVFBQUFBUkpFU1ZGVlRFQkFYWk9IRkdLTEpGTEZIQU9KVw==";
    public AuthWebSite AuthWebSite { get; set; }
    public AuthSelfMail AuthSelfMail = new AuthSelfMail();
    
    public KeyLicense KeyLicense;
    public PromoCode PromoCode;
    public SubscriptionChecker SubscriptionOffer = new SubscriptionChecker();
    public bool IsDeveloperMode;
    public string Trademark { get; } = "GALDEVEX";
    public string Platform { get; } = "PC";
    public string Locale { get; } = "default";
    private readonly string LicenceDataFilePath;
    private readonly EncryptionUtils encryptionUtils;

    public AuthManagment()
    {
        // LoadData and SaveData both use this path in the user settings folder.
        LicenceDataFilePath = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "AuthData.enc");
        IsDeveloperMode = SettingsUtility.GetValueInBool("IsDeveloperMode");
        encryptionUtils = new EncryptionUtils(DefaultKeyPhrase);
        Trademark = "GALDEVEX";
        // Runs last because it needs the path and encryptionUtils set above. Afterwards the three
        // sources are non-null, unless the file stores null for one of them.
        LoadData();
    }

    /// <summary>
    /// "ru" is checked before "en", so with both keys present the result is true. With neither key
    /// present, the culture name decides.
    /// </summary>
    public bool IsRuUICulture()
    {
        if (SettingsUtility.StartUpKeys.Contains("ru"))
            return true;
        if (SettingsUtility.StartUpKeys.Contains("en"))
            return false;
        return CultureInfo.CurrentUICulture.Name.Equals("ru-RU");
    }
    /// <summary>
    /// Exceptions are logged and not rethrown, so awaiting this never fails.
    /// </summary>
    public async Task Init()
    {
        try
        {
            if (IsDeveloperMode)
                return;
            // Only a signed-in web-site account refreshes its subscription, and an empty key
            // licence skips its update.
            if (IsRuUICulture())
            {
                if (AuthWebSite.HasAuthentication())
                {
                    await AuthWebSite.Subscription.RefreshSubscription();
                }
            }
            else
            {
                if (!KeyLicense.IsEmpty())
                    await KeyLicense.RunUpdate();
            }
        }
        catch(Exception e)
        {
            LoggerService.LogError(e);
        }
    }
    public static AuthManagment Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance ??= new AuthManagment();
            }
            return _instance;
        }
    }
    /// <summary>
    /// A promo code counts in either culture. Only after it is checked does the culture choose
    /// between the web-site account and the key licence.
    /// </summary>
    public bool HasActivation()
    {
        if (IsDeveloperMode)
            return true;
        if (PromoCode.HasActivation())
            return true;
        if (IsRuUICulture())
        {
            return AuthWebSite.HasActivation();
        }
        return KeyLicense.HasActivation();
    }
    public async Task<bool> SaveData()
    {
        try
        {
            var _data = new AuthData()
            {
                AuthWebSite = AuthWebSite,
                KeyLicense = KeyLicense,
                PromoCode = PromoCode
            };
            // The whole payload is serialised to indented JSON and then encrypted, overwriting the
            // file on each save.
            var serializedData = _data.SerializeIndented();
            var encryptedData = encryptionUtils.Encrypt(serializedData);
            File.WriteAllText(LicenceDataFilePath, encryptedData);
            // Purchase windows are refreshed only when a web-site account is signed in. Any
            // failure above returns false after logging.
            if (AuthWebSite.HasAuthentication())
                await CheckActivePurchaseWindows();
            return true;
        }
        catch (Exception _e)
        {
            LoggerService.LogError(_e);
            return false;
        }
    }
    public static async Task CheckActivePurchaseWindows()
    {
        // Invoke runs the loop synchronously on the UI thread, where WPF windows must be accessed,
        // so the method awaits nothing itself.
        Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                // Only the first matching window is processed, because each branch breaks out of
                // the scan.
                foreach (Window _window in Application.Current.Windows)
                {
                    if (_window is WinPurchaseSubcription _winPurchaseSubcription)
                    {
                        _winPurchaseSubcription.ProcessLastTariff();
                        break;
                    }
                    if (_window is WinSubscriptionOffer _winSubscriptionOffer)
                    {
                        _winSubscriptionOffer.ProcessLastOffer();
                        break;
                    }
                }
            }
            catch (Exception _e)
            {
                LoggerService.LogError(_e);  
            }
        });
    }
    public void LoadData()
    {
        try
        {
            if (File.Exists(LicenceDataFilePath))
            {
                var encryptedJson = File.ReadAllText(LicenceDataFilePath);
                var plainText = encryptionUtils.Decrypt(encryptedJson);
                // A decryption or parse failure lands in the catch block, which resets all three
                // sources to new objects.
                var data = plainText!.Deserialize<AuthData>()!;
                if (data.AuthWebSite != null)
                {
                    AuthWebSite = data.AuthWebSite;
                }

                if (data.KeyLicense != null)
                {
                    KeyLicense = data.KeyLicense;
                }

                if (data.PromoCode != null)
                {
                    PromoCode = data.PromoCode;
                }
            }
            else
            {
                AuthWebSite = new AuthWebSite();
                KeyLicense = new KeyLicense();
                PromoCode = new PromoCode();
            }
        }
        catch (Exception e)
        {
            LoggerService.LogError(e, "AuthManagment/LoadData/");
            AuthWebSite = new AuthWebSite();
            KeyLicense = new KeyLicense();
            PromoCode = new PromoCode();
        }
    }

    public bool SetDeveloperCode(string code)
    {
        // The input is encoded before the comparison. On a match, developer mode is enabled for
        // this instance only, because this method does not write it to settings.
        if (string.Equals(DeveloperCode, code.ToBase64()))
        {
            IsDeveloperMode = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same culture split as Init and HasActivation.
    /// </summary>
    public ActivationType GetActivationType()
    {
        if (IsRuUICulture())
        {
            return ActivationType.SubscriptionWithAuthentication;
        }
        return ActivationType.KeyLicense;
    }
}

/// <summary>
/// Shape of the encrypted JSON payload. On load, a null property leaves the matching field
/// unchanged.
/// </summary>
internal class AuthData
{
    public AuthWebSite AuthWebSite { get; set; }
    public KeyLicense KeyLicense { get; set; }
    public PromoCode PromoCode { get; set; }
}
