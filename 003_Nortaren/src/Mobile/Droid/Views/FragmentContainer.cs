/*
 * Hosts every page of the app as a fragment inside one activity, with a side menu drawer on phones
 * and a fixed menu column on tablets. The presenter hands navigation requests to Show, which shows
 * a progress dialog and may wait for the drawer to close. ShowWithoutMenuClose then applies the
 * banners of the selected menu item and swaps the fragment into contentLayout. Each page shown is
 * pushed onto the static pagesList, and the static Start* properties always hold the current page,
 * so OnCreate can rebuild it. BackStackChanged rolls both of these back when a fragment is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.ServiceConsumers;
using Nortaren.Mobile.Droid.Views.Catalog;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Droid.Fragging;
using Cirrious.MvvmCross.Droid.Fragging.Fragments.EventSource;
using Cirrious.MvvmCross.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Views.Animations;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using FragmentTransit = Android.Support.V4.App.FragmentTransaction;
using View = Android.Views.View;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ViewModels.Menu;
using Cirrious.MvvmCross.Views;
using Nortaren.ApplicationObjects;
using Nortaren.ViewModels.Helpers;


namespace Nortaren.Mobile.Droid.Views
{
	[MvxViewFor(typeof(HomeViewModel))]
	[Activity(Theme = "@style/design", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
	public class FragmentContainer : MvxFragmentActivity, IAdvertisingView
	{
	    /// <summary>
	    /// Static, so the page history outlives this activity instance; its last entry is the page
	    /// that is currently shown.
	    /// </summary>
	    private static List<NavigationParams> pagesList = new List<NavigationParams>();

        private class NavigationParams
        {
            public NavigationParams(Type fragmentType, Type viewModelType, MvxViewModelRequest request)
            {
                FragmentType = fragmentType;
                ViewModelType = viewModelType;
                ViewModelRequest = request;
            }

            public Type FragmentType { get; set; }
            public Type ViewModelType { get; set; }
            public MvxViewModelRequest ViewModelRequest { get; set; }
        }


	    /// <summary>
	    /// Together with the next two properties, describes the page that is shown now or is about
	    /// to be shown. OnCreate reopens it after the activity is recreated.
	    /// </summary>
	    public static Type StartFragmentType { get; set; }
	    public static Type StartFragmentViewModelType { get; set; }
	    public static MvxViewModelRequest StartFragmentViewModelRequest { get; set; }

		RelativeLayout contentLayout = null;
		DrawerLayout pageMenuDrawer = null;
		MenuGrid navigationListView = null;
		RelativeLayout navigationListViewContainer = null;
	    ImageView menuButton = null;

        RelativeLayout headerContent = null;
        RelativeLayout headerTabsContent = null;
        RelativeLayout actionBar = null;
        DrawerArrowDrawable arrowDrawable;

        private float offset = 0;
        private bool flipped = false;
        private bool isPaused = false;
		
        /// <summary>
        /// True only when ScreenHelper reports an xlarge screen; it selects the tablet layout and
        /// turns off all drawer handling.
        /// </summary>
        public bool IsInTabletMode { get; private set; }

		public void ShowFullScreenBanner(BannerViewModel viewModel)
		{
			var bd = new BannerDialogFragment {ViewModel = viewModel};
			bd.Show(SupportFragmentManager, null);
		}

		protected override void OnCreate(Bundle bundle)
		{
		    // Must be requested before base.OnCreate and SetContentView, because window features
		    // can't be changed once the content is set.
		    RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(bundle);

            // Both banner widths are the display width in pixels, capped at 1000; for example, a
            // 1440 px wide screen gives 1000 and a 720 px one gives 720.
            AdvertisingManager.Instance.BarBannerWidth = AdvertisingManager.Instance.PageBannerWidth = (WindowManager.DefaultDisplay.Width > 1000) ? 1000 : WindowManager.DefaultDisplay.Width;

            var presenter = ((NortarenPresenter)Mvx.Resolve<IMvxViewPresenter>());
		    // Registers this activity with the presenter, which forwards navigation to Show and is
		    // used by ProgressDialog to reach OnBackPressed.
		    presenter.FragmentContainer = this;

            var mainLayout = Resource.Layout.FragmentContainer;

            IsInTabletMode = false;
            if (ScreenHelper.GetDisplayType() == ScreenHelper.DisplayType.Tablet)
            {
                mainLayout = Resource.Layout.FragmentContainerTablet;
                IsInTabletMode = true;
            }

            AdvertisingManager.Instance.isPad = IsInTabletMode;

		    SetContentView(mainLayout);
		    // When the launching intent carries a non-empty URL, that URL is opened instead. The
		    // return skips the back-stack subscription and the initial navigation below.
		    if (IsIntentHasUrl())
		    {
                var url = Intent.GetStringExtra("URL");
		        if (!string.IsNullOrEmpty(url))
		        {
		            ApplicationUriHelper.OpenApplicationUrl(url, null, true);
                    return;
                }
		    }

		    SupportFragmentManager.BackStackChanged += BackStackChanged;

		    // Starts from an empty history, so the start page below becomes the only entry.
		    ClearBackStack();

            if (StartFragmentType != null &&
                StartFragmentViewModelType != null && 
                StartFragmentViewModelRequest != null)
            {
                // Reopens the remembered page; the history is cleared only when the request's
                // presentation values map "ClearBackstack" to exactly bool.TrueString ("True").
                Show(StartFragmentType, 
                    StartFragmentViewModelType, 
                    StartFragmentViewModelRequest,
                    StartFragmentViewModelRequest.PresentationValues != null &&
                    StartFragmentViewModelRequest.PresentationValues.ContainsKey("ClearBackstack") &&
                    StartFragmentViewModelRequest.PresentationValues["ClearBackstack"] ==
                    bool.TrueString);
            }
            else
            {
                MenuListViewModel.Instance.NavigateFirstPage();
            }
		}

        private bool IsIntentHasUrl()
        {
            return Intent.Extras != null && Intent.Extras.ContainsKey("URL");
        }

        /// <summary>
        /// The back stack entry count at the last change; a smaller new count means an entry was
        /// popped.
        /// </summary>
        private int backStackCount = 0;

        private void BackStackChanged(object sender, EventArgs e)
        {
            var count = SupportFragmentManager.BackStackEntryCount;
            var popped = count < backStackCount;
            backStackCount = count;
            // On a pop, drops the top page and makes the previous one current. For example, with
            // history A,B,C and the count going from 3 to 2, C is removed and the Start*
            // properties point at B. The history is never emptied this way.
            if (popped && pagesList != null && pagesList.Count > 1)
            {
                pagesList.RemoveAt(pagesList.Count - 1);
                var pageParam = pagesList.Last();
                StartFragmentType = pageParam.FragmentType;
                StartFragmentViewModelType = pageParam.ViewModelType;
                StartFragmentViewModelRequest = pageParam.ViewModelRequest;
            }
        }

	    public override void OnConfigurationChanged(Configuration newConfig)
	    {
	        base.OnConfigurationChanged(newConfig);

            // Updates the menu grid 300 ms after a rotation and toggles its visibility to force a
            // redraw at the new size.
            if (navigationListView!=null)
                navigationListView.PostDelayed(() =>
                {
                    navigationListView.Update();
                    navigationListView.Visibility = ViewStates.Invisible;
                    navigationListView.Visibility = ViewStates.Visible;
                }, 300);
	    }

	    protected override void OnPause()
		{
			base.OnPause();
			((StartApplicationObject)Mvx.Resolve<IMvxAppStart>()).Suspend();

		    // Checked in ShowWithoutMenuClose so that a fragment transaction during a pause is
		    // committed with state loss allowed.
		    isPaused = true;
            // Marks this activity as the one that was paused; OnStart uses that to tell a return
            // from background apart from a first start.
            CurrentActivityHelper.Current = this;
		}

        protected override void OnResume()
        {
            base.OnResume();
            isPaused = false;
            IsAfterSaveInstanceState = false;
        }

        /// <summary>
        /// Set once the state has been saved and cleared again in OnResume, so other code can tell
        /// whether the fragment state is already saved.
        /// </summary>
        public bool IsAfterSaveInstanceState = false;
	    protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			IsAfterSaveInstanceState = true;
		}

		protected override void OnStart()
		{
			base.OnStart();

			MessageDisplayer.Context =
		    ShareDisplayer.Context = this;

            // When this same activity was paused earlier, the app object is resumed; on a first
            // start this activity is only recorded as the current one.
            if (CurrentActivityHelper.Current == this)
            {
				var appStart = (StartApplicationObject)Mvx.Resolve<IMvxAppStart>();
				appStart.Resume();
			}
            else
                CurrentActivityHelper.Current = this;
		}

        /// <summary>
        /// Carries the clearTop argument of Show across the wait for the drawer to close.
        /// </summary>
        private bool clearTop = false;
		ProgressDialog progressDialog = null;

	    /// <summary>
	    /// Runs once after the drawer has closed; it unsubscribes itself and then performs the
	    /// navigation that Show deferred, using the stored Start* values.
	    /// </summary>
	    private void DrawerClosedWait(object sender, DrawerLayout.DrawerClosedEventArgs e)
	    {
	        pageMenuDrawer.DrawerClosed -= DrawerClosedWait;
	        ShowWithoutMenuClose(StartFragmentType, StartFragmentViewModelType, StartFragmentViewModelRequest, clearTop);
            clearTop = false;
            progressDialog.Dismiss();
	    }

        /// <summary>
        /// Entry point for navigation. It stores the target in the Start* properties and puts a
        /// progress dialog on screen. On phones, when the target is TabsHolderView or
        /// StartScreenView and the drawer is open, it closes the drawer and lets DrawerClosedWait
        /// continue. Otherwise it navigates immediately and removes the progress dialog.
        /// </summary>
        public void Show(Type fragmentType, Type viewModelType, MvxViewModelRequest request, bool clearTop = false)
        {
            StartFragmentType = fragmentType;
            StartFragmentViewModelType = viewModelType;
            StartFragmentViewModelRequest = request;
            this.clearTop = clearTop;

            // Removes any progress dialog still showing before a new one is created.
            if (progressDialog != null && progressDialog.ShowsDialog)
            {
                progressDialog.Dismiss();
            }

            progressDialog = new ProgressDialog();
            // CommitAllowingStateLoss lets the spinner be added even after the activity state has
            // been saved.
            SupportFragmentManager.BeginTransaction().Add(progressDialog, null).CommitAllowingStateLoss();

	        if (!IsInTabletMode && pageMenuDrawer!=null)
	        {
		        if (fragmentType == typeof(TabsHolderView) || fragmentType == typeof(StartScreenView))
		        {
			        if (pageMenuDrawer.IsDrawerOpen(navigationListViewContainer))
			        {
				        pageMenuDrawer.DrawerClosed += DrawerClosedWait;
				        pageMenuDrawer.CloseDrawer(navigationListViewContainer);
				        return;
			        }
		        }
	        }

            ShowWithoutMenuClose(fragmentType, viewModelType, request, clearTop);
            this.clearTop = false;
                progressDialog.DismissAllowingStateLoss();
        }

        /// <summary>
        /// Performs the fragment swap. It hides the keyboard, applies the bar and page banners of
        /// the selected menu item, and optionally clears the history. It then records the page and
        /// replaces the content fragment, and opens or closes the drawer.
        /// </summary>
        void ShowWithoutMenuClose(Type fragmentType, Type viewModelType, MvxViewModelRequest request, bool clearTop = false)
		{
			CloseKeyboard();

			AdvertisingManager.Instance.SetAdvertisingView(null);
			if (MenuListViewModel.Instance != null)
			{
				var lastSelectedMenuItem = MenuListViewModel.Instance.GetSelectedMenuListItem();
				if (lastSelectedMenuItem != null)
				{
					// A menu item with a bar banner id shows that banner and one without hides it;
					// the page banner below follows the same rule, and this activity becomes the
					// advertising view only when there is a page banner.
					if (lastSelectedMenuItem.BarBannerId != null)
						AdvertisingManager.Instance.ShowBarBanner(lastSelectedMenuItem.BarBannerId.Value);
					else
						AdvertisingManager.Instance.HideBarBanner();

					if (lastSelectedMenuItem.PageBannerId != null)
					{
						AdvertisingManager.Instance.SetAdvertisingView(this);
						AdvertisingManager.Instance.ShowFullscreenBanner(lastSelectedMenuItem.PageBannerId.Value);
					}
					else
						AdvertisingManager.Instance.HideFullscreenBanner();
				}
			}

		    if (clearTop)
		        ClearBackStack();

		    // The history entry comes from the Start* properties rather than the parameters; Show
		    // and DrawerClosedWait set those to the same values beforehand.
		    pagesList.Add(new NavigationParams(StartFragmentType, StartFragmentViewModelType, StartFragmentViewModelRequest));
			// The fragment type needs a parameterless constructor and must derive from BaseView.
			var fragment = (BaseView)Activator.CreateInstance(fragmentType);

			var openMenu = false;
			// The drawer opens by itself only while the "LastOpenedMenuItem" setting is unset;
			// OpenMenu writes that setting, so this happens once.
			if (!fragment.IsMenuHidden)
				openMenu = SettingManager.GetSetting<string>("LastOpenedMenuItem") == null;

			fragment.ViewModelRequest = request;

			FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

		    // Map, local browser and tabs-holder pages appear without the slide animations.
		    if (fragmentType != typeof(MapPageView) &&
		        fragmentType != typeof(LocalWebBrowserPage) &&
		        fragmentType != typeof(TabsHolderView))
		    {
                transaction.SetCustomAnimations(Nortaren.Mobile.Droid.Resource.Animation.slide_in_left_fade_fill,
                    Nortaren.Mobile.Droid.Resource.Animation.slide_right_fade_fill,
                    Nortaren.Mobile.Droid.Resource.Animation.slide_left_fade_fill,
                    Nortaren.Mobile.Droid.Resource.Animation.slide_out_right_fade_fill);
            }

            // A fresh GUID serves as both the fragment tag and the back stack entry name, so each
            // navigation is distinct.
            var tag = Guid.NewGuid().ToString();
		    
			transaction.Replace(Resource.Id.contentLayout, fragment, tag);
			// A clear-top navigation is not added to the back stack, so Back can't return to the
			// pages it replaced.
			if (!clearTop)
				transaction.AddToBackStack(tag);
			else
				transaction.DisallowAddToBackStack();

			if (!isPaused)
				transaction.Commit();
			else
				transaction.CommitAllowingStateLoss();

            if (openMenu)
                OpenMenu();
            else
				fragment.CreateViewCalled += CloseMenu;
		}

        /// <summary>
        /// Empties pagesList and calls Clear on the view model of each current BaseView fragment.
        /// It then pops the back stack.
        /// </summary>
        private void ClearBackStack()
        {
            if (pagesList != null)
                pagesList.Clear();
            if (SupportFragmentManager.Fragments != null)
            {
                foreach (var fragment in SupportFragmentManager.Fragments)
                {
                    var baseView = fragment as BaseView;
                    if (baseView != null && baseView.ViewModel is BaseViewModel)
                    {
                        ((BaseViewModel) baseView.ViewModel).Clear();
                    }
                }
            }
            // PopBackStack only queues a pop, so the count stays fixed while the loop runs and one
            // pop is queued for each entry.
            for (int i = 0; i < SupportFragmentManager.BackStackEntryCount; i++)
                SupportFragmentManager.PopBackStack();
        }

        public void SetActionBarHidden(bool hidden, bool animated = false)
        {
            if (animated)
            {
                var fadingAnim = AnimationUtils.LoadAnimation(this,
                    hidden
                        ? Resource.Animation.fade_out
                        : Resource.Animation.fade_in);
                actionBar.StartAnimation(fadingAnim);
            }

            actionBar.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetMenuHidden(bool hidden)
        {
            // On tablets the menu is always a fixed column, so hiding it means moving the content
            // and action bar left margins to 0; showing it moves them to left_padding. The layout
            // is redone only when a margin actually changes.
            if (IsInTabletMode)
            {
                menuButton.Visibility = ViewStates.Gone;

                var contentLayoutParams = contentLayout.LayoutParameters as ViewGroup.MarginLayoutParams;
                var actionBarLayoutParams = actionBar.LayoutParameters as ViewGroup.MarginLayoutParams;

                var newMargin = (!hidden) ? (int)Resources.GetDimension(Resource.Dimension.left_padding) : 0;

                if (newMargin != contentLayoutParams.LeftMargin)
                {
                    contentLayoutParams.LeftMargin = newMargin;
                    contentLayout.LayoutParameters = contentLayoutParams;
                    contentLayout.Invalidate();
                }
                if (newMargin != actionBarLayoutParams.LeftMargin)
                {
                    actionBarLayoutParams.LeftMargin = newMargin;
                    actionBar.LayoutParameters = actionBarLayoutParams;
                    actionBar.Invalidate();
                }
            }
            else
            {
                // On phones hiding the menu also locks the drawer closed, so it can't be swiped
                // open.
                if (hidden)
                {
                    menuButton.Visibility = ViewStates.Gone;
                    pageMenuDrawer.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                }
                else
                {
                    menuButton.Visibility = ViewStates.Visible;
                    pageMenuDrawer.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
                }
            }
        }

		void OpenMenu()
        {
            // Refills the menu grid from the page view model's grouped items before the drawer
            // slides open.
            navigationListView.SectionsDictionary = ((BasePageViewModel)ViewModel).MenuList.GropedItems;

			if (pageMenuDrawer != null)
				pageMenuDrawer.OpenDrawer(navigationListViewContainer);
            SettingManager.SetSetting("LastOpenedMenuItem", MenuListViewModel.Instance.SelectedMenuItemId.ToString());
		}

		public void ShowMenu()
		{
			pageMenuDrawer.OpenDrawer(navigationListViewContainer);
		}

		public void CloseMenu(object sender = null, MvxValueEventArgs<MvxCreateViewParameters> e = null)
		{
			// When called as a CreateViewCalled handler, it removes itself so it runs only once
			// per fragment.
			if (sender != null)
				((BaseView)sender).CreateViewCalled -= CloseMenu;
			if (!IsInTabletMode && pageMenuDrawer.IsDrawerOpen(navigationListViewContainer))
				pageMenuDrawer.CloseDrawer(navigationListViewContainer);
		}

	    public override void OnBackPressed()
	    {
            // On phones, Back first closes an open drawer when there is a page to go back to.
            if (!IsInTabletMode && pageMenuDrawer.IsDrawerOpen(navigationListViewContainer) && SupportFragmentManager.BackStackEntryCount > 0)
            {
                pageMenuDrawer.CloseDrawer(navigationListViewContainer);
                return;
            }

            // With no page to go back to and an unlocked, closed drawer, Back opens the menu
            // instead of leaving the activity.
            if (!IsInTabletMode && !pageMenuDrawer.IsDrawerOpen(navigationListViewContainer) && SupportFragmentManager.BackStackEntryCount == 0 && pageMenuDrawer.GetDrawerLockMode(navigationListViewContainer) == DrawerLayout.LockModeUnlocked)
            {
                pageMenuDrawer.OpenDrawer(navigationListViewContainer);
                return;
            }

            // Reapplies the banners of the selected menu item, following the same rules as
            // ShowWithoutMenuClose, before the default back handling runs.
            AdvertisingManager.Instance.SetAdvertisingView(null);
            if (MenuListViewModel.Instance != null)
            {
                var lastSelectedMenuItem = MenuListViewModel.Instance.GetSelectedMenuListItem();
                if (lastSelectedMenuItem != null)
                {
                    if (lastSelectedMenuItem.BarBannerId != null)
                        AdvertisingManager.Instance.ShowBarBanner(lastSelectedMenuItem.BarBannerId.Value);
                    else
                        AdvertisingManager.Instance.HideBarBanner();

                    if (lastSelectedMenuItem.PageBannerId != null)
                    {
                        AdvertisingManager.Instance.SetAdvertisingView(this);
                        AdvertisingManager.Instance.ShowFullscreenBanner(lastSelectedMenuItem.PageBannerId.Value);
                    }
                    else
                        AdvertisingManager.Instance.HideFullscreenBanner();
                }
            }

	        base.OnBackPressed();
	    }

	    /// <summary>
	    /// Caches the layout's views after every content change. Views that the chosen layout
	    /// doesn't contain stay null, and InitFlayoutMenu checks for that.
	    /// </summary>
	    public override void SetContentView(int layoutResId)
		{
			base.SetContentView(layoutResId);

			contentLayout = FindViewById<RelativeLayout>(Resource.Id.contentLayout);
			pageMenuDrawer = FindViewById<DrawerLayout>(Resource.Id.container);
            menuButton = FindViewById<ImageView>(Resource.Id.menuButton);
            navigationListView = FindViewById<MenuGrid>(Resource.Id.menuListGrid);
            navigationListViewContainer = FindViewById<RelativeLayout>(Resource.Id.menuList);
            headerTabsContent = FindViewById<RelativeLayout>(Resource.Id.headerTabsContainer);
            headerContent = FindViewById<RelativeLayout>(Resource.Id.headerContainer);
            actionBar = FindViewById<RelativeLayout>(Resource.Id.actionBar);

			InitFlayoutMenu();
		}

        public void SetHeaderTabsControl(View view)
        {
            if (arrowDrawable != null && ViewModel is BaseViewModel)
            {
                arrowDrawable.StrokeColor = ((BaseViewModel)ViewModel).ConferenceAccentColor;
            }
            if (headerTabsContent == null)
                return;
			headerTabsContent.RemoveAllViews();
            if (view == null)
            {
                headerTabsContent.SetBackgroundResource(Resource.Color.material_grey_light);
                return;
            }
            headerTabsContent.SetBackgroundResource(Resource.Drawable.shadow_material);
			headerTabsContent.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

        public void SetHeaderContent(View view = null)
        {
	        headerContent.RemoveAllViews();

	        if (view != null)
		        headerContent.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

		public void InitFlayoutMenu()
		{
            // Without a drawer or a menu button in the layout, the arrow icon and the drawer
            // handlers are never set up.
            if (pageMenuDrawer == null)
                return;

			pageMenuDrawer.Focusable = false;
			pageMenuDrawer.FocusableInTouchMode = false;

            if (menuButton == null)
                return;

		    arrowDrawable = new DrawerArrowDrawable(Resources) { StrokeColor = (ViewModel as BaseViewModel).ConferenceAccentColor };

            pageMenuDrawer.DrawerSlide += (s, e) =>
            {
                offset = e.SlideOffset;
                // The arrow flips only near the ends of the slide and keeps its direction in
                // between. For example, an offset of 0.998 flips it, 0.003 unflips it, and 0.5
                // leaves it unchanged while still updating the arrow's shape.
                if (offset >= 0.995)
                {
                    flipped = true;
                    arrowDrawable.Flip = flipped;
                }
                else if (offset <= 0.005)
                {
                    flipped = false;
                    arrowDrawable.Flip = flipped;
                }
                arrowDrawable.Parameter = offset;
            };
            menuButton.SetImageDrawable(arrowDrawable);

            menuButton.Click += MenuButton_Click;
		}

        void MenuButton_Click(object sender, EventArgs e)
        {
            if (pageMenuDrawer.IsDrawerOpen(navigationListViewContainer))
            {
                pageMenuDrawer.CloseDrawer(navigationListViewContainer);
            }
            else
            {
                pageMenuDrawer.OpenDrawer(navigationListViewContainer);
            }
        }

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GC.Collect();
		}

		/// <summary>
		/// Hides the soft keyboard of the focused view; nothing happens when no view has focus.
		/// </summary>
		public void CloseKeyboard()
		{
            var inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            if (CurrentFocus != null)
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
		}

		private Drawable GetScreenShot()
		{
			return null;
		}
	}

	/// <summary>
	/// Screen helpers that read the application context's resources, so they also work outside an
	/// activity.
	/// </summary>
	public static class ScreenHelper
	{
		private static float density = 0.0f;
		public static float Density
		{
			get
			{
				// Zero means the density has not been read yet; the first read is cached.
				if (density == 0.0f)
					density = GetDensity();
				return density;
			}
		}

		static float GetDensity()
		{
			return Android.App.Application.Context.Resources.DisplayMetrics.Density;
		}

		public static DisplayType GetDisplayType()
		{
		    // Only xlarge screens count as tablets; large screens count as phablets, and small,
		    // normal and unknown sizes count as phones. Undefined is never returned.
		    var screenLayoutSize = Android.App.Application.Context.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask;
			switch (screenLayoutSize)
			{
				case ScreenLayout.SizeLarge: return DisplayType.Phablet;
				case ScreenLayout.SizeNormal: return DisplayType.Phone;
				case ScreenLayout.SizeSmall: return DisplayType.Phone;
                case ScreenLayout.SizeXlarge: return DisplayType.Tablet;
				default:
					{
						return DisplayType.Phone;
					}
			}
		}

		public static double GetDisplayDiagonal()
		{
			// Width and height in inches come from pixels divided by dpi. For example, 1080/480 =
			// 2.25 and 1920/480 = 4 give a diagonal of √(5.0625 + 16) ≈ 4.59.
			float x = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / Android.App.Application.Context.Resources.DisplayMetrics.Xdpi;
			float y = Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels / Android.App.Application.Context.Resources.DisplayMetrics.Ydpi;

			var diagonal = Math.Sqrt(Math.Pow(x, 2.0) + Math.Pow(y, 2.0));
			return diagonal;
		}

	    public static float ConvertPixelsToDPI(float pixels)
	    {
            // Divides pixels by the density factor; for example, 300 px at density 2 gives 150.
            return pixels / Density;
        }

        public static float ConvertDPIToPixels(float dpi)
        {
            return dpi * Density;
        }

		public enum DisplayType
		{
			Undefined,
			Phablet,
			Phone,
			Tablet
		}

	    /// <summary>
	    /// Detaches the callbacks of background and image drawables throughout the view tree and
	    /// removes each ViewGroup's children. AdapterView is skipped because it doesn't support
	    /// RemoveAllViews.
	    /// </summary>
	    public static void UnbindDrawables(this View view)
        {
            if (view == null)
                return;

            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }

            if (view is ImageView)
            {
                var imageView = (ImageView)view;
                if (imageView.Drawable != null)
                {
                    imageView.Drawable.SetCallback(null);
                }
            }

            if (view is ViewGroup && !(view is AdapterView))
            {
                for (int i = 0; i < ((ViewGroup)view).ChildCount; i++)
                {
                    UnbindDrawables(((ViewGroup)view).GetChildAt(i));
                }
                ((ViewGroup)view).RemoveAllViews();
            }
        }
	}
}
