/*
 * Maps a bool to Visible or Gone. The parameter "not", in any letter case, inverts it, so true
 * with "not" hides the view. The cast throws on null or a non-bool value.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
    using System;
    using System.Globalization;
	using Android.Views;

    public class BoolVisibilityConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isVisible = (bool)value;
            if (string.Equals(parameter as string, "not", StringComparison.OrdinalIgnoreCase))
            {
                isVisible = !isVisible;
            }

            return isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
