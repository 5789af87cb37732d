// Stand-in for MvvmCross 3 File plugin, core side: the app only loads it (nothing resolves its services),
// so loading registers nothing and needs no platform part.
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.File
{
	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();

		protected override bool HasPlatformPart
		{
			get { return false; }
		}
	}
}
