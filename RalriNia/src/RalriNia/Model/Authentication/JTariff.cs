/*
 * Holds one purchasable tariff for a WPF binding: it has stored fields, some mapped to JSON keys,
 * plus read-only display strings built from them on each read. Every stored property setter goes
 * through SetField, which raises PropertyChanged only when the value really changes. The computed
 * titles combine Price, PriceOld, period_id, period_value and DeviceCount with the answers from
 * AuthManagment.Instance, so they can differ by UI culture and activation type. The period strings
 * pick Russian noun forms from the number in period_value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Shared.Services;

namespace RalriNia.Model.Authentication
{
    public class JTariff : INotifyPropertyChanged
    {
        private string _Icon = string.Empty;
        public string Icon
        {
            get => _Icon;
            set => SetField(ref _Icon, value, nameof(Icon));
        }

        private DateTime _ValidityPeriod;
        public DateTime ValidityPeriod
        {
            get => _ValidityPeriod;
            set => SetField(ref _ValidityPeriod, value, nameof(ValidityPeriod));
        }

        private string _DeviceCount = string.Empty;
        /// <summary>
        /// Deserialization fills DeviceCount from the JSON key "device_count". The property name
        /// itself is not used as the key.
        /// </summary>
        [JsonProperty("device_count")]
        public string DeviceCount
        {
            get => _DeviceCount;
            set => SetField(ref _DeviceCount, value, nameof(DeviceCount));
        }

        private decimal _Price;
        public decimal Price
        {
            get => _Price;
            set => SetField(ref _Price, value, nameof(Price));
        }

        private decimal _PriceOld;
        [JsonProperty("old_price")]
        public decimal PriceOld
        {
            get => _PriceOld;
            set => SetField(ref _PriceOld, value, nameof(PriceOld));
        }

        private string _ProductName = string.Empty;
        private string _BuyUrl = string.Empty;
        public string BuyUrl
        {
            get => _BuyUrl;
            set => SetField(ref _BuyUrl, value, nameof(BuyUrl));
        }

        public string ProductName
        {
            get => _ProductName;
            set => SetField(ref _ProductName, value, nameof(ProductName));
        }


        /// <summary>
        /// The text is looked up through LocService on every read, and no change event is ever
        /// raised for it.
        /// </summary>
        public string BuyButtonText => LocService.GetString("BuyButtonText");

        private bool _IsBestOffer;
        [JsonProperty("best")]
        public bool IsBestOffer
        {
            get => _IsBestOffer;
            set => SetField(ref _IsBestOffer, value, nameof(IsBestOffer));
        }

        private bool _IsSelected;
        /// <summary>
        /// These snake-case properties are plain auto-properties, so setting them raises no
        /// PropertyChanged, unlike the fields above.
        /// </summary>
        public string period_id { get; set; }
        public string period_value { get; set; }
        public string product_id { get; set; }
        /// <summary>
        /// Setting Price raises a change event only for "Price", not for this derived title, so a
        /// bound view refreshes it only if it rebinds.
        /// </summary>
        public string PriceTitle
        {
            get
            {
                decimal price = Price;
                // Whole prices print without decimals (499 becomes "499") and others print with
                // two (499.5 becomes "499.50").
                string res = price % 1 == 0 ? price.ToString("0") : price.ToString("0.00");
                return AuthManagment.Instance.IsRuUICulture() ? res + " ₽" : "$" + res;
            }
        }
        public string PriceDescription
        {
            get
            {
                string result = string.Empty;

                try
                {
                    // Only period_id "2" produces text: PriceOld is split over 12 months and
                    // rounded with Math.Round's default to-even rule, so 120 gives "10$/mo" and 30
                    // (2.5) gives "2$/mo". Every other id gives "".
                    result = (period_id) switch
                    {
                        "2" => string.Format("{0}$/mo", Math.Round(Convert.ToDecimal(PriceOld / 12))),
                        _ => string.Empty,
                    };


                }
                catch
                {
                }

                return result;
            }
        }



        public string PriceOldTitle
        {
            get
            {
                decimal priceOld = PriceOld;
                // Formats PriceOld with the same whole or two-decimal rule and the same currency
                // choice as PriceTitle.
                string res = priceOld % 1 == 0 ? priceOld.ToString("0") : priceOld.ToString("0.00");
                return AuthManagment.Instance.IsRuUICulture() ? res + " ₽" : "$" + res;
            }
        }

        /// <summary>
        /// The discount against the old price in whole percent, e.g. "58%"; "" without an old price.
        /// </summary>
        public string DiscountPercentTitle => PriceOld > 0 ? $"{Math.Round((PriceOld - Price) * 100 / PriceOld)}%" : "";

        private Color _GradientStartColor;
        public Color GradientStartColor
        {
            get => _GradientStartColor;
            set => SetField(ref _GradientStartColor, value, nameof(GradientStartColor));
        }

        private Color _GradientEndColor;
        public Color GradientEndColor
        {
            get => _GradientEndColor;
            set => SetField(ref _GradientEndColor, value, nameof(GradientEndColor));
        }
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetField(ref _IsSelected, value, nameof(IsSelected));
        }

        public string PeriodTitle
        {
            get
            {
                try
                {
                    // The one-month activation shows PeriodValueTitle, and the device licence
                    // shows DeviceCount with a fixed Russian suffix. Any exception from
                    // AuthManagment falls back to the fixed one-month text.
                    return AuthManagment.Instance.GetActivationType() switch
                    {
                        ActivationType.ActivationForOneMonth => PeriodValueTitle ?? "",
                        ActivationType.LicenseForDevice => DeviceCount + " электронных лицензии",
                        _ => "",
                    };
                }
                catch
                {
                    return "1 месяц";
                }
            }
        }
        public string PeriodTitleRu
        {
            get
            {
                try
                {
                    var type = AuthManagment.Instance.GetActivationType();

                    // This is the same switch as PeriodTitle with different wording, but a failure
                    // here returns "" instead of a fallback text.
                    return type switch
                    {
                        ActivationType.ActivationForOneMonth => "на " + PeriodValueTitle,
                        ActivationType.LicenseForDevice => DeviceCount + " устройств",
                        _ => "",
                    };
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// period_id "1" picks the month word and "2" the year word, each from period_value. A null
        /// or non-numeric period_value makes int.Parse throw, which falls into the catch and
        /// returns its fixed word.
        /// </summary>
        private string PeriodValueClear()
        {
            try
            {
                return period_id switch
                {
                    "1" => GetMonthDeclension(int.Parse(period_value)),
                    "2" => DeclineYears(int.Parse(period_value)),
                    _ => "",
                };
            }
            catch (Exception) { return "año"; }

        }
        /// <summary>
        /// For example, period_id "1" with period_value "3" gives "3 месяца", while an unknown
        /// period_id leaves just "3 ".
        /// </summary>
        public string PeriodValueTitle => period_value + " " + PeriodValueClear();
        /// <summary>
        /// A value of 1 drops the number, so period_id "2" with "1" gives "год". Other values keep
        /// it, as in "3 года".
        /// </summary>
        public string PeriodValueFormattedTitle => int.Parse(period_value) == 1 ? PeriodValueClear() : period_value + " " + PeriodValueClear();



        /// <summary>
        /// Only the last two digits matter, and 11–14 fall inside the 5–20 range. So 21 gives
        /// "месяц", 112 (12) gives "месяцев" and 3 gives "месяца". Math.Abs(int.MinValue) throws
        /// OverflowException, which the catch turns into "месяцев".
        /// </summary>
        string GetMonthDeclension(int number)
        {
            try
            {
                number = Math.Abs(number) % 100;
                int num2 = number % 10;

                // Склонение месяца в зависимости от числа
                if (number >= 5 && number <= 20)
                {
                    return "месяцев";
                }
                switch (num2)
                {
                    case 1:
                        return "месяц";
                    case 2:
                    case 3:
                    case 4:
                        return "месяца";
                    default:
                        return "месяцев";
                }
            }
            catch {
                return "месяцев";
            }
        }


        #region Декретирование лет
        /// <summary>
        /// This uses the same two-digit rule as the months: 1 and 21 give "год", 22 gives "года",
        /// and 15 or 111 give "лет". int.MinValue overflows in Math.Abs and returns "год" through
        /// the catch.
        /// </summary>
        public string DeclineYears(int number)
        {
            try
            {
                int absNumber = Math.Abs(number);
                int lastDigit = absNumber % 10;
                int lastTwoDigits = absNumber % 100;

                // Для чисел от 5 до 20
                if (lastTwoDigits >= 5 && lastTwoDigits <= 20)
                {
                    return "лет";
                }

                // Для остальных чисел по последней цифре
                if (lastDigit == 1)
                {
                    return "год";
                }
                else if (lastDigit >= 2 && lastDigit <= 4)
                {
                    return "года";
                }
                else
                {
                    return "лет";
                }
            }
            catch
            {
                return "год";
            }
        }
        #endregion





        #region RaisePropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// When the value is equal under the type's default comparer, nothing is assigned, no event
        /// fires and false is returned. Otherwise the field is stored first and the event is raised
        /// after it.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
