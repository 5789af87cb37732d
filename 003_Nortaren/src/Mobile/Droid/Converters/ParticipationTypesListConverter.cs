/*
 * Copies the keys of a dictionary of expert groups into a new list, in the dictionary's
 * enumeration order. Any other value type makes the as-cast give null, and ToList then throws.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using System.Collections.Generic;
	using Cirrious.CrossCore.Converters;
	using System.Globalization;
	using System.Linq;

	using Nortaren.ViewModels.Experts;

	public class ParticipationTypesListConverter : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value as Dictionary<string, ExpertsGroupedListViewModel>.KeyCollection).ToList();
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
