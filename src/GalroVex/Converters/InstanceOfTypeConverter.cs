/*
 * Answers whether a bound value is an instance of the Type given as parameter; a null value or a
 * parameter that is not a Type gives false.
 */
using System;
using Xamarin.Forms;
using System.Reflection;

namespace GalroVex.Converters
{
	public class InstanceOfTypeConverter : IValueConverter
	{
		public InstanceOfTypeConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var type = parameter as Type;

			if (type == null || value == null)
				return false;

			// True for the type itself, its subclasses and, for an interface, its implementers.
			return type.GetTypeInfo().IsAssignableFrom(value.GetType().GetTypeInfo());
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

	}
}
