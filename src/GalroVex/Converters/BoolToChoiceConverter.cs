/*
 * Picks one of two values from a boolean binding by casting the bound value to bool and the
 * converter parameter to a Choice, then returning its IfTrue or IfFalse object.
 */
using System;
using Xamarin.Forms;

namespace GalroVex.Converters
{
    public class Choice
    {
        public Choice(object ifTrue, object ifFalse)
        {
            IfTrue = ifTrue;
            IfFalse = ifFalse;
        }

        public object IfTrue { get; set; }
        public object IfFalse { get; set; }
    }

    public class BoolToChoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a bool makes this cast throw, and a null parameter fails when
            // its members are read.
            var test = (bool)value;
            var choice = (Choice)parameter;
            return test ? choice.IfTrue : choice.IfFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
