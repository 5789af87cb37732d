/*
 * Formats a DateTime as day, month name and short time in the culture of the saved language,
 * replacing nominative Russian month names with genitive forms.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.Converters
{
	public class EventDateTimeToShotConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var cultureinfo = new CultureInfo(SettingManager.SelectedLanguage);

			// Each nominative Russian month name found in the text is swapped for its genitive
			// form; for example, "Май" becomes "мая".
			var res = string
				.Format(cultureinfo, "{0:d MMMM }", (value as DateTime?).Value)
				.Replace("Январь", "января")
				.Replace("Февраль", "февраля")
				.Replace("Март", "марта")
				.Replace("Апрель", "апреля")
				.Replace("Май", "мая")
				.Replace("Июнь", "июня")
				.Replace("Июль", "июля")
				.Replace("Август", "августа")
				.Replace("Сентябрь", "сентября")
				.Replace("Октябрь", "октября")
				.Replace("Ноябрь", "ноября")
				.Replace("Декабрь", "декабря");

			res += string.Format(cultureinfo, ", {0:t}", (value as DateTime?).Value);

			return res;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
