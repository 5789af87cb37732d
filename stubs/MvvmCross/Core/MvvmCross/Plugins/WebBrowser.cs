// Stand-in for MvvmCross 3 WebBrowser plugin, core side. The platform part
// (Cirrious.MvvmCross.Plugins.WebBrowser.Droid.Plugin) registers the IMvxWebBrowserTask.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.WebBrowser
{
	public interface IMvxWebBrowserTask
	{
		void ShowWebPage(string url);
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();
	}
}
