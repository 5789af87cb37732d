// Stand-in for MvvmCross 3 DownloadCache plugin, Droid side. MvxImageCache gets images by URL: "res:name" is the
// app's drawable of that name, http(s) URLs are downloaded once into a file cache under the app's cache folder,
// other text is a local file path. Decoded bitmaps are kept in memory (last 100). MvxDynamicImageHelper shows the
// default image, then the image at ImageUrl, or the error image when that fails, raising ImageChanged on the UI thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.DownloadCache.Droid
{
	public class MvxImageCache : IMvxImageCache<Bitmap>
	{
		private const int MaxInMemory = 100;
		private static readonly HttpClient Http = new HttpClient();
		private readonly ConcurrentDictionary<string, Lazy<Task<Bitmap>>> images = new ConcurrentDictionary<string, Lazy<Task<Bitmap>>>();

		public void RequestImage(string url, Action<Bitmap> success, Action<Exception> error)
		{
			if (images.Count > MaxInMemory)
				images.Clear();
			var task = images.GetOrAdd(url, key => new Lazy<Task<Bitmap>>(() => Task.Run(() => Load(key)))).Value;
			task.ContinueWith(t =>
			{
				if (t.Status == TaskStatus.RanToCompletion)
				{
					success(t.Result);
					return;
				}
				Lazy<Task<Bitmap>> failed;
				images.TryRemove(url, out failed);
				error(t.Exception != null ? t.Exception.GetBaseException() : new TaskCanceledException());
			});
		}

		private static Bitmap Load(string url)
		{
			Bitmap bitmap;
			if (url.StartsWith("res:", StringComparison.Ordinal))
			{
				var resources = Application.Context.Resources;
				bitmap = BitmapFactory.DecodeResource(resources, resources.GetIdentifier(url.Substring(4), "drawable", Application.Context.PackageName));
			}
			else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				var folder = System.IO.Path.Combine(Application.Context.CacheDir.AbsolutePath, "mvx_images");
				Directory.CreateDirectory(folder);
				var file = System.IO.Path.Combine(folder, Hash(url));
				if (!System.IO.File.Exists(file))
				{
					var bytes = Http.GetByteArrayAsync(url).GetAwaiter().GetResult();
					System.IO.File.WriteAllBytes(file + ".part", bytes);
					System.IO.File.Move(file + ".part", file, true);
				}
				bitmap = BitmapFactory.DecodeFile(file);
			}
			else
				bitmap = BitmapFactory.DecodeFile(url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring(7) : url);
			if (bitmap == null)
				throw new InvalidDataException("No image at " + url);
			return bitmap;
		}

		private static string Hash(string url)
		{
			using (var sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
		}
	}

	public class MvxDynamicImageHelper<T> : IMvxImageHelper<T>
		where T : class
	{
		private string imageUrl;
		private bool disposed;
		private bool finalShown;

		public string DefaultImagePath { get; set; }
		public string ErrorImagePath { get; set; }

		public event EventHandler<MvxValueEventArgs<T>> ImageChanged;

		public string ImageUrl
		{
			get { return imageUrl; }
			set
			{
				if (imageUrl == value)
					return;
				imageUrl = value;
				finalShown = false;
				Show(DefaultImagePath, value, false, null);
				if (!string.IsNullOrEmpty(value))
					Show(value, value, true, () => Show(ErrorImagePath, value, true, null));
			}
		}

		// Loads the image at path and shows it while ImageUrl is still forUrl (a default image only until the final one
		// is shown); onError runs when it cannot be loaded.
		private void Show(string path, string forUrl, bool isFinal, Action onError)
		{
			if (string.IsNullOrEmpty(path))
				return;
			Mvx.Resolve<IMvxImageCache<T>>().RequestImage(path, image =>
			{
				var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
				dispatcher.RequestMainThreadAction(() =>
				{
					var handler = ImageChanged;
					if (disposed || imageUrl != forUrl || finalShown || handler == null)
						return;
					finalShown = isFinal;
					handler(this, new MvxValueEventArgs<T>(image));
				});
			}, exception =>
			{
				Cirrious.CrossCore.Platform.MvxTrace.Error("Image {0}: {1}", path, exception.Message);
				if (onError != null && imageUrl == forUrl)
					onError();
			});
		}

		public void Dispose()
		{
			disposed = true;
			ImageChanged = null;
		}
	}

	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.RegisterSingleton<IMvxImageCache<Bitmap>>(new MvxImageCache());
			Mvx.RegisterType<IMvxImageHelper<Bitmap>>(() => new MvxDynamicImageHelper<Bitmap>());
		}
	}
}

namespace Cirrious.MvvmCross.Droid.Plugins.DownloadCache
{
	internal static class NamespaceMarker
	{
	}
}
