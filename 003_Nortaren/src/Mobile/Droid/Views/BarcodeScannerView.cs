/*
 * Shows the barcode scanner page by inflating its bound layout. Unlike the other views, it sets no
 * header content and does not refresh the view model on start.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels;
using ZXing.Mobile;

namespace Nortaren.Mobile.Droid.Views
{
    public class BarcodeScannerView : BaseView<BarcodeScannerViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            return this.BindingInflate(Resource.Layout.BarcodeScannerPageView, null);
        }
    }
}
