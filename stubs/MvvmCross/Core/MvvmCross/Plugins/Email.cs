// Stand-in for MvvmCross 3 Email plugin, core side. The platform part (Cirrious.MvvmCross.Plugins.Email.Droid.Plugin)
// registers the IMvxComposeEmailTask.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Email
{
	public interface IMvxComposeEmailTask
	{
		void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false);
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();
	}
}
