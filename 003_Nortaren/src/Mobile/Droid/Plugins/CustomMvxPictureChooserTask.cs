using Cirrious.MvvmCross.Plugins.PictureChooser.Droid;

namespace Nortaren.Mobile.Droid.Plugins
{
	/// <summary>
	/// The picture chooser the app registers over the plugin's: it picks or takes a picture, scales it and
	/// hands it over as JPEG, as the plugin's task does.
	/// </summary>
	public class CustomMvxPictureChooserTask : MvxPictureChooserTask
	{
	}
}
