/*
 * Shows a scheme rendered as HTML in a WebView wrapped by WebBrowserWrapper, with zoom behaviour
 * taken from the view model's CanZoom. A details button is tinted with the conference accent
 * colour. The wrapper is created in OnCreateView and then loaded in OnStart, so OnStart depends on
 * creation having run first. Tapping the button asks the view model to open the selected element.
 */
using System;

using Android.OS;
using Android.Webkit;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels.Scheme;

namespace Nortaren.Mobile.Droid.Views
{
  public class SchemeView : BaseView<SchemeViewModel>
  {
    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, null, savedInstanceState);
      SetHeaderContent(-1);
      var view = this.BindingInflate(Resource.Layout.scheme_view, null);
      var webView = view.FindViewById<Android.Webkit.WebView>(Resource.Id.schemeViewWebView);
      webBrowserWrapper = new WebBrowserWrapper(webView, ViewModel);
      webView.Settings.BuiltInZoomControls = ViewModel.CanZoom;
      // API level 11 is the first where DisplayZoomControls can be set. Below that level the
      // WebView is hidden and a localized warning is shown in its place, though the settings that
      // follow are still applied.
      if ((int)Build.VERSION.SdkInt >= 11)
      {
        webView.Settings.DisplayZoomControls = false;
      }
      else
      {
        webView.Visibility = Android.Views.ViewStates.Gone;
        var notAvailableLayout = view.FindViewById<LinearLayout>(Resource.Id.schemeview_androidWarning);
        notAvailableLayout.Visibility = Android.Views.ViewStates.Visible;
        var warningText = view.FindViewById<TextView>(Resource.Id.schemeview_androidWarningText);
        warningText.Text = ViewLocalizationStrings.Instance.Android2UnsupportedFuture;
      }

      // These three settings follow CanZoom together: with zoom on, the page is laid out on a wide
      // viewport and first shown fitted to the screen.
      webView.Settings.SetSupportZoom(ViewModel.CanZoom);
      webView.Settings.LoadWithOverviewMode = ViewModel.CanZoom;
      webView.Settings.UseWideViewPort = ViewModel.CanZoom;
      webView.ScrollBarStyle = Android.Views.ScrollbarStyles.OutsideOverlay;
      webView.ScrollbarFadingEnabled = true;

      var buttonLayout = view.FindViewById<RelativeLayout>(Resource.Id.schemeView_detailsViewButton);
      var color = ViewModel.ConferenceAccentColor;
      // An alpha of 0xC0 (192 of 255) makes the accent background about 75% opaque.
      color.A = 0xC0;
      buttonLayout.SetBackgroundColor(color);
      buttonLayout.Click += DetailsViewClick;

      return view;
    }

    public override void OnStart()
    {
      base.OnStart();
      webBrowserWrapper.LoadTemplate(activity, ViewModel.VectorSchemeHtml);
      // Passes the selected element's ID, or null when nothing is selected, so the wrapper can go
      // to that element once the page finishes loading.
      webBrowserWrapper.GoToSchemeElementOnLoadFinished(ViewModel.SelectedElement != null ? (long?)ViewModel.SelectedElement.ID : null);
    }

    private void DetailsViewClick(object sender, EventArgs e)
    {
      ViewModel.OpenElement();
    }

    private WebBrowserWrapper webBrowserWrapper;
  }
}
