/*
 * Runs a welcome tour: a pager of bundled images with a circle indicator, and a next button that
 * is hidden on the last page. It also shows a language picker that the view model opens through a
 * delegate this view hands it. View model events advance the pager and reveal a "loaded" label
 * once conference data has been updated. Both event handlers post their UI work to the activity's
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Localization;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Controls.Dialogs;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
  public class LoadingPageView : BaseView<LoadingPageViewModel>
  {
    private ImageView nextButton;

    public LoadingPageView()
    {
      // The base view's header and menu are turned off for this page.
      IsHeaderHidden = true;
      IsMenuHidden = true;
    }

    #region Methods
    /// <summary>
    /// Called by the view model through ShowLanguageSelectiorDialog, and builds the list dialog on
    /// the UI thread. After a choice it runs LanguageSelectedCommand and clears the delegate, so
    /// the view model no longer holds a callback into this view.
    /// </summary>
    public void ShowLanguagePopupDialog(List<LanguageFormat> items)
    {
      ((Activity)Activity).RunOnUiThread(() =>
      {
        var adapter = new UniversalSingleDialog<LanguagePopupListItemControl, LanguageFormat>(Activity, items, null);
        adapter.PopupTitle = LocalizationStrings.Instance.LoadingPageViewModelSelectConferenceLanguage;
        adapter.ItemSelected += (s, e) =>
        {
          ViewModel.LanguageSelectedCommand.Execute(e.SelectedItem);
          ViewModel.ShowLanguageSelectiorDialog = null;
        };
        // No dialog is shown for an activity that is already finishing, because the window it
        // would attach to is going away.
        if (!((Activity)Activity).IsFinishing)
        {
          adapter.Show();
        }
      });
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, null, savedInstanceState);
      var view = this.BindingInflate(Resource.Layout.loading_page_view, null);
      var content = view.FindViewById<RelativeLayout>(Resource.Id.loadingpage_content);
      content.Visibility = ViewStates.Visible;
      nextButton = view.FindViewById<ImageView>(Resource.Id.loadingpage_nextButton);
      loaded = view.FindViewById<TextViewPlus>(Resource.Id.loadingPageImageLoaded);
      // The "loaded" label stays hidden until UpdateConferenceFinished arrives.
      loaded.Visibility = ViewStates.Gone;
      // Each tour image file name is turned into a drawable resource id by GetImageResourceId
      // before the adapter receives it.
      var adapter = new ImagePagerAdapter(Activity, ViewModel.WelcomeTourImages.Select(GetImageResourceId));
      pager = view.FindViewById<ViewPager>(Resource.Id.loadingpage_viewpager);
      pager.Adapter = adapter;
      indicator = view.FindViewById<CirclePageIndicator>(Resource.Id.loadingpage_viewpagerIndicator);
      indicator.PositionChanged += indicator_PositionChanged;
      indicator.SetViewPager(pager);
      // Keeps up to two pages on each side of the current one alive, so swiping between nearby
      // tour images does not rebuild them.
      pager.OffscreenPageLimit = 2;
      ViewModel.ShowLanguageSelectiorDialog = ShowLanguagePopupDialog;
      // Each event is unsubscribed before it is subscribed, so a recreated view does not attach
      // the same handler twice.
      ViewModel.UpdateConferenceFinished -= ViewModel_UpdateConferenceFinished;
      ViewModel.UpdateConferenceFinished += ViewModel_UpdateConferenceFinished;
      ViewModel.NextButton_Click -= ViewModel_NextButton_Click;
      ViewModel.NextButton_Click += ViewModel_NextButton_Click;
      return view;
    }

    private void indicator_PositionChanged(object sender, PositionChangedEventArgs e)
    {
      // On the last tour page there is nothing left to advance to, so the next button is hidden;
      // moving back to any other page shows it again.
      if (e.IsLastPosition)
      {
        nextButton.Visibility = ViewStates.Gone;
      }
      else
      {
        nextButton.Visibility = ViewStates.Visible;
      }
    }

    private void ViewModel_NextButton_Click(object sender, EventArgs e)
    {
      ((Activity)activity).RunOnUiThread(() =>
      {
        // Moves forward one page with a smooth scroll, for example from page 0 to page 1.
        pager.SetCurrentItem(pager.CurrentItem + 1, true);
      });
    }

    private void ViewModel_UpdateConferenceFinished(object sender, EventArgs e)
    {
      isConferenceUpdated = true;
      ((Activity)activity).RunOnUiThread(() =>
      {
        loaded.Visibility = ViewStates.Visible;
      });
    }

    private int GetImageResourceId(string imageFileName)
    {
      // For the image "Welcome1.png" in package "my.app", the name becomes
      // "my.app:drawable/welcome1". GetIdentifier returns 0 when no drawable has that name.
      var packageName = Application.Context.PackageName.ToLower();
      var imageResourceId = string.Format("{0}:drawable/{1}", packageName, System.IO.Path.GetFileNameWithoutExtension(imageFileName).ToLower());
      return Application.Context.Resources.GetIdentifier(imageResourceId, null, null);
    }
    #endregion // Methods

    private TextViewPlus loaded;

    private ViewPager pager;

    private bool isConferenceUpdated;

    private CirclePageIndicator indicator;
  }
}
