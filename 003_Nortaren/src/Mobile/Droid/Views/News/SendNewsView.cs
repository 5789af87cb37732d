/*
 * Fragment screen for SendNewsViewModel that builds a header and a data-bound body from layouts,
 * then asks the view model to reload its data on every start.
 */
using Android.Views;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.ViewModels.News;

namespace Nortaren.Mobile.Droid.Views.News
{
    public class SendNewsView : BaseView<SendNewsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(Resource.Layout.send_news_header);

            return this.BindingInflate(Resource.Layout.send_news_view, null);
        }
        public SendNewsView() { }
        public override void OnStart()
        {
            // The reload runs on each start, not only on first creation, so returning to the
            // screen refreshes it.
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
