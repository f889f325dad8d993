using System;
using System.Globalization;
using GalroVex.Core;
using Xamarin.Forms;

namespace GalroVex.Converters
{
	public class GreaterThanZeroConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Branches on the value's runtime type, since the target is a bool. For example, value 3
			// gives true, and a value that is not a number gives false.
			if (value is int || value is long)
				return System.Convert.ToInt64(value) > 0;
			else if(value is float || value is double)
				return System.Convert.ToDouble(value) > 0;

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only.
			throw new NotImplementedException();
		}

		#endregion
	}
}
