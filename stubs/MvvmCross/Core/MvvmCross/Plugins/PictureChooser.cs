// Stand-in for MvvmCross 3 PictureChooser plugin, core side. A task hands the picked or taken picture (scaled to
// maxPixelDimension, JPEG at percentQuality) to pictureAvailable, or calls assumeCancelled. The platform part
// (Cirrious.MvvmCross.Plugins.PictureChooser.Droid.Plugin) registers the IMvxPictureChooserTask.
using System;
using System.IO;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.PictureChooser
{
	public interface IMvxPictureChooserTask
	{
		void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
		void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
	}

	public interface IMvxCombinedPictureChooserTask
	{
		void ChooseOrTakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();
	}
}
