// Stand-in for MvvmCross 3 DownloadCache plugin, core side. MvxImageRequest<T> asks the registered
// IMvxImageCache<T> for the image at a URL and raises Complete or Error. The platform part
// (Cirrious.MvvmCross.Plugins.DownloadCache.Droid.Plugin) registers the IMvxImageCache<T> (download + file cache).
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.DownloadCache
{
	public interface IMvxImageCache<T>
	{
		void RequestImage(string url, Action<T> success, Action<Exception> error);
	}

	public class MvxImageRequest<T>
		where T : class
	{
		private readonly string url;

		public MvxImageRequest(string url)
		{
			this.url = url;
		}

		public event EventHandler<MvxValueEventArgs<T>> Complete;
		public event EventHandler<MvxValueEventArgs<Exception>> Error;

		public void Start()
		{
			IMvxImageCache<T> cache;
			if (!Mvx.TryResolve(out cache))
			{
				OnError(new InvalidOperationException("No image cache is registered"));
				return;
			}
			cache.RequestImage(url, image =>
			{
				var handler = Complete;
				if (handler != null)
					handler(this, new MvxValueEventArgs<T>(image));
			}, OnError);
		}

		private void OnError(Exception exception)
		{
			var handler = Error;
			if (handler != null)
				handler(this, new MvxValueEventArgs<Exception>(exception));
		}
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();
	}
}
