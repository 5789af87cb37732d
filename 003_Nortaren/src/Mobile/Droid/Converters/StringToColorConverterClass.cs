/*
 * Parses a bound colour string into an Android Color and adds a leading # when it is missing, so
 * "FF0000" and "#FF0000" give the same red. Null, empty or whitespace gives fully transparent, and
 * invalid text makes ParseColor throw.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
	using Android.Graphics;

	using System;
    using System.Globalization;

    public class StringToColorConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resultString = (string)value;
            if (string.IsNullOrWhiteSpace(resultString))
            {
                return Color.ParseColor("#00000000");

            }
            else
            {
                if (resultString[0] != '#')
                {
                    resultString = "#" + resultString;
                }

                return Color.ParseColor(resultString);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
