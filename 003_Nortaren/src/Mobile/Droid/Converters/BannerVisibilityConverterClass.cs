/*
 * Shows a banner only when the bound value is a BannerViewModel whose image is already cached.
 * Null, another type or an uncached image gives Gone, which removes the view from layout.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using Cirrious.CrossCore.Converters;

	using System;
	using System.Globalization;
	using Nortaren.ViewModels;
	using Android.Views;

	public class BannerVisibilityConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var banner = value as BannerViewModel;
			return banner != null && banner.ImageCached ? ViewStates.Visible : ViewStates.Gone;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
