/*
 * Exposes the look and outcome of a payment option for binding: brushes, border thickness, link
 * flag, progress flag and result flags, each raising change notice through SetField. The
 * constructor sets a neutral look. ApplyLinkState switches between the linked and unlinked looks
 * and resets the outcome. The three result methods keep success and failure from both being true.
 */
using Shared.Model;
using System.Windows;
using System.Windows.Media;

public class PaymentStatusViewModel : BaseViewModel
{
    private bool _isSubLinked;
    public bool IsSubLinked
    {
        get => _isSubLinked;
        set => SetField(ref _isSubLinked, value);
    }

    private SolidColorBrush _secondLineColor;
    public SolidColorBrush SecondLineColor
    {
        get => _secondLineColor;
        set => SetField(ref _secondLineColor, value);
    }

    private SolidColorBrush _bg;
    public SolidColorBrush PaymentBackground
    {
        get => _bg;
        set => SetField(ref _bg, value);
    }

    private SolidColorBrush _border;
    public SolidColorBrush PaymentBorder
    {
        get => _border;
        set => SetField(ref _border, value);
    }

    private Thickness _borderThickness;
    public Thickness PaymentBorderThickness
    {
        get => _borderThickness;
        set => SetField(ref _borderThickness, value);
    }

    private bool _isPaymentSuccess;
    public bool IsPaymentSuccess
    {
        get => _isPaymentSuccess;
        set => SetField(ref _isPaymentSuccess, value);
    }

    private bool _isPaymentFailed;
    public bool IsPaymentFailed
    {
        get => _isPaymentFailed;
        set => SetField(ref _isPaymentFailed, value);
    }

    public PaymentStatusViewModel()
    {
        IsSubLinked = false;
        // Defaults are white at different alpha levels, so the panel shows as faint and
        // translucent.
        SecondLineColor = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
        PaymentBackground = new SolidColorBrush(Color.FromArgb(0x24, 0xFF, 0xFF, 0xFF));
        PaymentBorder = new SolidColorBrush(Color.FromArgb(0x4D, 0xFF, 0xFF, 0xFF));
        PaymentBorderThickness = new Thickness(0.8);

        IsPaymentSuccess = false;
        IsPaymentFailed = false;
    }

    internal void ApplyLinkState(bool activated)
    {
        // All values are chosen before any property is written. When activated, the border is 2
        // units and the background is tinted. Otherwise the thickness is 0, so the border color
        // has no visible effect.
        int borderSize = activated ? 2 : 0;
        Color borderColor = activated ? Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF) : Color.FromArgb(0x24, 0xFF, 0xFF, 0xFF);
        Color bgColor = activated ? Color.FromArgb(0x4D, 0x76, 0xF9, 0x1B) : Color.FromArgb(0x1C, 0xFF, 0xFF, 0xFF);

        IsSubLinked = activated;

        PaymentBackground = new SolidColorBrush(bgColor);
        PaymentBorderThickness = new Thickness(borderSize);
        PaymentBorder = new SolidColorBrush(borderColor);

        // The second line reuses the border color, so it follows the link state too.
        SecondLineColor = new SolidColorBrush(borderColor);

        // Changing the link state discards any earlier payment result.
        IsPaymentSuccess = false;
        IsPaymentFailed = false;
    }

    private bool _isProgressRunning;
    public bool IsProgressRunning
    {
        get => _isProgressRunning;
        set => SetField(ref _isProgressRunning, value);
    }

    /// <summary>
    /// A pass-through setter; views bind to IsProgressRunning, not to this method.
    /// </summary>
    internal void RunProgressBar(bool isRunning)
    {
        IsProgressRunning = isRunning;
    }

    internal void ClearPaymentResult()
    {
        IsPaymentFailed = false;
        IsPaymentSuccess = false;
    }

    internal void MarkPaymentFailed()
    {
        IsPaymentFailed = true;
        IsPaymentSuccess = false;
    }

    internal void SetPaymentSuccess()
    {
        IsPaymentFailed = false;
        IsPaymentSuccess = true;
    }
}
