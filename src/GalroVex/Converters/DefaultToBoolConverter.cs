/*
 * Turns a bound value into a bool telling whether it equals its type's default, with the string
 * parameter choosing whether a default gives true or false; converting back throws.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace GalroVex.Converters
{
	public class DefaultToBoolConverter : IValueConverter
	{
		public enum ConvertType { TrueIfDefault, FalseIfDefault }

		public DefaultToBoolConverter()
		{
		}


		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var convertType = ConvertType.FalseIfDefault;
			var parameterText = parameter as string;

			if (parameterText != null)
				Enum.TryParse(parameterText, out convertType);

			if (value == null)
				return convertType == ConvertType.TrueIfDefault;

			// Value types are compared to a fresh instance of their own type, so int 0 with
			// parameter "TrueIfDefault" gives true, and with no parameter gives false.
			if (value.GetType().GetTypeInfo().IsValueType)
			{
				var defaultVal = Activator.CreateInstance(value.GetType());

				if (convertType == ConvertType.TrueIfDefault)
					return value.Equals(defaultVal);
				
				return !value.Equals(defaultVal);
			}
			
			if (convertType == ConvertType.TrueIfDefault)
				return value == null;
			
			return value != null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
