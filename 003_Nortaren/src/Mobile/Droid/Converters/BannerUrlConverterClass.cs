/*
 * Turns a banner image path into a sized image URL on the media host, which comes from the
 * NORTAREN_MEDIA_URL environment variable or a built-in fallback. An empty or non-string value
 * gives the marker "NoPhoto".
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using System;

	using Cirrious.CrossCore.Converters;
	using System.Globalization;

	using Nortaren.Mobile.Droid.Controls;
	using Nortaren.Mobile.Droid.Views;

	public class BannerUrlConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageURl = value as string;
            if (!string.IsNullOrEmpty(imageURl))
			{
				int width = CurrentActivityHelper.Current.WindowManager.DefaultDisplay.Width;

				// For example, on a screen 720 pixels wide, the path "a b.jpg" gives
				// .../MobilePhotos/Image.jpg?width=720&file=a+b.jpg, because UrlEncode turns the
				// space into a plus.
				return (System.Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL") ?? "http://media.example") + "/MobilePhotos/Image.jpg?width=" + width + "&file=" +
                    System.Web.HttpUtility.UrlEncode(imageURl);
            }
            return "NoPhoto";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
