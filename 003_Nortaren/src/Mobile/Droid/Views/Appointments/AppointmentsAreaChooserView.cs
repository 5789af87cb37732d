/*
 * Shows the appointment area chooser. The layout is inflated with bindings to
 * AppointmentsAreaChooserViewModel, and UpdateData is called each time the view starts, so the
 * data is refreshed on every return to the screen rather than only on creation.
 */
using System.Web;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels.Appointments;

namespace Nortaren.Mobile.Droid.Views.Appointments
{
    public class AppointmentsAreaChooserView : BaseView<AppointmentsAreaChooserViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            SetHeaderContent(-1);

            return this.BindingInflate(Resource.Layout.AppointmentsAreaChooserView, null);
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
