/*
 * Shows participants sorted by compatibility, under a header whose search icon is tinted with the
 * accent color. While the list scrolls, the cacher helper is told so. When scrolling stops, every
 * item re-raises ExpertsPhoto so the bound photos refresh. OnStart reloads the data each time the
 * view starts.
 */
using System;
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
using Android.Graphics.Drawables;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Views
{
	public class CompatibilitiesListView : BaseView<CompatibilitiesListPageViewModel>
	{
		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{											
			base.OnCreateView (inflater, null, savedInstanceState);

			SetHeaderContent (Resource.Layout.ProfilePageMatchingPointsHeaderView);

			var view = this.BindingInflate(Resource.Layout.CompatibilitiesListView, null);

			ImageView searchButton = headerView.FindViewById<ImageView> (Resource.Id.SearchButton);
			searchButton.Click += SearchButton_Click;
			var searchIcon = Resources.GetDrawable (Resource.Drawable.header_icon_search);
			if (searchIcon != null)
			{
				// Multiply mode multiplies each icon pixel by the accent color, so white areas
				// take the accent and transparent areas stay transparent.
				searchIcon.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);

				searchButton.SetImageDrawable(searchIcon);
			}

			ICacherListHelper cacherHelper;
			Mvx.TryResolve<ICacherListHelper>(out cacherHelper);

			var listView = view.FindViewById<ListView> (Resource.Id.listView);
			listView.ScrollStateChanged += (s, e) => {
				// IsScrolling is true for both touch scrolling and flinging, and turns false only
				// once the list is idle.
				cacherHelper.IsScrolling = e.ScrollState != ScrollState.Idle;

				if (e.ScrollState == ScrollState.Idle)
				{
					// Raising ExpertsPhoto on idle makes every item's photo binding run again now
					// that scrolling has stopped.
					foreach (var item in this.ViewModel.SelectedParticipatsSortedByCompatibility.Items)
					{
						item.RaisePropertyChanged(()=> item.ExpertsPhoto);
					}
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
		private void SearchButton_Click (object sender, EventArgs e)
		{
		}
	}
}
