// Stand-in for MvvmCross 3 PhoneCall plugin, core side. The platform part
// (Cirrious.MvvmCross.Plugins.PhoneCall.Droid.Plugin) registers the IMvxPhoneCallTask.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.PhoneCall
{
	public interface IMvxPhoneCallTask
	{
		void MakePhoneCall(string name, string number);
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();
	}
}
