/*
 * Shows an in-app web page with back and forward arrows and a header that opens the page outside
 * the app. OnCreateView finds the web view and the arrow images, then subscribes to page-finished
 * and to the arrow clicks. After each finished page, LocalWebViewUpdated reads CanGoBack and
 * CanGoForward and recolors the arrows, so only a move the history allows is tinted. The arrow
 * handlers check those same flags before moving.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;
using System;
using Android.Net;

namespace Nortaren.Mobile.Droid.Views.Catalog
{
	public class LocalWebBrowserPage : BaseView<LocalWebBrowserViewModel>
	{
		/// <summary>
		/// Set in OnCreateView; the arrow handlers, the header click and the page-finished handler
		/// all read it afterwards.
		/// </summary>
		private LocalWebView localWebView;
		private ImageView leftArrow, rightArrow;


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The base call gets a null container; the layout inflated below becomes the
			// fragment's view.
			base.OnCreateView(inflater, null, savedInstanceState);

			SetHeaderContent(Resource.Layout.LocalWebBrowserHeader);

			View view = this.BindingInflate(Resource.Layout.LocalWebBrowser, null);

			localWebView = view.FindViewById<LocalWebView>(Resource.Id.localWebView);

			leftArrow = view.FindViewById<ImageView>(Resource.Id.leftArrow);

			rightArrow = view.FindViewById<ImageView>(Resource.Id.rightArrow);

			localWebView.PageFinished += LocalWebViewUpdated;
			leftArrow.Click += LeftArrowClick;
			rightArrow.Click += RightArrowClick;

			//Event care ci permite deschiderea site-ului in afara aplicatiei, prin apasare pe titlu
			this.headerView.Click += (param0, param1) =>
				{
					// OriginalUrl is tried first, and Url is the fallback when it is null.
					this.activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(localWebView.OriginalUrl ?? localWebView.Url)));
				};


			// No page has loaded yet, so both arrows start in the inactive color until the first
			// PageFinished.
			this.SetArrowsColor(false, false);

			return view;
		}



		/// <summary>
		/// Goes forward one history entry and does nothing when there is none. The arrow color is
		/// not changed here; it updates when the page finishes loading.
		/// </summary>
		private void RightArrowClick(object sender, EventArgs e)
		{
			if (!localWebView.CanGoForward)
				return;

			localWebView.GoForward();
		}

		private void LeftArrowClick(object sender, EventArgs e)
		{

			if (!localWebView.CanGoBack)
				return;

			localWebView.GoBack();
		}

		/// <summary>
		/// Multiply tints the arrow images: the accent color when a move is possible, a fixed
		/// inactive color otherwise. Returns early if it is called before OnCreateView has found
		/// the arrows.
		/// </summary>
		private void SetArrowsColor(bool leftActive, bool rightActive)
		{
			if (leftArrow == null || rightArrow == null)
				return;

			this.leftArrow.SetColorFilter(leftActive ? Color.ParseColor(BaseViewModel.StaticAccentColor) : Color.ParseColor("#b2b2b2"), PorterDuff.Mode.Multiply);
			this.rightArrow.SetColorFilter(rightActive ? Color.ParseColor(BaseViewModel.StaticAccentColor) : Color.ParseColor("#b2b2b2"), PorterDuff.Mode.Multiply);
		}

		private void LocalWebViewUpdated(object sender, EventArgs e)
		{
			this.SetArrowsColor(localWebView.CanGoBack, localWebView.CanGoForward);
		}
	}
}
