/*
 * Projects a bound list of language selector items into a new list of their titles, in the same
 * order. Null or a value of another type throws.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using Cirrious.CrossCore.Converters;

	using Nortaren.ViewModels;

	public class LanguageListToStringListConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((List<LanguageSelectorItemViewModel>)value).Select(o => o.LanguageTitle).ToList();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
