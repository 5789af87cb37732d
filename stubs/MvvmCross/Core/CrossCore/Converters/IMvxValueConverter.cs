// Stand-in for MvvmCross 3: a binding value converter (the app implements it; bindings look them up by name).
using System;
using System.Globalization;

namespace Cirrious.CrossCore.Converters
{
	public interface IMvxValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}
}
