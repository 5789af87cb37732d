/*
 * An image view whose picture comes from an image helper resolved through Mvx. Setting ImageUrl
 * hands the URL to the helper, and the helper's events push a loaded bitmap or resource id back
 * into the view and report the loading state. Each view resolves one helper and disposes it with
 * itself. If no helper is registered, an error is logged and ImageUrl does nothing. While a list
 * is scrolling, as reported by a lazily resolved ICacherListHelper, a new URL is not passed on and
 * the default image is shown instead.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Nortaren.Helpers;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.ResourceHelpers;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Nortaren.Mobile.Droid.Controls
{
	public class ExtendedMvxImageView : ImageView
	{
		#region Fields
		/// <summary>
		/// Null when no helper is registered; ImageUrl checks for that case.
		/// </summary>
		private readonly IExtendedMvxImageHelper<Bitmap, int> _imageHelper;
		private ICacherListHelper cacherHelper;
		#endregion

		#region Events
		/// <summary>
		/// Starts with an empty handler so it can be raised without a null check.
		/// </summary>
		public event EventHandler<MvxValueEventArgs<ImageState>> ImageStateChanged = 
			(param0, param1) => {};
		#endregion

		#region Constructors and Destructors
		public ExtendedMvxImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// Subscriptions are made only when a helper was resolved.
			if (!Mvx.TryResolve(out _imageHelper)) {
				MvxTrace.Error("No IMvxImageHelper registered - you must provide an image helper before you can use a MvxImageView");
			} else {
				_imageHelper.ImageChanged += ImageHelperOnImageChanged;
				_imageHelper.ImageResourceChanged += ImageResourceHelperOnImageChanged;
				_imageHelper.ImageStateChanged += ImageHelperOnImageStateChanged;
			}

			// Reads the MvvmCross source binding attribute from the XML, so a URL given in the
			// layout is passed to ImageUrl during construction.
			TypedArray ta = context.ObtainStyledAttributes (attrs, MvxSingleton<IMvxAndroidBindingResource>.Instance.ImageViewStylableGroupId);
			int count = ta.IndexCount;

			for (int i = 0; i < count; i++)
			{
				int attr = ta.GetIndex(i);

				if (attr == MvxSingleton<IMvxAndroidBindingResource>.Instance.SourceBindId)
				{
					var value = ta.GetString(attr);
					this.ImageUrl = value;
				} 
			}
		
			ta.Recycle();
		}

		public ExtendedMvxImageView(Context context) : base(context)
		{
			if (!Mvx.TryResolve(out _imageHelper))
			{
				MvxTrace.Error("No IMvxImageHelper registered - you must provide an image helper before you can use a MvxImageView");
			}
			else
			{
				_imageHelper.ImageChanged += ImageHelperOnImageChanged;
				_imageHelper.ImageResourceChanged += ImageResourceHelperOnImageChanged;
				_imageHelper.ImageStateChanged += ImageHelperOnImageStateChanged;
			}
		}
		#endregion

		public ICommand HttpImageLoaded { get; set; }

		#region Public Properties
		/// <summary>
		/// Resolved on first use and cached; the ImageUrl setter depends on it.
		/// </summary>
		protected ICacherListHelper CacherHelper
		{
			get { 
				if (cacherHelper == null)
				{
					cacherHelper = Mvx.Resolve<ICacherListHelper>();
				}
				return cacherHelper;
			}
		}

		public string ImageUrl
		{
			get
			{
				if (_imageHelper == null) 
					return null;
				return _imageHelper.ImageUrl;
			}
			set
			{
				if (_imageHelper == null) 
					return;

				// During scrolling the URL is not handed to the helper; the helper shows its
				// default image instead.
				if (CacherHelper.IsScrolling)
				{
					this._imageHelper.ShowDefaultImage();
				}
				else
				{
					_imageHelper.ImageUrl = value;
				}
			}
		}

		public string DefaultImagePath
		{
			get { return _imageHelper.DefaultImagePath; }
			set { _imageHelper.DefaultImagePath = value; }
		}

		public string ErrorImagePath
		{
			get { return _imageHelper.ErrorImagePath; }
			set { _imageHelper.ErrorImagePath = value; }
		}

		/// <summary>
		/// Kept as an alias that forwards to ImageUrl.
		/// </summary>
		[Obsolete("Use ImageUrl instead")]
		public string HttpImageUrl {
			get{ return this.ImageUrl; }
			set{ this.ImageUrl = value; }
		}

		#endregion

		#region Public Members
		/// <summary>
		/// Disposes the helper together with the view when it is disposed explicitly.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _imageHelper != null)
			{
				_imageHelper.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private Members

		private void ImageHelperOnImageChanged(object sender, MvxValueEventArgs<Bitmap> mvxValueEventArgs)
		{
			SetImageBitmap(mvxValueEventArgs.Value);
		}

		private void ImageResourceHelperOnImageChanged(object sender, MvxValueEventArgs<int> mvxValueEventArgs)
		{
			SetImageResource(mvxValueEventArgs.Value);
		}

		private void ImageHelperOnImageStateChanged(object sender, MvxValueEventArgs<ImageState> mvxValueEventArgs)
		{
			// The view's own ImageStateChanged event is raised for every state, before the command
			// check.
			ImageStateChanged(this, mvxValueEventArgs);

			// The command runs only for HttpImageShown and only when CanExecute(null) allows it.
			if (HttpImageLoaded != null && HttpImageLoaded.CanExecute(null) && mvxValueEventArgs.Value == ImageState.HttpImageShown)
				HttpImageLoaded.Execute(null);
		}
		
		#endregion
	}
}
