using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Nortaren.Mobile.Droid.Controls;

namespace Nortaren.Mobile.Droid.Services
{
	/// <summary>
	/// Loads the image of an image view: the default image at once, then the image at ImageUrl (state
	/// Loading until it is there), or the error image when that fails. "res:name" paths are the app's
	/// drawables (ImageResourceChanged), other paths go through the download cache (ImageChanged). Events
	/// are raised on the UI thread, and only for the current ImageUrl.
	/// </summary>
	public class ExtendedMvxDynamicImageHelper<T, TR> : IExtendedMvxImageHelper<T, TR>
		where T : class
	{
		private string imageUrl;
		private int request;
		private bool finalShown;
		private bool disposed;

		public event EventHandler<MvxValueEventArgs<T>> ImageChanged;
		public event EventHandler<MvxValueEventArgs<TR>> ImageResourceChanged;
		public event EventHandler<MvxValueEventArgs<ImageState>> ImageStateChanged;

		public string DefaultImagePath { get; set; }

		public string ErrorImagePath { get; set; }

		public string ImageUrl
		{
			get { return imageUrl; }
			set
			{
				if (imageUrl == value)
					return;
				imageUrl = value;
				if (string.IsNullOrEmpty(value))
				{
					ShowDefaultImage();
					return;
				}
				var current = ++request;
				finalShown = false;
				Show(DefaultImagePath, current, null, null);
				RaiseStateChanged(ImageState.Loading);
				Show(value, current, ImageState.HttpImageShown, () => Show(ErrorImagePath, current, ImageState.ErrorShown, null));
			}
		}

		public void ShowDefaultImage()
		{
			var current = ++request;
			finalShown = false;
			Show(DefaultImagePath, current, ImageState.DefaultShown, null);
		}

		// Shows the image at path while forRequest is the latest request; an image with a state is the
		// final one, an image without (the default while loading) is shown only until the final one.
		private void Show(string path, int forRequest, ImageState? state, Action onError)
		{
			if (string.IsNullOrEmpty(path))
			{
				if (onError != null)
					onError();
				else if (state != null)
					OnMainThread(forRequest, true, () => RaiseStateChanged(state.Value));
				return;
			}
			if (path.StartsWith(MvxLocalResourceImageLoader.ResourcePrefix))
			{
				var resource = Mvx.Resolve<IMvxLocalResourceImageLoader<TR>>().Load(path);
				if (Equals(resource, default(TR)))
				{
					MvxTrace.Error("Image {0} not found", path);
					Show(null, forRequest, state, onError);
					return;
				}
				OnMainThread(forRequest, state != null, () => Raise(ImageResourceChanged, resource, state));
				return;
			}
			Mvx.Resolve<IMvxImageCache<T>>().RequestImage(path,
				image => OnMainThread(forRequest, state != null, () => Raise(ImageChanged, image, state)),
				exception =>
				{
					MvxTrace.Error("Image {0}: {1}", path, exception.Message);
					if (onError != null && forRequest == request)
						onError();
				});
		}

		private void OnMainThread(int forRequest, bool isFinal, Action action)
		{
			Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
			{
				if (disposed || forRequest != request || finalShown)
					return;
				finalShown = isFinal;
				action();
			});
		}

		private void Raise<TValue>(EventHandler<MvxValueEventArgs<TValue>> handler, TValue value, ImageState? state)
		{
			if (handler != null)
				handler(this, new MvxValueEventArgs<TValue>(value));
			if (state != null)
				RaiseStateChanged(state.Value);
		}

		private void RaiseStateChanged(ImageState state)
		{
			var handler = ImageStateChanged;
			if (handler != null)
				handler(this, new MvxValueEventArgs<ImageState>(state));
		}

		public void Dispose()
		{
			disposed = true;
			ImageChanged = null;
			ImageResourceChanged = null;
			ImageStateChanged = null;
		}
	}
}
