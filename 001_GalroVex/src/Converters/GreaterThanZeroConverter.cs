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
			// Branches on targetType, not on the value's runtime type. For example, value 3 with
			// targetType int gives true, and any other target type gives false.
			if (targetType == typeof(int) || targetType == typeof(long))
				return System.Convert.ToInt64(value) > 0;
			else if(targetType == typeof(float) || targetType == typeof(double))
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
