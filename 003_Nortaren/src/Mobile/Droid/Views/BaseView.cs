using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
	/// <summary>
	/// A page of the app, shown by FragmentContainer (or as a tab of TabsHolderView). Its view model comes
	/// from ViewModelRequest unless one was set. A page sets the container's header with SetHeaderContent;
	/// IsMenuHidden and IsHeaderHidden hide the container's menu and action bar while the page is shown.
	/// </summary>
	public class BaseView : MvxFragment
	{
		protected FragmentContainer activity;
		protected View headerView;

		public bool IsMenuHidden { get; set; }

		public bool IsHeaderHidden { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			activity = (FragmentContainer)Activity;
			var view = base.OnCreateView(inflater, container, savedInstanceState);
			// A tab keeps the header and menu state of the page that holds it.
			if (ParentFragment == null)
			{
				activity.SetHeaderTabsControl(null);
				activity.SetMenuHidden(IsMenuHidden);
				activity.SetActionBarHidden(IsHeaderHidden);
			}
			return view;
		}

		/// <summary>
		/// Shows the layout, bound to the view model, as the container's header; -1 leaves the header empty.
		/// </summary>
		protected void SetHeaderContent(int layoutResId)
		{
			headerView = layoutResId == -1 ? null : this.BindingInflate(layoutResId, null);
			activity.SetHeaderContent(headerView);
		}

		protected void SetHeaderTabsContent(int layoutResId)
		{
			activity.SetHeaderTabsControl(this.BindingInflate(layoutResId, null));
		}
	}

	public class BaseView<TViewModel> : BaseView
		where TViewModel : class, IMvxViewModel
	{
		public new TViewModel ViewModel
		{
			get { return (TViewModel)base.ViewModel; }
			set { base.ViewModel = value; }
		}
	}
}
