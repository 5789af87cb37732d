/*
 * Checks whether the bound value's text appears, ignoring case, in the parameter string; for
 * example, Approved is found in "Approved,Passed". It returns Visible or Invisible when the target
 * type is ViewStates and the bool otherwise. A null value or an empty parameter counts as no
 * match.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using System.Globalization;
	using Android.Views;
	using Cirrious.CrossCore.Converters;

	public class EnumValueConverter : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var isValid = false;
			string parameterString = parameter as string;
			if (value != null && !string.IsNullOrEmpty(parameterString))
			{
				isValid = parameterString.IndexOf(value.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
			}

			if (targetType == typeof(ViewStates))
			{
				return isValid ? ViewStates.Visible : ViewStates.Invisible;
			}

			return isValid;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
