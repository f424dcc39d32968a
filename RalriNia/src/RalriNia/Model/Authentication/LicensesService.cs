/*
 * Defines a payment-start response holder and a trial checker. SubscriptionChecker reads the trial
 * start from the registry once at construction and adds the trial length from Durations (24 hours)
 * to derive the time left as hours, minutes and seconds. An all-zero breakdown counts as expired,
 * which also covers a trial that was never started. IsAccessGranted passes only after
 * LoadSubscriptionAsync has set the tariff and the active flag, and only while the IsRuUICulture
 * check holds, no activation exists and time remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using RalriNia.Model.Authentication;

namespace RalriNia.Model.Authentication
{

    /// <summary>
    /// Both strings default to empty, so they read as empty rather than null until set.
    /// </summary>
    public class YouKassaStartPay
    {
        public string orderId { get; set; } = "";
        public string formUrl { get; set; } = "";    
    }
}

public class SubscriptionChecker
{
    #region Properties
    private JTariff _tariff;
    public JTariff Tariff
    {
        get => _tariff;
        private set
        {
            _tariff = value;
        }
    }
    private bool _isActive;
    public bool IsActive
    {
        get => _isActive;
        private set
        {
            _isActive = value;
        }
    }
    private string _statusText;
    public string StatusText
    {
        get => _statusText;
        private set
        {
            _statusText = value;
        }
    }

    // Текущий идентификатор продукта
    private readonly string _userId;
    public string UserId => _userId;

    // Информация о состоянии триала
    public Dictionary<string, long> Durations;

    // HKEY_LOCAL_MACHINE\SOFTWARE\RalriNia (SetRegValue для определения первой активации триала)
    private DateTime? _installDate; // Дата и время фиксации начала триала
    #endregion // Properties

    #region Constructor
    /// <summary>
    /// Reads the trial start from HKLM\SOFTWARE\RalriNia value TrialTimeUTC. It returns null when
    /// the key or value is absent, when the text does not parse, or when the registry read throws,
    /// so every failure reads as "trial never started".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DateTime? ReadInstallDate()
    {
		try
		{
			using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RalriNia"))
			{
				// The null-conditional covers a missing key. The value is turned into text before
				// parsing, so a non-string registry value is parsed from its ToString form.
				object value = key?.GetValue("TrialTimeUTC");
				if (value == null)
					return null;

				string stringValue = value.ToString();

				// DateTime.TryParse uses the current culture, so the stored text must match that
				// culture's date format.
				if (DateTime.TryParse(stringValue, out DateTime dateValue))
				{
					return dateValue;
				}
			}
		}
		catch (Exception)
		{
			
		}

		return null;
    }

    // Конструктор
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SubscriptionChecker()
    {
        _isActive = false;
        _userId = "com.ralrinia.cleaner";
        // Trial length as hours, minutes and seconds; GetTimeRemainingToClose casts each entry to
        // int to build the TimeSpan.
        Durations = new Dictionary<string, long>
        {
            { "trial_hrs", 24 },
            { "trial_min", 0 },
            { "trial_sec", 0 }
        };
        // Read once: a trial start written after construction is not seen until a new instance is
        // created.
        _installDate = ReadInstallDate();
    }
    #endregion // Constructor

    /// <summary>
    /// Оставшееся время до окончания пробного периода
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private TimeSpan? GetTimeRemainingToClose()
    {
        if (_installDate == null)
            return null;

        DateTime Now = DateTime.Now;

        // Example: a start at 10:00 plus 24:00:00 expires at 10:00 the next day, so at 20:30 the
        // method returns 13:30:00.
        TimeSpan TrialDuration = new TimeSpan((int)Durations["trial_hrs"],
            (int)Durations["trial_min"],
            (int)Durations["trial_sec"]);
        DateTime LicenseExpires = _installDate.Value.Add(TrialDuration);
        
        if (Now >= LicenseExpires)
            return null;

        // Вычисляем оставшееся время
        return LicenseExpires - Now;
    }

    /// <summary>
    /// Получаем оставшееся время в словарном виде
    /// trial_hrs : 0, trial_min : 0, trial_sec : 0
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Dictionary<string, long> GetRemainingParts()
    {
        TimeSpan? Time =  GetTimeRemainingToClose();
        if (Time == null)
            return new Dictionary<string, long>
            {
                { "trial_hrs", 0 },
                { "trial_min", 0 },
                { "trial_sec", 0 }
            };
        // Hours are TotalHours truncated, while minutes and seconds are the TimeSpan components.
        // So 26:05:45.9 gives 26, 5 and 45.
        return new Dictionary<string, long>
        {
            { "trial_hrs", (long)Time.Value.TotalHours },
            { "trial_min", Time.Value.Minutes },
            { "trial_sec", Time.Value.Seconds }
        };
    }

    /// <summary>
    /// The same remaining time under the keys Hours, Minutes and Seconds, as the offer's countdown
    /// reads it.
    /// </summary>
    public Dictionary<string, int> GetRemainingTime()
    {
        var parts = GetRemainingParts();
        return new Dictionary<string, int>
        {
            { "Hours", (int)parts["trial_hrs"] },
            { "Minutes", (int)parts["trial_min"] },
            { "Seconds", (int)parts["trial_sec"] }
        };
    }

    /// <summary>
    /// Same test as IsLimitReached, so the offer also counts as expired when no trial start is
    /// recorded.
    /// </summary>
    public bool IsOfferExpired => IsLimitReached;

    /// <summary>
    /// The signed-in account's e-mail, sent with the offer's payment.
    /// </summary>
    public string Email => AuthManagment.Instance.AuthWebSite.Email;

    /// <summary>
    /// Начало триального периода
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task LoadSubscriptionAsync()
    {
        var parameters = new Dictionary<string, string>
        {
            { "StrSearch", _userId }
        };
        var (tariffs, errorMessage) = await AuthManagment.Instance.AuthWebSite.Subscription.LoadTariffs(parameters);
        // A non-empty list makes the first tariff current and marks the checker active. Null or
        // empty stores errorMessage and clears the flag but leaves any earlier tariff in place.
        if (tariffs != null && tariffs.Count > 0)
        {
            _tariff = tariffs.FirstOrDefault();
            _isActive = true;
        }
        else
        {
            _statusText = errorMessage;
            _isActive = false;
        }
    }

    public bool IsAccessGranted
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            bool IsAuthorized = IsActive;
            bool HasActiveProduct = Tariff != null;
            bool IsRuUICulture = AuthManagment.Instance.IsRuUICulture();
            bool HasActivation = AuthManagment.Instance.HasActivation();
            bool HasRegistryStartTrialLicense = _installDate.HasValue;
            // The flags and the raw install date are logged before the result, e.g. "True : True :
            // True : False : True : <date> : ".
            string Start = (string.Format("{0} : {1} : ", IsAuthorized, HasActiveProduct));
            string Middle = string.Format("{0} : {1} : {2} : {3} : ",
                IsRuUICulture, HasActivation, HasRegistryStartTrialLicense, _installDate);
            Shared.Services.LoggerService.LogInfo(Start + Middle);
            // Every condition must hold. IsLimitReached recomputes from DateTime.Now on each read,
            // so the same instance turns from granted to denied once the trial runs out.
            return (IsAuthorized && HasActiveProduct && IsRuUICulture && !HasActivation && HasRegistryStartTrialLicense && !IsLimitReached);
        }
    }

    public bool IsLimitReached
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Sub-second remainders vanish in the breakdown: with 0.4 s left all three parts are
            // 0, so the limit counts as reached just before the exact expiry.
            Dictionary<string, long> TrialTimerDictionary = GetRemainingParts();
            return TrialTimerDictionary["trial_hrs"] == 0 && 
                TrialTimerDictionary["trial_min"] == 0 && 
                TrialTimerDictionary["trial_sec"] == 0;
        }
    }
}
