/*
 * A full-size image pager with an overlay bar of left and right arrows at the bottom. Setting
 * Images builds an ImageGalleryAdapter whose pages each host a TouchImageView that loads one URL.
 * Tapping a page calls back into ImageGalleryClicked, which fades the arrow bar in or out. Every
 * page change, from a swipe, an arrow or a new list, goes through ImageChanged, which hides the
 * left arrow on the first page and the right arrow on the last. The bar hides itself three seconds
 * after Init, and each fade raises NavigationVisivilityChange when its animation ends, so the host
 * can match the system UI.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CompanyName.Mobile.Droid.Widget;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid.Controls
{
	public class ImageGallery : RelativeLayout
	{
		#region Обявление переменных и событий

		private ExtendedViewPager pager;
		private RelativeLayout galleryNavigation;
		private ImageView leftNavigationButton;
		private ImageView rightNavigationButton;
		private List<string> images;

		/// <summary>
		/// Starts as an empty lambda, so it can be raised without a null check.
		/// </summary>
		public event EventHandler<SystemUiVisibilityChangeEventArgs> NavigationVisivilityChange = (param0, param1) => { };

        #endregion

        #region Конструкторы

		public ImageGallery(Context context)
			: base(context)
		{
            Init();
		}

        public ImageGallery(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public ImageGallery(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init();
        }

        #endregion

        #region Свойства

        #region Images

        public List<string> Images
		{
			set
			{
				// Null and the same list instance are ignored. A different instance rebuilds the
				// adapter, even if its contents are equal.
				if (value == null || images == value)
				{
					return;
				}

				images = value;

				CreateAndPopulatePagerAdapter();
				// Called directly to refresh the arrows for the current page, with a negative
				// index treated as 0.
				ImageChanged(this,
				             new ViewPager.PageSelectedEventArgs(this.SelectedIndex < 0 ? 0 : this.SelectedIndex));
			}
		}

        #endregion

        #region SelectedIndex

        public int SelectedIndex
		{
			get { return this.pager.CurrentItem; }
			set
			{
				if (this.pager != null && this.images.Count >= value)
				{
					// false jumps straight to the page without the slide animation.
					pager.SetCurrentItem(value, false);
				}
			}
		}

        #endregion

        #endregion

        #region Приватные методы

        #region CreateAndPopulatePagerAdapter

		private void CreateAndPopulatePagerAdapter()
		{
			// The adapter keeps the same list instance and a reference back to this gallery, so
			// its pages can route taps here.
			pager.Adapter = new ImageGalleryAdapter(this.Context, this, this.images);
		}

        #endregion

        #region Init

        private void Init()
		{
            // OffscreenPageLimit 1 keeps one page on each side of the current one alive, so
            // neighbours are already loaded when swiping. The pager is added before the bar, so
            // the bar draws on top of it.
            pager = new ExtendedViewPager(this.Context) { OffscreenPageLimit = 1, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };

		    pager.SetBackgroundColor(Color.Black);

			pager.PageSelected += ImageChanged;
			AddView(pager);

			// The Context is cast to Activity to reach its LayoutInflater, so the gallery must be
			// created with an Activity context or the cast throws InvalidCastException.
			this.galleryNavigation = ((Activity)this.Context).LayoutInflater.Inflate(Resource.Layout.GalleryNavigation, null) as RelativeLayout;
			if (this.galleryNavigation != null)
			{
				this.leftNavigationButton = this.galleryNavigation.FindViewById<ImageView>(Resource.Id.leftNavigation);
				this.rightNavigationButton = this.galleryNavigation.FindViewById<ImageView>(Resource.Id.rightNavigation);

				leftNavigationButton.Click += this.NavigateLeftClick;
				rightNavigationButton.Click += this.NavigateRightClick;

				// The bar spans the full width, is 50 dp tall and is pinned to the parent's bottom
				// edge.
				var layoutParams =
					new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent,
					                                (int)ScreenHelper.ConvertDPIToPixels(50));
				layoutParams.AddRule(LayoutRules.AlignParentBottom);
				AddView(this.galleryNavigation, layoutParams);

                // The bar starts visible and is queued to fade out 3000 ms later on the UI thread.
                pager.PostDelayed(this.HideNavigationLayout, 3000);
			}
		}

        #endregion

		#region ImageGalleryClicked

		/// <summary>
		/// protected internal, so that ImageGalleryAdapter can attach it to each page's Click
		/// event.
		/// </summary>
		protected internal void ImageGalleryClicked(object sender, EventArgs e)
		{
			if (this.galleryNavigation.Visibility == ViewStates.Visible)
			{
				this.HideNavigationLayout();
			}
			else
			{
				this.ShowNavigationLayout();
			}
		}

        #endregion

        #region HideNavigationLayout

        private void HideNavigationLayout()
		{
			this.GalleryNaviAnimatedVisibilityChange(Resource.Animation.abc_fade_out, ViewStates.Gone);
		}

        #endregion

        #region ShowNavigationLayout

        private void ShowNavigationLayout()
		{
			this.GalleryNaviAnimatedVisibilityChange(Resource.Animation.abc_fade_in, ViewStates.Visible);
		}

        #endregion

        #region GalleryNaviAnimatedVisibilityChange

        private void GalleryNaviAnimatedVisibilityChange(int anim, ViewStates state)
        {
        // Does nothing when the bar is already in the target state, so repeated calls start no
        // extra animation and raise no event.
        if (this.galleryNavigation.Visibility != state)
			{
				Animation fadeAnim = AnimationUtils.LoadAnimation(Context, anim);
				// The event fires only when the fade ends. Gone maps to Hidden and any other state
				// to Visible.
				fadeAnim.AnimationEnd +=
					(param0, param1) => NavigationVisivilityChange(this,
					                                               new SystemUiVisibilityChangeEventArgs(state == ViewStates.Gone
						                                                                                     ? StatusBarVisibility.Hidden
						                                                                                     : StatusBarVisibility.Visible));
				this.galleryNavigation.StartAnimation(fadeAnim);
				// Visibility changes at once; the started animation still plays over the view.
				this.galleryNavigation.Visibility = state;
			}
        }

        #endregion

        #region NavigateRightClick

		private void NavigateRightClick(object sender, EventArgs e)
		{
			if (this.pager != null && this.images.Count >= this.SelectedIndex + 1)
			{
				// true animates the move, unlike the SelectedIndex setter.
				this.pager.SetCurrentItem(this.SelectedIndex + 1, true);
			}
		}

        #endregion

        #region NavigateLeftClick

		private void NavigateLeftClick(object sender, EventArgs e)
		{
			if (this.pager != null && this.images.Count >= this.SelectedIndex - 1)
			{
				this.pager.SetCurrentItem(this.SelectedIndex - 1, true);
			}
		}

        #endregion

        #region ImageChanged

		private void ImageChanged(object sender, ViewPager.PageSelectedEventArgs e)
		{
			if (this.images != null)
			{
				// With 5 images, position 4 hides the right arrow and position 0 hides the left
				// one. The right arrow is updated only while a list is set, but the left arrow
				// always is.
				this.rightNavigationButton.Visibility = e.Position == (this.images.Count - 1)
				                                        	? ViewStates.Invisible
				                                        	: ViewStates.Visible;
			}
			this.leftNavigationButton.Visibility = e.Position == 0 ? ViewStates.Invisible : ViewStates.Visible;
		}

        #endregion

		#endregion
	}

    #region ImageGalleryAdapter

	/// <summary>
	/// Supplies one page per URL in the gallery's list. Each page is the inflated ImageView layout
	/// with a TouchImageView added inside it. That layout is returned as the page's key object,
	/// which is why IsViewFromObject compares by identity and DestroyItem removes that same view.
	/// </summary>
	public class ImageGalleryAdapter : PagerAdapter
	{
		private Context context;
		private List<string> images;
        private ImageGallery imageGallery;

		public ImageGalleryAdapter(Context context, ImageGallery imageGallery, List<string> images)
		{
			this.context = context;
            this.imageGallery = imageGallery;
			this.images = images;
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var activity = context as Activity;
			// Without an Activity context there is no inflater, and null is returned for the page.
			if (activity == null)
				return null;

			var layout = activity.LayoutInflater.Inflate(Resource.Layout.ImageView, null) as RelativeLayout;
			var progress = layout.FindViewById(Resource.Id.activityIndicator);

            var touchImageView = new TouchImageView(context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
			touchImageView.SetBackgroundColor(Color.Transparent);
		    // While the image loads, the spinner shows and the image is hidden; any other state
		    // reverses this. A layout without activityIndicator leaves both visibilities
		    // unchanged.
		    touchImageView.ImageStateChanged += (s, e) =>
		    {
                if(progress == null)return;

                progress.Visibility = e.Value == ImageState.Loading ? ViewStates.Visible: ViewStates.Gone;
                touchImageView.Visibility = e.Value == ImageState.Loading ? ViewStates.Gone: ViewStates.Visible;
		    };
            touchImageView.SetZoom(GetPageWidth(position)/600);
            touchImageView.SetScaleType(ImageView.ScaleType.CenterInside);
            touchImageView.DefaultImagePath = "res:transparent";
			touchImageView.ImageUrl = this.images[position];
            // A tap on any page reaches the gallery, which toggles the arrow bar.
            touchImageView.Click += this.imageGallery.ImageGalleryClicked;

			layout.AddView(touchImageView);
			// The page must be added to the container before it is returned, as PagerAdapter
			// expects.
			container.AddView(layout);
			return layout;
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			return view == @object;
		}

		public override int Count
		{
			get { return this.images.Count; }
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			container.RemoveView((View)@object);
		}
	}

	#endregion
}
