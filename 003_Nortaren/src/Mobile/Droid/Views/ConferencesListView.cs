/*
 * Shows the conference list under its own header layout with IsMenuHidden set, and reloads the
 * ViewModel data each time the view starts.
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
using Nortaren.ViewModels.Conferences;

namespace Nortaren.Mobile.Droid.Views
{
	public class ConferencesListView : BaseView<ConferenceListViewModel>
	{
		public ConferencesListView()
		{
			// The flag is set in the constructor, so it is in place before any BaseView lifecycle
			// method runs.
			this.IsMenuHidden = true;
		}

		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{			
			base.OnCreateView (inflater, null, savedInstanceState);

			SetHeaderContent (Resource.Layout.ConferenceListPageViewHeader);

			var view = this.BindingInflate(Resource.Layout.ConferencesListView, null);
				
			return view;
		}

		#endregion
		public override void OnStart()
		{
			base.OnStart ();
			// This runs after base.OnStart, so the data is refreshed every time the view becomes
			// visible, not only when it is first created.
			this.ViewModel.UpdateData ();
		}
	}
}
