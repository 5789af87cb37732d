/*
 * Shows the expert list with a search field in the body. Pressing Done, Next or Search on the
 * keyboard closes it and raises a SearchText change on the ViewModel. Scrolling the list hides the
 * soft keyboard once whenever isSearchingFlag is set.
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
	public class ExpertsListView : BaseView<ExpertListPageViewModel>
	{
		/// <summary>
		/// When true, the next scroll event hides the soft keyboard and clears the flag, so the
		/// keyboard is hidden once each time the flag is set.
		/// </summary>
		private bool isSearchingFlag;

		private EditText searchEditText;
		private ListView infoListView;

		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{											
			base.OnCreateView (inflater, null, savedInstanceState);

			SetHeaderContent (Resource.Layout.ExpertsPageHeaderView);

			var view = this.BindingInflate(Resource.Layout.ExpertsListView, null);

			// Here the search field sits in the body layout, not in the header.
			searchEditText = view.FindViewById<EditText> (Resource.Id.SearchText);
			searchEditText.EditorAction += HandleTextEditorAction;
			searchEditText.Hint = ViewLocalizationStrings.Instance.SearchPlaceholder;

			infoListView = view.FindViewById<ListView> (Resource.Id.listView);
			infoListView.ScrollStateChanged += (s, e) => {

				if (isSearchingFlag)
				{
					var inputManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService ("input_method");
					// The keyboard is hidden using the window token of the currently focused view,
					// through the "input_method" system service.
					inputManager.HideSoftInputFromWindow (activity.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);

					isSearchingFlag = false;
				}
			};

			return view;
		}

		#endregion
		public override void OnStart()
		{
			base.OnStart ();
			this.ViewModel.UpdateData ();
		}

		/// <summary>
		/// Only Done, Next and Search are handled here; for any other action Handled stays false,
		/// so the editor's default handling runs.
		/// </summary>
		private void HandleTextEditorAction (object sender, TextView.EditorActionEventArgs e) 
		{
			if (e.ActionId == Android.Views.InputMethods.ImeAction.Done || e.ActionId == Android.Views.InputMethods.ImeAction.Next
				|| e.ActionId == Android.Views.InputMethods.ImeAction.Search)
			{
				this.activity.CloseKeyboard ();
				// The change is raised without setting a new value, so listeners on SearchText run
				// again with the text the binding already holds.
				ViewModel.RaisePropertyChanged (() => ViewModel.SearchText);

				e.Handled = true;
				return;
			}

			e.Handled = false;
		}
	}
}
