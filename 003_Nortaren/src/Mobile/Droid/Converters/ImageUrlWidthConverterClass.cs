/*
 * Builds a sized image URL on the media host for a bound path. The width is the parameter parsed
 * as a float and converted from density-independent units to pixels, or the full screen width when
 * there is no parameter. An empty path gives null.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;
	using System.Globalization;
	using Cirrious.CrossCore.Converters;
	using Views;

	public class ImageUrlWidthConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int width = parameter != null ? (int)ScreenHelper.ConvertDPIToPixels(float.Parse((string)parameter)) : CurrentActivityHelper.Current.WindowManager.DefaultDisplay.Width;

			var imageUrl = value as string;
			if (!string.IsNullOrEmpty(imageUrl))
			{
				return (System.Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL") ?? "http://media.example") + "/MobilePhotos/Image.jpg?width=" + width + "&file=" + System.Web.HttpUtility.UrlEncode(imageUrl);
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
