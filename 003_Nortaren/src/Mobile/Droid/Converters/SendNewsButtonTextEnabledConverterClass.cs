/*
 * Picks the send button's caption from the localized strings: the sending text while the bound
 * bool is true, and the send text otherwise. The cast throws on null.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
    using System;
    using System.Globalization;
	using Nortaren.Mobile.Droid.Localization;

    public class SendNewsButtonTextEnabledConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return ViewLocalizationStrings.Instance.SendNewsButtonTextEnabledConverterClassSending;
            }
            return ViewLocalizationStrings.Instance.SendNewsButtonTextEnabledConverterClassSend;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
