// Stand-in for MvvmCross 3 plugin loading. Each plugin namespace has a PluginLoader (an MvxPluginLoader) with a
// static Instance. EnsureLoaded runs once: it loads the plugin's core part (LoadCore) and its platform part, the
// class "<plugin namespace>.Droid.Plugin" (an IMvxPlugin with a public parameterless constructor) found in the
// loaded assemblies. While a required platform part is not found, nothing is registered and a later call retries.
using System;
using System.Linq;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore.Plugins
{
	public interface IMvxPluginLoader
	{
		void EnsureLoaded();
	}

	public interface IMvxPlugin
	{
		void Load();
	}

	public abstract class MvxPluginLoader : IMvxPluginLoader
	{
		private readonly object sync = new object();
		private bool loaded;

		protected virtual bool HasPlatformPart
		{
			get { return true; }
		}

		public void EnsureLoaded()
		{
			lock (sync)
			{
				if (loaded)
					return;
				Type platformType = null;
				if (HasPlatformPart)
				{
					var name = GetType().Namespace + ".Droid.Plugin";
					platformType = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(MvxPluginLoader).Assembly).Assemblies.ToArray().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
					if (platformType == null)
						return;
				}
				loaded = true;
				LoadCore();
				if (platformType != null)
					((IMvxPlugin)Activator.CreateInstance(platformType)).Load();
			}
		}

		protected virtual void LoadCore()
		{
		}
	}

	// Setup runs each subclass found in the app assembly; running it loads the plugin.
	public class MvxPluginBootstrapAction<TPluginLoader> : IMvxBootstrapAction
		where TPluginLoader : IMvxPluginLoader
	{
		public virtual void Run()
		{
			var instance = typeof(TPluginLoader).GetField("Instance");
			((IMvxPluginLoader)instance.GetValue(null)).EnsureLoaded();
		}
	}
}
