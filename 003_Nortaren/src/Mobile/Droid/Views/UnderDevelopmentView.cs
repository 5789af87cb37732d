/*
 * Fragment for UnderDevelopmentViewModel that only runs the base setup and binding-inflates
 * UnderDevelopmentViewLayout. The container is passed as null to both calls, so the inflated root
 * is not given layout parameters from a parent.
 */
using Cirrious.MvvmCross.Binding.Droid.Views;
using Nortaren.ViewModels;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.App;

namespace Nortaren.Mobile.Droid.Views
{
    class UnderDevelopmentView : BaseView<UnderDevelopmentViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.UnderDevelopmentViewLayout, null);

            return view;
        }

    }
}
