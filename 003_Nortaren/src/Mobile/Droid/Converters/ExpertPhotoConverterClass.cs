/*
 * Passes a non-empty photo string through unchanged and turns null or empty into the marker
 * "NoPhoto". The string cast throws on any non-string value.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using Cirrious.CrossCore.Converters;
	using System.Globalization;

	public class ExpertPhotoConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty((string)value))
            {
                return value;
            }
            return "NoPhoto";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
