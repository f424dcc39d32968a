using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Shared.Extensions;

namespace RalriNia.View.Themes
{
    /// <summary>
    /// A byte count as text ("1.5 MB"); anything else as its own text.
    /// </summary>
    public class ByteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is long bytes ? bytes.FormatFileSize() : value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// An icon name to the image Resources/Icons/{name}.png; null when there is no such image.
    /// </summary>
    public class IconNameToResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return value == null ? null : new BitmapImage(new Uri($"pack://application:,,,/Resources/Icons/{value}.png"));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// The expand arrow: pointing down (90°) when open, right (0°) when closed.
    /// </summary>
    public class BooleanToAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? 90.0 : 0.0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
