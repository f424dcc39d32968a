/*
 * Drives a payment panel for one tariff through four mutually exclusive stages: authentication,
 * code entry, subscription linking and the payment form. Setting any stage flag to true clears the
 * other three and sets the close, back, pay-control and agreements visibility for that stage.
 * Setting one to false changes nothing else, which is what stops the setters from recursing into
 * each other endlessly. The constructor wraps the tariff in a ProductViewModel, builds the two
 * agreement controls, and relays one status notification from the PaymentStatusViewModel.
 * IsPaymentEnabled combines both checkboxes, the payment stage and the site's sign-in state; the
 * authentication, linking and payment setters and both checkbox setters raise its change
 * notification.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Shared.Services;
using RalriNia.Model.Authentication;
using static RalriNia.Model.Authentication.AuthManagment;

// ViewModel окна оплаты, где бы не находилась панель, в ней можно оплатить продукт
public class PurchaseViewModel : Shared.Model.BaseViewModel
{
    #region Private Fields
    /// <summary>
    /// Shared with ProductViewModel and read by InitializeUserAgreements and ProductId; the
    /// constructor stores it without a null check.
    /// </summary>
    private RalriNia.Model.Authentication.JTariff _tariff;
    private bool _isAuthentication;
    private bool _isSubscriptionLinking;
    private bool _isPayment;
    private bool _areSubConditionsAgreed;
    private bool _areUserConditionsAgreed;
    private bool _isPaymentVisible;
    private bool _isCloseVisible;
    private bool _isReturnBackVisible;
    private bool _isEnterCode;
    /// <summary>
    /// The field initializer runs for each new instance, so the caption holds the localized text in
    /// effect when the panel is created.
    /// </summary>
    private string _btnPaymentTitle = LocService.GetString("BtnPayAccept");
    private string _subscriptionLinkingDescription; // Привязка подписки
    private string _paymentTitle;
    private string _paymentDescription;
    private ProductViewModel _productViewModel;
    private PaymentStatusViewModel _progressViewModel;
    private bool _agreementsVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FrameworkElement _subAgreement;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FrameworkElement _userAgreement;
    #endregion // Private Fields

    #region Constructor
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PurchaseViewModel(JTariff JTariff_Value)
    {
        // The tariff must be stored first, because ProductViewModel receives it and
        // InitializeUserAgreements reads the field.
        _tariff = JTariff_Value;
        _productViewModel = new ProductViewModel(_tariff);
        _progressViewModel = new PaymentStatusViewModel();
        _progressViewModel.PropertyChanged += ProgressViewModel_PropertyChanged;

        InitializeUserAgreements();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProgressViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only "DisplayBindingChanged" is relayed, re-raised as IsSubscriptionLinking so views
        // bound to that flag re-read it; every other change from the status view model is ignored.
        if (e.PropertyName == "DisplayBindingChanged")
        {
            OnPropertyChanged(nameof(IsSubscriptionLinking));
        }
    }
    #endregion // Constructor

    #region Properties
    public ProductViewModel ProductVM => _productViewModel;

    public PaymentStatusViewModel ProgressVM => _progressViewModel;

    /// <summary>
    /// Авторизация
    /// </summary>
    public bool IsAuthentication
    {
        get => _isAuthentication;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _isAuthentication = value;
            // Cascading only on true: the nested setters receive false, skip their own if block
            // and just raise their notifications, so the chain ends after one level. Notifications
            // are raised on every assignment, whatever the previous value.
            if (_isAuthentication)
            {
                // Сделать все остальные свойства false
                IsSubscriptionLinking = false;
                IsPayment = false;
                IsEnterCode = false;

                IsReturnBackVisible = true;
                IsPaymentVisible = true;
                IsCloseVisible = false;
                AgreementsVisible = true;
            }
            OnPropertyChanged(nameof(IsAuthentication)); // Уведомить об изменении свойства
            OnPropertyChanged(nameof(IsPaymentEnabled));
        }
    }

    /// <summary>
    /// Регистрация ввести код
    /// </summary>
    public bool IsEnterCode
    {
        get => _isEnterCode;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _isEnterCode = value;
            // Code entry hides the pay control and keeps back and agreements visible. Unlike the
            // authentication, linking and payment setters, it raises no IsPaymentEnabled
            // notification.
            if (_isEnterCode)
            {
                // Сделать все остальные свойства false
                IsAuthentication = false;
                IsPayment = false;
                IsSubscriptionLinking = false;

                IsReturnBackVisible = true;
                IsPaymentVisible = false;
                IsCloseVisible = false;
                AgreementsVisible = true;
            }
            OnPropertyChanged(nameof(IsEnterCode)); // Уведомить об изменении свойства
        }
    }

    /// <summary>
    /// Привязка подписки
    /// </summary>
    public bool IsSubscriptionLinking
    {
        get => _isSubscriptionLinking;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _isSubscriptionLinking = value;
            if (_isSubscriptionLinking)
            {
                // Сделать все остальные свойства false
                IsAuthentication = false;
                IsPayment = false;
                IsEnterCode = false;

                IsCloseVisible = false;
                IsReturnBackVisible = true;
                IsPaymentVisible = true;
                AgreementsVisible = true;
            }
            // The description is re-raised on every assignment, so a bound description refreshes
            // whenever the linking stage is entered or left, not only when its text changes.
            OnPropertyChanged(nameof(SubscriptionLinkingDescription));
            OnPropertyChanged(nameof(IsSubscriptionLinking)); // Уведомить об изменении свойства
            OnPropertyChanged(nameof(IsPaymentEnabled));
        }
    }

    /// <summary>
    /// Платёжная форма
    /// </summary>
    public bool IsPayment
    {
        get => _isPayment;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _isPayment = value;
            IsCloseVisible = value;
            if (_isPayment)
            {
                // Сделать все остальные свойства false
                IsAuthentication = false;
                IsSubscriptionLinking = false;
                IsEnterCode = false;

                // The payment form hides pay, close, back and agreements, and while this flag
                // stays true IsPaymentEnabled reads false.
                IsPaymentVisible = false;
                IsCloseVisible = false;
                IsReturnBackVisible = false;
                AgreementsVisible = false;
            }
            OnPropertyChanged(nameof(IsPayment)); // Уведомить об изменении свойства
            OnPropertyChanged(nameof(IsPaymentEnabled));
        }
    }

    /// <summary>
    /// Each agreement checkbox also raises IsPaymentEnabled, so the pay button follows either box.
    /// </summary>
    public bool AreSubConditionsAgreed
    {
        get => _areSubConditionsAgreed;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _areSubConditionsAgreed, value, nameof(AreSubConditionsAgreed), nameof(IsPaymentEnabled));
    }

    public bool AreUserConditionsAgreed
    {
        get => _areUserConditionsAgreed;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _areUserConditionsAgreed, value, nameof(AreUserConditionsAgreed), nameof(IsPaymentEnabled));
    }

    /// <summary>
    /// На платёжной форме
    /// </summary>
    public bool AgreementsVisible
    {
        get => _agreementsVisible;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _agreementsVisible, value);
    }

    // Привязка значения к свойству IsPaymentEnabled: оба соглашения приняты, вход выполнен, оплата не идёт
    public bool IsPaymentEnabled =>
        AreSubConditionsAgreed && AreUserConditionsAgreed && !IsPayment && AuthManagment.Instance.AuthWebSite.HasAuthentication();
    
    /// <summary>
    /// Видимость базового контрола Оплатить!
    /// </summary>
    public bool IsPaymentVisible
    {
        get => _isPaymentVisible;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _isPaymentVisible, value);
    }

    /// <summary>
    /// Видимость крестика для выхода из окна
    /// </summary>
    public bool IsCloseVisible
    {
        get => _isCloseVisible;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _isCloseVisible, value);
    }

    /// <summary>
    /// Видимость кнопки назад
    /// </summary>
    public bool IsReturnBackVisible
    {
        get => _isReturnBackVisible;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _isReturnBackVisible, value);
    }

    public string SubscriptionLinkingDescription
    {
        get => _subscriptionLinkingDescription;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _subscriptionLinkingDescription, value);
    }

    public string PaymentTitle
    {
        get => _paymentTitle;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _paymentTitle, value);
    }
    public string PaymentDescription
    {
        get => _paymentDescription;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _paymentDescription, value);
    }

    public string BtnPaymentTitle
    {
        get => _btnPaymentTitle;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _btnPaymentTitle, value);
    }

    /// <summary>
    /// This setter raises no change notification; InitializeUserAgreements raises SubAgreement and
    /// UserAgreement itself after assigning both.
    /// </summary>
    public FrameworkElement SubAgreement
    {
        get => _subAgreement;
        set
        {
            _subAgreement = value;
        }
    }

    public FrameworkElement UserAgreement
    {
        get => _userAgreement;
        set
        {
            _userAgreement = value;
        }
    }

    /// <summary>
    /// Reads product_id from the tariff directly, so a null tariff throws here.
    /// </summary>
    public string ProductId => _tariff.product_id;
    #endregion // Properties

    #region Methods
    // Здесь мы будем создавать наше соглашение и добавлять его в SubBasePaymentView
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeUserAgreements()
    {
        // Any exception from the rounding or the control factories is caught and ignored. This
        // leaves whichever agreement property was assigned before the failure and raises no
        // notifications for it.
        try
        {
            // With no tariff the price stays 0, and the period title is passed as null through the
            // null-conditional below.
            int OldPriceInt = 0;
            // Math.Round with no mode rounds halves to even before the cast: a PriceOld of 1499.5
            // gives 1500, and 1498.5 gives 1498.
            if (_tariff != null)
            {
                // Преобразование decimal в int
                OldPriceInt = (int)Math.Round(_tariff.PriceOld);
            }

            // Создание и добавление контрола
            SubAgreement = Shared.Utilities.UserAgreementUtility.CreateSubscriptionsControl(
                OldPriceInt.ToString(),
                _tariff?.PeriodValueFormattedTitle);
            UserAgreement = Shared.Utilities.UserAgreementUtility.CreateUserAgreementControl();

            OnPropertyChanged(nameof(SubAgreement));
            OnPropertyChanged(nameof(UserAgreement));
        }
        catch 
        {
            
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal async Task StartLinkingAsync()
    {
        // The stage flag is set before the description is built, so views switch to the linking
        // panel first; the text then arrives through its own notification.
        string authCommonType = AuthManagment.Instance.AuthWebSite.AuthCommonType;
        IsSubscriptionLinking = true;
        // Any AuthCommonType other than "service" names the sign-in type with parentheses trimmed
        // from both ends, so "(mail)" becomes "mail". Only "service" uses AuthService instead.
        if (authCommonType != "service")
            SubscriptionLinkingDescription = string.Concat(
                $"{LocService.GetString("Greetings")}" +
                $" {AuthManagment.Instance.AuthWebSite.AuthType.Trim('(', ')')}" +
                $"{LocService.GetString("YourSubFeedback")}");
        else
            SubscriptionLinkingDescription = string.Concat(
                $"{LocService.GetString("Greetings")}" +
                $" {AuthManagment.Instance.AuthWebSite.AuthService}" +
                $"{LocService.GetString("YourSubFeedback")}");
        // The telemetry event is awaited only after the panel state and text are set. An exception
        // from it reaches whoever awaits this task.
        await TelemetryService.SendEventAsync("OpenPayment");
    }
    #endregion // Methods
}
