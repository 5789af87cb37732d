/*
 * Shows the settings screen with its own header layout and displays a progress dialog while the
 * view model reports IsLoading.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
  public class SettingPageView : BaseView<SettingsPageViewModel>
  {
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, null, savedInstanceState);
      SetHeaderContent(Resource.Layout.setting_header);
      // Removing the handler before adding it prevents a duplicate subscription when OnCreateView
      // runs again.
      ViewModel.PropertyChanged -= ViewModelPropertyChanged;
      ViewModel.PropertyChanged += ViewModelPropertyChanged;
      return this.BindingInflate(Resource.Layout.setting_content, null);
    }

    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsLoading")
      {
        if (this.ViewModel.IsLoading)
        {
          // The soft keyboard is closed before the modal dialog covers the screen. A new dialog is
          // created for each true IsLoading notification.
          activity.CloseKeyboard();
          progressDialog = new ProgressDialog();
          progressDialog.Show(this.FragmentManager, null);
        }
        else if (progressDialog != null)
        {
          progressDialog.Dismiss();
        }
      }
    }

    private ProgressDialog progressDialog;
  }
}
