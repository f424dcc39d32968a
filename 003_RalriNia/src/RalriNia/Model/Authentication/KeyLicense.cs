using Newtonsoft.Json;
using Shared.Services;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Data;
using Newtonsoft.Json.Linq;

namespace RalriNia.Model.Authentication
{
    public class KeyLicense : IAppActivator
    {
        /// <summary>
        /// задается когда лицензия была добавлена
        /// </summary>
        [JsonProperty]
        public string DateExpired { get; set; } = "no date";

        /// <summary>
        /// залается когда сервер с сайта обновил данную активацию в association data,лимиты DaysLeft,Datecreated,DateExpired можно выяснить только когда данные в кеше синхронизированны 
        /// с сервером,если данные с сервера не были загружены это поле будет возвращать false,сервер сам удаляет существующую ассоциацию между лицензией данным конруктором и устройством
        /// так что не забывайте добавлять ассоциацию когда
        /// получите true в этом поле
        /// </summary>
        [JsonIgnore]
        public bool IsDataSyncedWithServer { get; private set; } = false;
        [JsonProperty]
        public string Type;
        [JsonProperty]
        public string Code;
        [JsonProperty]
        public string DateCreated;
        [JsonProperty]
        public int DaysLeft;
        [JsonProperty]
        public int MaxDevices;
        [JsonProperty]
        public List<string> DeviceIDs;
        private Shared.Utilities.EncryptionUtils encryptionUtils;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyLicense()
        {
            encryptionUtils = new EncryptionUtils("ENCRYPTION_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// получение даты срока лимита в типе date
        /// </summary>
        /// <returns></returns>
        public DateTime GetExpirationDateTime()
        {
            return ParseValidThrough(DateExpired);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetURLKeySuccessfulPayment()
        {
            return "https://shop.example/product-key-generator";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DateTime ParseValidThrough(string dateString)
        {
            try
            {
                DateTime result = DateTime.MinValue;
                var success = DateTime.TryParseExact(dateString, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
                if (success == false)
                {
                    LoggerService.LogError(new Exception("error when parsing the date"), "error when parsing the date" + dateString);
                    return DateTime.MinValue;
                }

                return result;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "error when parsing the date" + dateString);
                return DateTime.MinValue;
            }
        }

        private bool IsValidThrough
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    if (GetExpirationDateTime() == DateTime.MinValue)
                        return false;
                    DateTime now = DateTime.UtcNow;
                    return GetExpirationDateTime() >= now;
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, "error key activition");
                    return false;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetLastDateTimeToString()
        {
            try
            {
                if (GetExpirationDateTime() == DateTime.MaxValue)
                    return "";
                TimeSpan timeLeft = GetExpirationDateTime() - DateTime.UtcNow;
                if (timeLeft.TotalSeconds > 0)
                {
                    if (timeLeft.Days < 1)
                    {
                        int hours = timeLeft.Hours;
                        int minutes = timeLeft.Minutes;
                        return string.Format("{0} {1} {2} {3} {4}", LocService.GetString("ActiveLeft"), hours, LocService.GetString("Hours"), minutes, LocService.GetString("Minutes"));
                    }
                    return string.Format("{0} {1} {2}", LocService.GetString("ActiveLeft"), timeLeft.Days + 1, LocService.GetString("Days"));
                }
                return "key has expired";
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "error get date");
                return "";
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async private Task<string> AddDeviceToServer()
        {
            try
            {
                if (string.IsNullOrEmpty(SettingsUtility.UUIDDevice))
                    return "";
                string timeIssue = DateTime.Now.ToString("yyyy-MM-ddTHH:mm");
                var text3 = timeIssue + "<#>" + Type;
                var mdhash = encryptionUtils.CalculateMD5(text3);

                var encodedContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("TimeIssue", timeIssue),
                    new KeyValuePair<string, string>("Lsau", ""),
                    new KeyValuePair<string, string>("CurrVersion", SettingsUtility.Version()),
                    new KeyValuePair<string, string>("UUIDDevice", SettingsUtility.UUIDDevice),
                    new KeyValuePair<string, string>("Code", mdhash),
                    new KeyValuePair<string, string>("Type", Type),
                });

                using (var httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(30)
                })
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, SettingsUtility.LicenseApiURL + "app2APIs/activateLicense")
                    {
                        Content = encodedContent
                    };
                    request.Headers.Add("Cookie", "XSRF-TOKEN=XSRF_TOKEN_PLACEHOLDER; session=SESSION_COOKIE_PLACEHOLDER");

                    var response = await httpClient.SendAsync(request); 
                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        DeviceIDs.Add(SettingsUtility.UUIDDevice);
                        return "";
                    }
                    else
                    {
                        string contentResult = LocService.GetString("ServerError");
                        LoggerService.LogError(string.Format("Unable to add the device to the server. Status code{0} result status-->{1}", response.StatusCode, contentResult));
                        return string.IsNullOrEmpty(contentResult) ? "error" : contentResult;
                    }
                }
            }
            catch (Exception ex)
            {
                SPMUpgrader.UpgradeServicePointManager(this);
                LoggerService.LogError(ex, "error add device");
                return "error";
            }
        }

        /// <summary>
        /// Очищает информацию об авторизации лицензии, включая тип, код, даты создания и истечения, количество оставшихся дней, максимальное количество устройств и идентификаторы устройств.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ClearInfo()
        {
            Type = string.Empty;
            Code = string.Empty;
            DateCreated = "";
            DateExpired = string.Empty;
            DaysLeft = 0;
            MaxDevices = 0;
            //DeviceIDs clear
            DeviceIDs = new List<string>();
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasActivationByDate()
        {
            if (DaysLeft <= 0)
                return false;
            else if (IsValidThrough == false)
                return false;
            return true;
        }

        private bool HasActivationByMaxDevice()
        {
            return this.DeviceIDs.Contains(SettingsUtility.UUIDDevice);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CanActivationByMaxDevice()
        {
            return HasActivationByMaxDevice() ? true : DeviceIDs.Count < MaxDevices;
        }

        public Task ActivationUpdateTask
        {
            get
            {
                return _updateTask;
            }
        }

        private Task<string> _updateTask;
        readonly object _syncLock;

        public event EventHandler<bool> TaskStatusChanged;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async public Task<string> RunUpdate(string licenseType = "", string licenseCode = "")
        {
            _updateTask = Update(licenseType, licenseCode);
            return await _updateTask;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async public Task<string> RunUpdate()
        {
            _updateTask = Update("", "");
            return await _updateTask;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async public Task<string> Update(string licenseType = "", string licenseCode = "")
        {
            try
            {
                TaskStatusChanged?.Invoke(null, true);
                string text = await UpdateLicenseInfo(licenseType, licenseCode);
                if (!string.IsNullOrEmpty(text))
                {
                    RollBack();
                    return text;
                }

                if (HasActivationByDate() == false)
                {
                    RollBack();
                    text = LocService.GetString("ErrorLicenseExpired");
                    return text;
                }
                else if (HasActivationByMaxDevice() == false)
                {
                    if (CanActivationByMaxDevice() == false)
                    {
                        RollBack();
                        text = LocService.GetString("MaxDeviceReached");
                        return text;
                    }
                    text = await AddDeviceToServer();
                    if (!string.IsNullOrEmpty(text))
                    {
                        RollBack();
                        return text;
                    }                      
                }
                Commit();
                return text;
            }
            catch (Exception ex)
            {
                RollBack();
                LoggerService.LogError(ex, "error key activition");
                return "error";
            }
            finally
            {
                TaskStatusChanged?.Invoke(null, false);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Task<(List<JTariff>, string)> GetTariffs(Dictionary<string, string> prm)
        {
            List<JTariff> _TariffTypes = new List<JTariff>()
            {
                new JTariff()
                {
                    Icon="day1",
                    DeviceCount="1 Device",
                    Price=6.95m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("hekZMBfgzU2b2h5k9zfCHg=="),
                    BuyUrl="https://shop.example/buy-activation/1-device-7-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FFcd9c10"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#f5c407"),
                    IsBestOffer=false,
                    product_id="19148173"
                },
                new JTariff()
                {
                    Icon="week_1_devices",
                    DeviceCount="1 Device",
                    Price=4.95m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("hekZMBfgzU2b2h5k9zfCHg=="),
                    BuyUrl="https://shop.example/buy-activation/1-device-30-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FF6a11cb"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#2575fc"),
                    IsBestOffer=false,
                    product_id="19148171"
                },
                new JTariff()
                {
                    Icon="week_2_devices",
                    DeviceCount="2 Device",
                    Price=9.45m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("az4RSs+ph/z9nt530jgMDQ=="),
                    BuyUrl="https://shop.example/buy-activation/2-devices-30-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FFfb7ba2"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#622bb7"),
                    IsBestOffer=false,
                    product_id="19148170"
                }
            };

            return Task.FromResult<(List<JTariff>, string)>((_TariffTypes, null));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Commit()
        {
            try
            {
                AuthManagment.Instance.AuthWebSite.Subscription._Oi();
                AuthManagment.Instance.PromoCode.ClearInfo();
                AuthManagment.Instance.SaveData();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "ptz5");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RollBack()
        {
            try
            {
                AuthManagment.Instance.LoadData();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "ptz6");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async private Task<string> UpdateLicenseInfo(string _licenseType = "", string _licenseCode = "")
        {
            try
            {
                if (SettingsUtility.UUIDDevice == null)
                    return null;
                if (string.IsNullOrEmpty(_licenseType))
                    _licenseType = Type;
                if (string.IsNullOrEmpty(_licenseCode))
                    _licenseCode = Code;

                string timeIssue = DateTime.Now.ToString("yyyy-MM-ddTHH:mm");
                string text3 = timeIssue + "<#>" + _licenseType;
                string mdhash = encryptionUtils.CalculateMD5(text3);
                string text2 = null;
                using (HttpClient httpClient = new HttpClient())
                {
                    string url1 = SettingsUtility.InitialsApisURL.Replace(@"app/initialsApi","") + SettingsUtility.LicenseApiURL+ "app2APIs/getLicenseInfo";
                    var request = new HttpRequestMessage(HttpMethod.Post, url1);
                    request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                        {
                            { "Tlst", timeIssue },
                            { "Lsau", "" },
                            { "CurrVersion", SettingsUtility.Version() },
                            { "UUIDDevice", SettingsUtility.UUIDDevice },
                            { "Code", mdhash },
                            { "Type", _licenseType },
                            {"iPM", "false" },
                            {"HL", "" },
                            {"LC1", "" },
                            {"LC", "" },
                            { "LicCodeVendor","" },
                            {"Themes", "{\"theme\":\"\",\"colorPalette\":null}"},
                            {"Sts",""},
                            {"appName", SettingsUtility.AppName1},
                        });
                    request.Headers.Add("F2", "F2_HEADER_PLACEHOLDER");

                    var response = await httpClient.SendAsync(request); 

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync(); 
                        JObject origin = JObject.Parse(responseContent);

                        foreach (var keyValuePair in origin)
                        {
                            var convertedValue = ConvertType(keyValuePair.Value);

                            switch (keyValuePair.Key)
                            {
                                case "LN":
                                    Code = (string)convertedValue ?? "";
                                    break;
                                case "LC":
                                    DaysLeft = Convert.ToInt32(convertedValue) >= 0 ? Convert.ToInt32(convertedValue) : 0;
                                    break;
                                case "DC":
                                    DateCreated = (string)convertedValue ?? "";
                                    break;
                                case "DS":
                                    DateExpired = (string)convertedValue ?? "";
                                    break;
                                case "MD":
                                    MaxDevices = Convert.ToInt32(convertedValue);
                                    break;
                                case "DU":
                                    DeviceIDs.Clear();
                                    if (convertedValue == null)
                                        break;                                
                                    origin = JObject.Parse((string)convertedValue);
                                    foreach (KeyValuePair<string, JToken?> keyValuePair2 in origin)
                                    {
                                        object? obj2;
                                        object? obj = keyValuePair2.Value;
                                        if (obj == null)
                                            obj2 = null;
                                        else
                                            obj2 = ((JToken)obj).ToObject(typeof(string));
                                        string id = (string)obj2 ?? "";
                                        if (!DeviceIDs.Contains(id))
                                            DeviceIDs.Add(id);
                                    }
                                    break;
                                case "HtmlE":
                                    return (string)convertedValue;
                            }
                        }

                        IsDataSyncedWithServer = true;
                        return text2;
                    }
                    else
                    {
                        string contentResult = LocService.GetString("ServerError");
                        string text4 = string.Format("Uploading license information error status code-->" + response.StatusCode + "\n" + "Result status--> " + contentResult);
                        LoggerService.LogError(text4);
                        return "error";
                    }
                }
            }
            catch (Exception ex)
            {
                SPMUpgrader.UpgradeServicePointManager(this);
                LoggerService.LogError(ex, "error license update");
                return LocService.GetString("InternetError");
            }
        }

        public void Remove()
        {
            ClearInfo();
            AuthManagment.Instance.SaveData();
        }

        /// <summary>
        /// this method added bc of the fact that if exeption then content string will be written in the type without [""]
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        object? ConvertType(JToken token)
        {
            try
            {
                if (token.Type == JTokenType.Integer)
                    return (int)token;
                return token.ToObject(typeof(string));
            }
            catch (Exception ex)
            {
                return token.ToString();
            }
        }

    }
}
