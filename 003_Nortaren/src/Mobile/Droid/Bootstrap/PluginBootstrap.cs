/*
 * Each class ties one MvvmCross plugin loader to the app's startup so that plugin gets loaded:
 * download cache, email, file, JSON, phone call, picture chooser or web browser. The bodies are
 * empty because the generic base class does the work.
 */
using Cirrious.CrossCore.Plugins;

namespace Nortaren.Mobile.Droid.Bootstrap
{
	public class DownloadCachePluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.DownloadCache.PluginLoader> {}
	public class EmailPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.Email.PluginLoader> {}
	public class FilePluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.File.PluginLoader> {}
	public class JsonPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.Json.PluginLoader> {}
	public class PhoneCallPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.PhoneCall.PluginLoader> {}
	public class PictureChooserPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.PictureChooser.PluginLoader> {}
	public class WebBrowserPluginBootstrap : MvxPluginBootstrapAction<Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader> {}
}
