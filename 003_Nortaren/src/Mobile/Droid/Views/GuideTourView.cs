/*
 * Shows a swipeable welcome tour of images with a page indicator and a next button. The view
 * model's image file names are mapped to drawable resource ids and given to the pager adapter. The
 * indicator follows the pager and hides the next button on the last page. The view model's OnNext
 * event advances the pager by one page with animation, and OnStart refreshes the view model's
 * data.
 */
using System.Linq;
using Android.Support.V4.View;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.GuideTour;
using System.IO;
using Android.Views;
using Android.OS;
using Android.App;

namespace Nortaren.Mobile.Droid.Views
{
    public class GuideTourView : BaseView<GuideTourViewModel>
    {
        private ImageView nextButton;
        private ViewPager pager;
        private CirclePageIndicator indicator;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(Resource.Layout.GuideTour);

            View view = this.BindingInflate(Resource.Layout.GuideTourView, null);

            nextButton = view.FindViewById<ImageView>(Resource.Id.nextButton);

            // Each image name goes through GetImageResourceId, so the adapter gets drawable ids
            // rather than file names.
            var pagerAdapter = new ImagePagerAdapter(this.Activity, ViewModel.WelcomeTourImages.Select(GetImageResourceId));

            pager = view.FindViewById<ViewPager>(Resource.Id.pagerImages);
            pager.Adapter = pagerAdapter;

            indicator = view.FindViewById<CirclePageIndicator>(Resource.Id.indicator);
            indicator.PositionChanged += indicator_PositionChanged;

            // Removing the handler before adding it keeps one subscription even when OnCreateView
            // runs more than once for the same view model.
            ViewModel.OnNext -= this.ViewModel_NextButton_Click;
            ViewModel.OnNext += this.ViewModel_NextButton_Click;

            indicator.SetViewPager(pager);
            // Keeps two pages on each side of the current one alive instead of rebuilding them
            // while swiping.
            pager.OffscreenPageLimit = 2;

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }


        /// <summary>
        /// Builds a "package:drawable/name" lookup from the file name. For example,
        /// "Tour/Welcome_1.PNG" in package "My.App" becomes "my.app:drawable/welcome_1".
        /// GetIdentifier returns 0 when no drawable has that name.
        /// </summary>
        int GetImageResourceId(string imageFileName)
        {
            var context = global::Android.App.Application.Context;
            var packageName = context.PackageName.ToLower();
            var repositoryId = string.Format("{0}:drawable/{1}", packageName, Path.GetFileNameWithoutExtension(imageFileName).ToLower());
            return context.Resources.GetIdentifier(repositoryId, null, null);
        }

        void indicator_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // There is no page after the last one, so the next button is removed there and shown
            // again on any other page.
            if (e.IsLastPosition)
                nextButton.Visibility = ViewStates.Gone;
            else
                nextButton.Visibility = ViewStates.Visible;
        }

        private void ViewModel_NextButton_Click(object sender, System.EventArgs e)
        {
            // The page change is run on the UI thread because the pager is a view, and the OnNext
            // event may be raised elsewhere.
            activity.RunOnUiThread(() =>
                {
                    pager.SetCurrentItem(pager.CurrentItem + 1, true);
                });
        }

    }
}
