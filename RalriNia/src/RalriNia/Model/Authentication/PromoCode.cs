/*
 * PromoCode is an app activator that unlocks access when a promo code, Base64-encoded, matches an
 * entry in a built-in list and the current UTC time is before a fixed cutoff. RunUpdate checks a
 * supplied code, or the stored one if none is given. On success it stores the code, refreshes the
 * website subscription, clears the key license and saves the auth data. HasActivation repeats the
 * same check on the stored code, and GetLastDateTimeToString formats the time left before a
 * separate expiration date. The remaining interface members return empty or completed values.
 */
using Newtonsoft.Json;
using RalriNia.Controller.Extensions;
using Shared.Extensions;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RalriNia.Model.Authentication
{
    public class PromoCode : IAppActivator
    {
        #region Fields
        /// <summary>
        /// Only Code is serialized, so a loaded instance keeps the code it accepted while the list
        /// always comes from the initializer below.
        /// </summary>
        [JsonProperty]
        public string Code { get; set; } = "@ja#2o!23";

        /// <summary>
        /// Matches are made against Code.ToBase64(), so entries must be in encoded form, not plain
        /// text.
        /// </summary>
        [JsonIgnore]
        public List<string> tempPromocodes = new List<string>
        {
            "cDV5cXpxNniXbXFhenE=",
            "cHRtcHYyMXY2ODBxcHI=",
            "refQ2b8oijasq",
        };
        #endregion

        public string GetURLKeySuccessfulPayment()
        {
            return "";
        }

        public Task ActivationUpdateTask => Task.CompletedTask;

        #region Methods
        /// <summary>
        /// Returns an empty string on success and a localized message on rejection. An empty or
        /// whitespace argument re-validates the stored Code.
        /// </summary>
        public async Task<string> RunUpdate(string _promoCode = "")
        {
            try
            {
                var temp = Code;

                if (!string.IsNullOrWhiteSpace(_promoCode))
                {
                    temp = _promoCode;

                    // Re-entering the code already stored returns early, without checking the list
                    // or the date and without refreshing.
                    if (_promoCode.Equals(Code))
                        return LocService.GetString("AlreadyAdded");
                }

                // Both conditions must hold, and a failure leaves Code and all saved state
                // unchanged.
                if (tempPromocodes.Contains(temp.ToBase64()) && HasActivationByDate())
                {
                    // Code is assigned first, then the subscription refresh, the license clear and
                    // the save run in that order.
                    Code = temp;
                    await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                    AuthManagment.Instance.KeyLicense.ClearInfo();
                    AuthManagment.Instance.SaveData();
                }
                else
                {
                    return LocService.GetString("PromoCodeIsWrong");
                }

                return await Task.FromResult("");
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "RunUpdate");
                // Exceptions from any step, including the refresh, are logged and reported as this
                // fixed key rather than rethrown.
                return await Task.FromResult("WebSiteError");
            }
        }

        public async Task<string> RunUpdate()
        {
            return await Task.FromResult("");
        }

        public Task<string> IsHasUpdates()
        {
            return null;
        }

        /// <summary>
        /// Only a code it holds, and only until its end date.
        /// </summary>
        public bool HasActivation()
        {
            return tempPromocodes.Contains(Code.ToBase64()) && HasActivationByDate();
        }

        public bool ClearInfo()
        {
            Code = "NoPromocode";

            return true;
        }

        /// <summary>
        /// The comparison is strict, so at the cutoff instant itself activation is already false.
        /// </summary>
        bool HasActivationByDate()
        {
            try
            {
                var edate = new DateTime(2024, 11, 1);

                var ndate = DateTime.UtcNow; ;

                return ndate < edate;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "HasActivationByDate()");
                return false;
            }
        }

        public DateTime GetExpirationDateTime()
        {
            // This date is separate from the activation cutoff in HasActivationByDate and is used
            // only for the remaining-time text.
            var endDateTime = new DateTime(2024, 11, 30);
            return endDateTime;
        }

        public string GetLastDateTimeToString()
        {
            try
            {
                if (GetExpirationDateTime() == DateTime.MaxValue)
                    return "";

                var dif = GetExpirationDateTime() - DateTime.UtcNow;

                if (dif.TotalSeconds > 0)
                {
                    if (dif.Days >= 1)
                    {
                        // A partial day counts as a whole one: 2 days 5 hours left gives Days = 2,
                        // shown as 3 days.
                        return $"{LocService.GetString("PromocodeTemporary")}: {dif.Days + 1} {LocService.GetString("days")}.";
                    }
                    else
                    {
                        // Under one day left, for example 5 hours 30 minutes, hours and minutes
                        // are shown.
                        return string.Format("{0} {1} {2} {3} {4}", LocService.GetString("UntilDate"), dif.Hours, LocService.GetString("hours"), dif.Minutes, LocService.GetString("minutes"));
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "GetLastDateTimeToString");
                return "";
            }
        }
        public Task<(List<JTariff> Tariffs, string ErrorMessage)> GetTariffs(Dictionary<string, string> prm = null)
        {
            // Returns an empty tariff list with a null error message.
            return Task.FromResult<(List<JTariff> Tariffs, string ErrorMessage)>((new List<JTariff>(), null));
        }
    }

    /// <summary>
    /// Newtonsoft serializes these lower-case property names as they are written.
    /// </summary>
    public class DeleteSubscriptionRequestBody
    {
        public string trademark { get; set; }
        public string platform { get; set; }
    }

    #endregion

}
