using System;
using System.Globalization; 

using Xamarin.Forms;

namespace GalroVex.Converters
{
    /// <summary>
    /// Converts a string value to a boolean value.
    /// </summary>
	public class StringToBooleanConverter : IValueConverter
	{
		public StringToBooleanConverter ()
		{
		}

        /// <summary>
        /// Converts a string value to a boolean value.
        /// </summary>
        /// <returns>The boolean value.</returns>
        /// <param name="value">The string value to convert.</param>
        /// <param name="targetType">The destination type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
            // A null value gives false, while any value that is not a string throws
            // InvalidCastException. A string of spaces counts as present and gives true.
            string text = (string)value;

            return !String.IsNullOrEmpty(text);
		}

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <returns>Will throw NotImplementedException.</returns>
        /// <param name="value">Not implemented.</param>
        /// <param name="targetType">Not implemented.</param>
        /// <param name="parameter">Not implemented.</param>
        /// <param name="culture">Not implemented.</param>
		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
            // This converter works only in one-way bindings. A two-way binding throws as soon as
            // it writes back.
            throw new NotImplementedException ();
		}
	}
}
