/*
 * Shows a question-input screen with its own header layout and turns the view model's
 * LoadingViewIsVisible flag into a modal progress dialog. The view model is refreshed through
 * UpdateData each time the fragment starts. The dialog field is the only state that creation and
 * the property handler share.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
  public class AskQuestionView : BaseView<AskQuestionViewModel>
  {
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, null, savedInstanceState);
      SetHeaderContent(Resource.Layout.input_question_header);
      // Removing the handler before adding it keeps a single subscription when OnCreateView runs
      // again on the same view model, so one change never opens two dialogs.
      ViewModel.PropertyChanged -= ViewModelPropertyChanged;
      ViewModel.PropertyChanged += ViewModelPropertyChanged;
      return this.BindingInflate(Resource.Layout.input_question_content, null);
    }

    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "LoadingViewIsVisible")
      {
        if (this.ViewModel.LoadingViewIsVisible)
        {
          // A new dialog is created only when none is held or the held one no longer reports
          // ShowsDialog, so repeated true notifications do not stack dialogs.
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
