/*
 * Shows the notes digest layout under its own header and refreshes the view model's data each time
 * the fragment starts.
 */
using Android.Support.V4.View;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Notes;
using Android.OS;
using Android.Views;
using Android.App;

namespace Nortaren.Mobile.Droid.Views
{
    public class NotesDigestView : BaseView<NotesDigestViewModel>
    {

        #region Public Methods

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            this.SetHeaderContent(Resource.Layout.NotesDigestHeader);

            View view = this.BindingInflate(Resource.Layout.NotesDigest, null);

            return view;
        }

        public override void OnStart()
        {
            // Calling UpdateData after base.OnStart means the digest is reloaded each time the
            // page comes back into view.
            base.OnStart();
            this.ViewModel.UpdateData();
        }
        #endregion

    }
}
