/*
 * Shows an expert's profile under a header with favourites and matching-points buttons, each drawn
 * with an icon tinted in the accent color. On each start, the ViewModel gets the current Activity
 * as its Context before its data is reloaded.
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
using Android.Graphics.Drawables;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.ListView;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Plugins.DownloadCache;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore.Droid.Views;
using Nortaren.ViewModels.Files;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Views
{
	public class ExpertProfileListView : BaseView<ExpertProfilePageViewModel>
	{	
		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, null, savedInstanceState);

			SetHeaderContent (Resource.Layout.ExpertPageViewPageHeader);

			var view = this.BindingInflate(Resource.Layout.ExpertProfileListView, null);

			// The buttons are looked up in the header view, so these lookups come after
			// SetHeaderContent.
			ImageView favouritesButton = headerView.FindViewById<ImageView> (Resource.Id.ExpertProfileAddToFavourites);
			var starIcon = Resources.GetDrawable (Resource.Drawable.symbol_star);
			// Only a drawable that loads gets tinted and set; otherwise the button keeps the image
			// from its layout.
			if (starIcon != null)
			{
				starIcon.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);

				favouritesButton.SetImageDrawable(starIcon);
			}

			ImageView matchingPointsButton = headerView.FindViewById<ImageView> (Resource.Id.ProfilePageMatchingPointsButton);
			var percentIcon = Resources.GetDrawable (Resource.Drawable.symbol_percent);
			if (percentIcon != null)
			{
				percentIcon.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);

				matchingPointsButton.SetImageDrawable(percentIcon);
			}
			return view;
		}

		#endregion
		public override void OnStart()
		{
			base.OnStart ();
			// Context is set before UpdateData so it is already in place for the refresh. It is
			// reassigned on every start, so it follows the Activity that currently hosts the view.
			ViewModel.Context = this.Activity;
			ViewModel.UpdateData ();
		}
	}
}
