/*
 * Shows area content in a CachedWebView set up for zoomable, page-fitting display. The web view's
 * settings are applied once when the view is created. On each start, the current activity is
 * stored in the static CachedWebView.CurrentActivity before the view model's UpdateData is called.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Areas;

namespace Nortaren.Mobile.Droid.Views
{
    public class AreaProfileSchemeView : BaseView<AreaDisplayHtmlPageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(-1);

            var view = this.BindingInflate(Resource.Layout.ScheduleView, null);

            var webView = view.FindViewById<CachedWebView>(Resource.Id.AreaScheduleWebView);

            // LoadWithOverviewMode together with UseWideViewPort zooms the page out to fit the
            // screen width, and the zoom settings let the user zoom back in.
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);            
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = true;


            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // CurrentActivity is static, so the activity of the most recently started view is the
            // one in use.
            CachedWebView.CurrentActivity = this.Activity;
            ViewModel.UpdateData();
        }
    }
}
