/*
 * Hosts the survey as a ViewPager with previous and next buttons and a progress bar, and keeps the
 * view model's PageIndex in step with the visible page. OnCreateView only looks up the widgets.
 * OnStart refreshes the view model's data and then attaches the adapter and handlers once SurveyUI
 * exists. Swipes, the buttons and calls from page fragments all change the pager's current item,
 * and PageSelected then updates button visibility and progress. A progress dialog follows the view
 * model's IsNotBusy property.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging;
using Cirrious.MvvmCross.Droid.Fragging.Fragments.Tabs;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Survey;
using Nortaren.Mobile.Droid.Controls;
using Android.Text;

namespace Nortaren.Mobile.Droid.Views
{
    public class SurveyView : BaseView<SurveyViewModel>
    {
        Button nextBtn;
        Button prevBtn;
        ProgressBar progress;
        ViewPager viewPager;
        ProgressDialog dialog;
        /// <summary>
        /// Set once the adapter and event handlers are attached, so later OnStart calls do not add
        /// them again.
        /// </summary>
        bool isViewsPopulated;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(-1);


            var view = this.BindingInflate(Resource.Layout.SurveyFirstPage, null);

            nextBtn = view.FindViewById<Button>(Resource.Id.surveyNextBtn);
            prevBtn = view.FindViewById<Button>(Resource.Id.surveyPrevBtn);
            progress = view. FindViewById<ProgressBar>(Resource.Id.surveyProgress);
            viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Data is refreshed before PopulateViews, whose guard needs SurveyUI to be non-null.
            ViewModel.UpdateData();
            PopulateViews();
        }

        private void PopulateViews()
        {
            // While SurveyUI is null the flag stays false, so the next OnStart tries again.
            if (isViewsPopulated || ViewModel.SurveyUI == null)
                return;

            isViewsPopulated = true;

            viewPager.Adapter = new ViewPagerAdapter(FragmentManager, ViewModel, this);
            // Restores the saved page without animation.
            viewPager.SetCurrentItem(ViewModel.PageIndex, false);

            // Progress is the one-based page over the page count, as a percentage; index 2 of 5
            // pages gives 3 / 5 * 100 = 60.
            progress.Progress = ((int)(((double)(ViewModel.PageIndex + 1) / (double)ViewModel.SurveyUI.Pages.Count) * 100.0d));
            // Prev is hidden on the first page and always in read-only mode; Next is hidden on the
            // last page.
            prevBtn.Visibility = ViewModel.PageIndex == 0 || ViewModel.IsReadonly ? ViewStates.Gone : ViewStates.Visible;
            nextBtn.Visibility = ViewModel.PageIndex == ViewModel.SurveyUI.Pages.Count - 1 ? ViewStates.Gone : ViewStates.Visible;

            // Index 2 of the compound drawables is the right-hand one, which gets the accent tint.
            nextBtn.GetCompoundDrawables()[2].SetColorFilter(ViewModel.ConferenceAccentColor, Android.Graphics.PorterDuff.Mode.Multiply);

            viewPager.PageSelected += (sender, e) =>
                {
                    ViewModel.PageIndex = (e.Position);
                    nextBtn.Visibility = e.Position == ViewModel.SurveyUI.Pages.Count - 1 ? ViewStates.Gone : ViewStates.Visible;
                    prevBtn.Visibility = e.Position == 0 || ViewModel.IsReadonly ? ViewStates.Gone : ViewStates.Visible;
                    progress.Progress = ((int)(((double)(ViewModel.PageIndex + 1) / (double)ViewModel.SurveyUI.Pages.Count) * 100.0d));
                    activity.CloseKeyboard();
                };

            nextBtn.Click += (sender, e) =>
                {
                    MoveNextPage();
                };

            prevBtn.Click += (sender, e) =>
                {
                    if (ViewModel.PageIndex - 1 >= 0)
                        viewPager.SetCurrentItem(ViewModel.PageIndex = ViewModel.PageIndex - 1, true);
                    activity.CloseKeyboard();
                };

            // Subscribed only once, because the populated flag guards this method.
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsNotBusy")
            {
                if (!ViewModel.IsNotBusy)
                {
                    // A new dialog is shown only if there is none or the current one is not
                    // showing, so repeated busy notifications do not stack dialogs.
                    if (dialog == null || !dialog.ShowsDialog)
                    {
                        dialog = new ProgressDialog();
                        dialog.Show(this.FragmentManager, null);
                    }
                }
                else if (dialog != null)
                {
                    dialog.Dismiss();
                    dialog = null;
                    // Prev is hidden again after busy work if the survey has become read-only.
                    if (ViewModel.IsReadonly)
                        prevBtn.Visibility = ViewStates.Gone;
                }

            }
        }

        /// <summary>
        /// Public so page fragments can advance after a radio choice; on the last page it only
        /// closes the keyboard.
        /// </summary>
        public void MoveNextPage()
        {
            if(ViewModel.PageIndex + 1 < ViewModel.SurveyUI.Pages.Count)
                viewPager.SetCurrentItem(ViewModel.PageIndex = ViewModel.PageIndex + 1, true);
            activity.CloseKeyboard();
        }
	}
}
