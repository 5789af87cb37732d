/*
 * Fragment screen for the news list that runs the refresh command on every start and mirrors the
 * view model's IsRefreshing flag with a ProgressDialog, which is created when refreshing turns on
 * and dismissed when it turns off.
 */
using System.ComponentModel;

using Android.Views;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.News;

namespace Nortaren.Mobile.Droid.Views
{
    public class NewsListView : BaseView<NewsListPageViewModel>
    {
        private ProgressDialog progressDialog;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(Resource.Layout.news_list_header);

            // Removing before adding leaves one handler attached even when OnCreateView runs again
            // for the same view model.
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            ViewModel.PropertyChanged += ViewModelPropertyChanged;

            return this.BindingInflate(Resource.Layout.news_list_view, null);
        }

        public NewsListView() { }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.RefreshNewsCommand.Execute(null);
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRefreshing")
            {
                if (ViewModel.IsRefreshing)
                {
                    // If a dialog is still showing, a repeated true notification must not stack a
                    // second dialog on top of it.
                    if (progressDialog != null && progressDialog.ShowsDialog)
                    {
                        return;
                    }

                    progressDialog = new ProgressDialog();
                    progressDialog.Show(FragmentManager, null);
                    return;
                }

                // Clearing the field lets the next refresh create a new dialog.
                if (progressDialog != null)
                {
                    progressDialog.Dismiss();
                    progressDialog = null;
                }
            }
        }
    }
}
