/*
 * Holds the entered promo code and the tariffs to show, and supplies a title for the promo code
 * area. The code is mirrored into a static property, so a new instance starts with the last code
 * set.
 */
using Shared.Model;
using Shared.Services;
using System.Collections.Generic;
using System.ComponentModel;
using RalriNia.Model.Authentication;
using System.Text;

public class PromoCodeViewModel : INotifyPropertyChanged
{
    private string _promoCode;
    public static string Promocode { get; private set; }
    public PromoCodeViewModel()
    {
        // Goes through the setter, so listeners and the static copy update together.
        PromoCode = Promocode;
    }
    public string PromoCode
    {
        get => _promoCode;
        set
        {
            _promoCode = value;
            Promocode = value;
            RaisePropertyChanged(nameof(PromoCode));
            // PromoCodeTitle can depend on PromoCode, so its listeners are told as well.
            RaisePropertyChanged(nameof(PromoCodeTitle));
        }
    }
    /// <summary>
    /// Derived from PromoCode until the tariff page sets the title its loading gave.
    /// </summary>
    private string _promoCodeTitle;
    public string PromoCodeTitle
    {
        get
        {
            // Null means no explicit title. An empty or null code picks the have-a-code text, and
            // any other code picks the added text.
            return _promoCodeTitle ?? (string.IsNullOrEmpty(PromoCode)
                ? LocService.GetString("sub_have_promo_code")
                : LocService.GetString("sub_promo_code_added"));
        }
        set
        {
            _promoCodeTitle = value;
            RaisePropertyChanged(nameof(PromoCodeTitle));
        }
    }
    private List<JTariff> _tariffs;
    public List<JTariff> Tariffs
    {
        get => _tariffs;
        set
        {
            _tariffs = value;
            RaisePropertyChanged(nameof(Tariffs));
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
