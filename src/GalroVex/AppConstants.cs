/*
 * Holds the app-wide colour palette as read-only Color fields parsed from hex strings, plus one
 * shared converter instance that code or XAML can reference statically instead of constructing its
 * own.
 */
using Xamarin.Forms;
using GalroVex.Converters;

namespace GalroVex
{
    public static class AppConstants
    {
        /// <summary>
        /// Static readonly fields are set once, when the class is first used, so each FromHex
        /// string is parsed only then.
        /// </summary>
        public static readonly Color MainColor = Color.FromHex("#141420");
        public static readonly Color DarkBackgroundColor = Color.FromHex("#303030");
        public static readonly Color HighlightColor = Color.FromHex("#93C83D");
        public static readonly Color AccentColor = Color.FromHex("#495F2C");
        public static readonly Color HeaderColor = Color.FromHex("#FFFFFF");
        public static readonly Color SecondaryAccentColor = Color.FromHex("#E1E1E1");
        public static readonly Color BorderColor = Color.FromHex("#2F2E39");
        public static readonly Color SecondaryBorderColor = Color.FromHex("#4C4C4C");
        public static readonly Color TextWhiteColor = Color.FromHex("#FFFFFF");
        public static readonly Color LineColor = Color.FromHex("#93C83D");
        public static readonly Color NegativeColor = Color.FromHex("CE0A24");
        public static readonly Color SelectionColor = Color.FromHex("4A90E2");

        /// <summary>
        /// One instance is shared by every reference to this field.
        /// </summary>
        public static readonly TimespanToStringConverter TimespanToStringConverter = new TimespanToStringConverter();
    }
}
