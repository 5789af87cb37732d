/*
 * Fragment screen for a news profile; it reuses the news list header layout with its own body
 * layout and reloads the view model's data every time the fragment starts.
 */
using Android.Views;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.ViewModels.News;

namespace Nortaren.Mobile.Droid.Views
{
    public class NewsProfilePage : BaseView<NewsProfilePageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(Resource.Layout.news_list_header);

            return this.BindingInflate(Resource.Layout.news_profile_view, null);
        }

        public NewsProfilePage() { }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
