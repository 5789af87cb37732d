/*
 * Shows an info page in a CachedWebView with JavaScript on. The zoom, overview and wide-viewport
 * settings are all turned on or all turned off, depending on the view model's CanZoom.
 */
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
	public class InfoPage : BaseView<InfoPagesViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, null, savedInstanceState);

			SetHeaderContent(Resource.Layout.LocalWebBrowserHeader);

			View view = this.BindingInflate(Resource.Layout.InfoPagesView, null);


			// The activity is stored in a static member of CachedWebView, so it is shared with
			// every CachedWebView instance.
			CachedWebView.CurrentActivity = Activity;

			var webViewInfo = view.FindViewById<CachedWebView>(Resource.Id.infoPageWebView);
			webViewInfo.Settings.JavaScriptEnabled = true;


			if (ViewModel.CanZoom)
			{
				webViewInfo.Settings.BuiltInZoomControls = true;
				webViewInfo.Settings.SetSupportZoom(true);
				webViewInfo.Settings.LoadWithOverviewMode = true;
				webViewInfo.Settings.UseWideViewPort = true;
			}
			else
			{
				// All four settings are set explicitly in this branch too, so whatever the
				// settings held before is overwritten.
				webViewInfo.Settings.BuiltInZoomControls = false;
				webViewInfo.Settings.SetSupportZoom(false);
				webViewInfo.Settings.LoadWithOverviewMode = false;
				webViewInfo.Settings.UseWideViewPort = false;
			}

			//For removing the overscroll
			webViewInfo.OverScrollMode = OverScrollMode.Never;

			//Sroll bar setting....
			webViewInfo.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
			// Scrollbars fade out when scrolling stops instead of staying visible.
			webViewInfo.ScrollbarFadingEnabled = true;

			//To set a transparent background
			webViewInfo.SetBackgroundColor(global::Android.Graphics.Color.ParseColor("#00000000"));

			return view;
		}


	}
}
