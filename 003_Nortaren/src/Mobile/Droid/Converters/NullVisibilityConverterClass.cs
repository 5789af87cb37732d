/*
 * Hides a view with Gone when the bound value is null and shows it otherwise. The parameter "not",
 * in any letter case, flips this, so only null shows the view.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
    using Android.Views;
    using System;
    using System.Globalization;

	public class NullVisibilityConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isNull = value == null;
            if (string.Equals(parameter as string, "not", StringComparison.OrdinalIgnoreCase))
            {
                isNull = !isNull;
            }

            if (isNull)
            {
                return ViewStates.Gone;
            }

            return ViewStates.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
