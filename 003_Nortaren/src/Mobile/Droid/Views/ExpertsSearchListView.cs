/*
 * Shows the expert list with its search field in the header, and opens the soft keyboard on that
 * field as soon as the view is laid out. isSearchingFlag is set at that moment, so the first
 * scroll of the list hides the keyboard again.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Text;
using Android.Text.Method;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.ListView;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore.Droid.Views;
using Nortaren.Link;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Files;
using Cirrious.CrossCore;
using Nortaren.Helpers;
using Nortaren.ViewModels.Experts;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Views
{
	public class ExpertsSearchListView : BaseView<ExpertSearchListPageViewModel>
	{
		private bool isSearchingFlag;

		private EditText searchEditText;
		private ListView infoListView;
		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{											
			base.OnCreateView (inflater, null, savedInstanceState);

			SetHeaderContent (Resource.Layout.ExpertsSearchListPageHeaderView);

			// The list body reuses the ExpertsListView layout.
			var view = this.BindingInflate(Resource.Layout.ExpertsListView, null);

			// Unlike in ExpertsListView, the field is found in the header view rather than in the
			// list layout.
			searchEditText = headerView.FindViewById<EditText> (Resource.Id.SearchText);

			infoListView = view.FindViewById<ListView> (Resource.Id.listView);
			infoListView.ScrollStateChanged += (s, e) => {

				if (isSearchingFlag)
				{
					var inputManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService ("input_method");
					inputManager.HideSoftInputFromWindow (activity.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);

					isSearchingFlag = false;
				}
			};

			// Posting delays focusing and showing the keyboard until the view is attached and laid
			// out; before that, the view has no window for the keyboard to attach to.
			view.Post (() => 
				{
					searchEditText.RequestFocus ();

					var inputManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService ("input_method");
					// Implicit marks the request as not made directly by the user, and in that
					// case the system may decline to show the keyboard.
					inputManager.ShowSoftInput (searchEditText, Android.Views.InputMethods.ShowFlags.Implicit);

					isSearchingFlag = true;
				});

			return view;
		}

		#endregion
		public override void OnStart()
		{
			base.OnStart ();
			this.ViewModel.UpdateData ();
		}
	}
}
