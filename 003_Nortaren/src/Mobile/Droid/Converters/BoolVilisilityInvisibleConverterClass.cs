/*
 * Maps a bool to Visible or Invisible; unlike Gone, Invisible keeps the view's space when hidden.
 * A null or non-bool value makes the unboxing cast throw.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
    using System;
    using System.Globalization;
    using Android.Views;
    public class BoolVilisilityInvisibleConverterClass : IMvxValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return ViewStates.Invisible;
            }
            else
            {
                return ViewStates.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
