/*
 * Shows the profile of a single area, bound to AreaProfilePageViewModel. The activity is stored in
 * the static CachedWebView.CurrentActivity when the view is created, before the layout is
 * inflated, and UpdateData is called each time the view starts.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Areas;

namespace Nortaren.Mobile.Droid.Views.Areas
{
    [Activity(Theme = "@style/design", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class AreaProfilePageView : BaseView<AreaProfilePageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(Resource.Layout.Header_AreaProfilePageView);

            // This assignment happens before BindingInflate, so the static value is already set
            // while the layout is being built.
            CachedWebView.CurrentActivity = this.Activity;

            return this.BindingInflate(Resource.Layout.AreaProfileView, null);
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
