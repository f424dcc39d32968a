/*
 * Wraps one tariff for display: icon, name and price texts pass through unchanged, and two
 * captions are composed. Every getter reads the tariff directly, so a null tariff throws on first
 * read.
 */
using System.Runtime.CompilerServices;
using RalriNia.Model.Authentication;
using Shared.Services;

public class ProductViewModel
{
    private JTariff _tariff;
    // Properties
    public string TitleDeviceCount
    {
        // The device count gets the literal " ПК" suffix, so 3 becomes "3 ПК".
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _tariff.DeviceCount + " ПК";
    }
    public string Icon => _tariff.Icon;
    public string ProductName => _tariff.ProductName;
    public string PeriodTitle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => LocService.GetString("Period") + " " + _tariff.PeriodTitle;
    }
    public string PriceTitle => _tariff.PriceTitle;
    public string PriceDescription => _tariff.PriceDescription;

    public ProductViewModel(JTariff JTariff_Value)
    {
        _tariff = JTariff_Value;
    }
}
