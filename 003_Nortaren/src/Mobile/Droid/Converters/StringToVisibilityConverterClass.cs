/*
 * Returns Gone for a null, empty or whitespace-only string and Visible otherwise. The parameter
 * "not", in any letter case, swaps the two, so only blank text is shown.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
	using Android.Views;

	using System;
    using System.Globalization;

    public class StringToVisibilityConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isNullOrWhiteSpace = string.IsNullOrWhiteSpace((string)value);
			if (string.Equals(parameter as string, "not", StringComparison.OrdinalIgnoreCase))
            {
				isNullOrWhiteSpace = !isNullOrWhiteSpace;
            }

			if (isNullOrWhiteSpace)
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
