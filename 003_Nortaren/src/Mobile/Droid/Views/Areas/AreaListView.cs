/*
 * Lists areas in an MvxListView bound to AreasListPageViewModel and refreshes the view model's
 * data on each start. The list gets an MvxAdapter built from the hosting activity's binding
 * context rather than one created by the layout.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Nortaren.ViewModels.Areas;
using Nortaren.Mobile.Droid.Controls;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;


namespace Nortaren.Mobile.Droid.Views.Areas
{
    /// <summary>
    /// With these configuration changes declared, rotation and keyboard toggles are passed to the
    /// activity instead of recreating it.
    /// </summary>
    [Activity(Theme = "@style/design", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class AreaListView : BaseView<AreasListPageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(Resource.Layout.Header_AreasList);

            var view = this.BindingInflate(Resource.Layout.AreaListPageView, null);
            var areaList = view.FindViewById<MvxListView>(Resource.Id.AreaListPage_AreasListView);

            // The cast throws InvalidCastException if the activity's binding context does not
            // implement IMvxAndroidBindingContext.
            areaList.Adapter = new MvxAdapter(activity, (IMvxAndroidBindingContext)activity.BindingContext);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
