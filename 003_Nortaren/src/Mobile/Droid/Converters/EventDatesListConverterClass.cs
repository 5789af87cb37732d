/*
 * Formats each date in a bound List<DateTime> as a day and month in the language from
 * SettingManager.SelectedLanguage, and returns a new list of strings in the same order.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using Cirrious.CrossCore.Converters;
	using Nortaren.Mobile.Core.BL.Managers;

	public class EventDatesListConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			List<String> newlist = new List<string>();
			foreach (var r in (List<DateTime>)value)
			{
				var cultertemp = new CultureInfo(SettingManager.SelectedLanguage);
				// Only the exact setting "ru-Ru" gets the explicit day-month pattern; every other
				// language uses the culture's month-day pattern "m".
				var stringFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM}" : "{0:m}";
				// Rewrites capitalised nominative month names into lower-case genitive forms, as
				// used after a day number; for example, "5 Март" becomes "5 марта".
				var eventDate = string.Format(cultertemp, stringFormat, r)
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
					
				newlist.Add(eventDate);
			}
			return newlist;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
