/*
 * Runs the PIN sign-in screen with no header and no menu. Pressing the keyboard's Done action in
 * the PIN field executes DoAuthentication. The view watches the view model's IsLoading flag: when
 * it turns true, the keyboard is closed and a progress dialog is shown; when it turns false, that
 * dialog is dismissed. The dialog reference is the only state shared between these steps.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;
using System.ComponentModel;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Nortaren.Mobile.Droid.Views
{
    public class AuthenticationPageView : BaseView<AuthenticationViewModel>
    {
        private ProgressDialog progressDialog;

        /// <summary>
        /// These flags are set in the constructor, before OnCreateView runs.
        /// </summary>
        public AuthenticationPageView()
        {
            IsHeaderHidden = true;
            IsMenuHidden = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater,null, savedInstanceState);

            SetHeaderContent(-1);

            var view = this.BindingInflate(Resource.Layout.AuthentificationPageView, null);

            var button = view.FindViewById<ButtonRelativeLayout>(Resource.Id.ButtonEnter);
            var buttonSettings = view.FindViewById<ButtonRelativeLayout>(Resource.Id.ButtonSettings);
            // The enter button's color is set in code from the color resource.
            button.Color = Resources.GetColor(Resource.Color.AccentVELDATIXSite);
            

            var enterTextView = view.FindViewById<TextView>(Resource.Id.PinEditText);            
            enterTextView.EditorAction += HandleTextEditorAction;
            // Unsubscribing first means a repeated OnCreateView on the same view model still
            // leaves a single handler.
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            ViewModel.PropertyChanged += ViewModelPropertyChanged;

            return view;
        }


        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLoading")
            {
                if (ViewModel.IsLoading)
                {
                    activity.CloseKeyboard();
                    // A new dialog is created on each loading start. The field keeps only the
                    // latest one, and that is the one dismissed below.
                    progressDialog = new ProgressDialog();
                    progressDialog.Show(FragmentManager, null);
                    return;
                }

                if (progressDialog != null)
                {
                    progressDialog.Dismiss();
                }
            }    
        }

        private void HandleTextEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if(e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                // The command is executed with a null parameter. Marking the event handled
                // consumes the Done action.
                ViewModel.DoAuthentication.Execute(null);
                e.Handled = true;
            }
            else
            {
                // Other IME actions stay unhandled, so the platform's default behavior still
                // applies.
                e.Handled = false;
            }
        }


    }
}
