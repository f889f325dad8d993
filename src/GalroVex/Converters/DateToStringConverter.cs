/*
 * Formats bound DateTime values as text for the view using a format string passed as the converter
 * parameter, with a fixed fallback pattern. Also formats TimeSpan values as total hours, minutes
 * and seconds. Both converters are one-way: converting back throws.
 */
using System;
using Xamarin.Forms;

namespace GalroVex.Converters
{
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string format = string.Empty;
            if (parameter is string) format = (string)parameter;
            // A null, non-string or empty parameter all lead here and get the default pattern.
            if (format == string.Empty)
            {
                format = "yyyy-MM-dd hh:mm:ss";
            }
            // The unboxing cast throws InvalidCastException when the bound value is not a
            // DateTime.
            var date = (DateTime) value;
            return date.ToString(format);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TimespanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var span = (TimeSpan) value;
            // Hours come from the whole span, truncated, so days fold into them: 1 day 2 h 5 min 7
            // s gives TotalHours 26.08, shown as "26:05:07".
            return string.Format("{0}:{1}:{2}", ((int) span.TotalHours).ToString(), span.Minutes.ToString("D2"), span.Seconds.ToString("D2"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
