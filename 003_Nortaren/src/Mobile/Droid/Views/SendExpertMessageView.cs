/*
 * Shows the screen for writing a message to an expert, with its own header layout, and turns the
 * view model's IsLoading flag into a modal progress dialog. The view model is refreshed through
 * UpdateData each time the fragment starts. The dialog field is the only state that creation and
 * the property handler share.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels.Experts;

namespace Nortaren.Mobile.Droid.Views
{
  public class SendExpertMessageView : BaseView<SendExpertMessageViewModel>
  {
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, null, savedInstanceState);
      SetHeaderContent(Resource.Layout.sendexpertmessage_header);
      // Removing the handler before adding it keeps a single subscription when the view is created
      // again on the same view model.
      ViewModel.PropertyChanged -= ViewModelPropertyChanged;
      ViewModel.PropertyChanged += ViewModelPropertyChanged;
      return this.BindingInflate(Resource.Layout.sendexpertmessage_content, null);
    }

    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsLoading")
      {
        if (this.ViewModel.IsLoading)
        {
          // A dialog is created only when none is held or the held one no longer reports
          // ShowsDialog, so repeated true notifications do not open extra dialogs.
          if (dialog == null || !dialog.ShowsDialog)
          {
            dialog = new ProgressDialog();
            dialog.Show(this.FragmentManager, null);
          }
        }
        else if (dialog != null)
        {
          dialog.Dismiss();
          dialog = null;
        }
      }
    }

    public override void OnStart()
    {
      base.OnStart();
      ViewModel.UpdateData();
    }

    private ProgressDialog dialog;
  }
}
