/*
 * Edits a single note in a scrollable text box. OnStart refreshes the view model and then opens
 * the soft keyboard for the box.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Notes;

namespace Nortaren.Mobile.Droid.Views
{
	public class NotePage : BaseView<NoteViewModel>
	{
		EditTextPlus noteEditText;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, null, savedInstanceState);

			this.SetHeaderContent(Resource.Layout.NoteHeader);

			View view = this.BindingInflate(Resource.Layout.NotePage, null);

			noteEditText = view.FindViewById<EditTextPlus>(Resource.Id.noteEditText);
			// The scroller, the vertical scrollbar and ScrollingMovementMethod let long text
			// scroll inside the box.
			noteEditText.SetScroller(new Android.Widget.Scroller(this.activity));
			noteEditText.VerticalScrollBarEnabled = true;
			noteEditText.MovementMethod = new Android.Text.Method.ScrollingMovementMethod();

			return view;
		}

		public override void OnStart()
		{
			base.OnStart();
			this.ViewModel.UpdateData();

			// Post defers the keyboard request until the view has been processed on the UI thread,
			// so ShowSoftInput acts on a view that is attached.
			if (noteEditText != null)
				noteEditText.Post(() =>
				{
					InputMethodManager inputManager = (InputMethodManager)this.activity.GetSystemService(Android.Content.Context.InputMethodService);
					inputManager.ShowSoftInput(noteEditText, ShowFlags.Implicit);
				});
		}

	}
}
