using Shared.Model;
using Shared.Services;
using System.ComponentModel;
using System.Text;

public class PromoCodeViewModel : INotifyPropertyChanged
{
    private string _promoCode;
    /// <summary>
    /// This static copy keeps the last code across instances, and each new view model starts from
    /// it.
    /// </summary>
    public static string Promocode { get; private set; }
    public PromoCodeViewModel()
    {
        PromoCode = Promocode;
    }
    public string PromoCode
    {
        get => _promoCode;
        set
        {
            _promoCode = value;
            Promocode = value;
            // PromoCodeTitle is derived from PromoCode, so a change is raised for both.
            RaisePropertyChanged(nameof(PromoCode));
            RaisePropertyChanged(nameof(PromoCodeTitle));
        }
    }
    public string PromoCodeTitle
    {
        get
        {
            // A null or empty code counts as no code entered.
            return string.IsNullOrEmpty(PromoCode)
                ? LocService.GetString("sub_have_promo_code")
                : LocService.GetString("sub_promo_code_added");
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
