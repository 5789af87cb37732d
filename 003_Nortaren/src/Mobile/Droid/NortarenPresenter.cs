/*
 * Routes MvvmCross navigation. A view model whose registered view is a support Fragment is shown
 * inside the FragmentContainer activity, and every other view goes to the default Android
 * presenter. AnalyticsTracker also reads the public FragmentContainer property as its context.
 * Closing a view model is turned into a back press on that container.
 */
using System;
using Android.Content;
using Android.Support.V4.App;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid
{
	public class NortarenPresenter : MvxAndroidViewPresenter
	{
		public FragmentContainer FragmentContainer { get; set; }

		public override void Show (MvxViewModelRequest request)
		{	
			// Only the exact string "True" turns this on, so "true" or a missing key leaves it
			// false.
			bool clearBackstack = request.PresentationValues != null && 
				request.PresentationValues.ContainsKey("ClearBackstack") && request.PresentationValues["ClearBackstack"] == bool.TrueString;
			IMvxViewsContainer viewsContainer = Mvx.Resolve<IMvxViewsContainer>();
			Type viewType = viewsContainer.GetViewType(request.ViewModelType);
			if (viewType.IsSubclassOf(typeof(Fragment)))
			{				
				// Fragment transactions are not allowed on a finishing activity or after its state
				// is saved. In those cases, and when there is no container, the container activity
				// is started instead. ReorderToFront brings a running instance forward rather than
				// stacking a new one.
				if (FragmentContainer == null || FragmentContainer.IsFinishing || FragmentContainer.IsAfterSaveInstanceState)
				{					
					var fragmentManagerIntent = new Intent(Activity, typeof(FragmentContainer));
					fragmentManagerIntent.AddFlags(ActivityFlags.ReorderToFront);
					// The fragment type, view model type and request are handed over through these
					// members before the activity starts. ClearBackstack is not passed on this
					// path.
					FragmentContainer.StartFragmentType = viewType;
					FragmentContainer.StartFragmentViewModelType = request.ViewModelType;
					FragmentContainer.StartFragmentViewModelRequest = request;
					Activity.StartActivity(fragmentManagerIntent);
				}
				else
				{										
					FragmentContainer.Show(viewType, request.ViewModelType, request, clearBackstack);
				}
			}
			else
			{
				base.Show(request);
			}
		}			

		/// <summary>
		/// The view model argument is not used. Closing hides the keyboard and simulates a back
		/// press, so it removes whatever is on top of the container.
		/// </summary>
		public override void Close (IMvxViewModel viewModel)
		{
			if (FragmentContainer != null && !FragmentContainer.IsFinishing) {				
				FragmentContainer.CloseKeyboard ();
				FragmentContainer.OnBackPressed ();
			}
		}
	}
}
