/*
 * Shows one catalog item's profile, with its own header layout. The view is bound to
 * CatalogItemProfilePageViewModel, and UpdateData is called on every start, so the item is
 * reloaded each time the view comes back into view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels.Catalog;

namespace Nortaren.Mobile.Droid.Views.Catalog
{
    public class CatalogProfilePage : BaseView<CatalogItemProfilePageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(Resource.Layout.Header_CatalogItemProfileHeaderView);

            return this.BindingInflate(Resource.Layout.CatalogItemProfileView, null);
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
