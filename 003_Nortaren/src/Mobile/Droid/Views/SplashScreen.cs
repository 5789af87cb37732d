/*
 * Launcher activity that shows the loading page layout while the MvvmCross splash base starts the
 * app. NoHistory keeps it off the back stack.
 */
using System;

using Android.App;
using Android.OS;
using Cirrious.MvvmCross.Droid.Views;

namespace Nortaren.Mobile.Droid.Views
{
  [Activity(
    MainLauncher = true
    , Icon = "@drawable/icon"
    , Theme = "@style/design"
    , NoHistory = true)]
  public class SplashScreen : MvxSplashScreenActivity
  {
    public SplashScreen()
      : base (Resource.Layout.loading_page_view)
    {
    }

    protected override void OnDestroy()
    {
      // Drawables under the content view are released and a collection is forced before the base
      // teardown runs.
      ScreenHelper.UnbindDrawables(FindViewById(Resource.Id.loadingpagera_content));
      GC.Collect();
      base.OnDestroy();
    }
  }
}
