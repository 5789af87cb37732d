/*
 * Shows one tab's content fragment inside frameContent and switches it whenever the view model
 * raises TabChange. ShowTab looks up the view type registered for the tab's view model, creates
 * it, attaches the view model and replaces the current child fragment. isPaused is set in OnPause
 * and cleared in OnResume, and it blocks commits while the fragment is paused.
 * isFirstChildFragmentShown is cleared in OnStop, so the first tab shown after a restart appears
 * without the fade.
 */
using System;
using Android.OS;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging;
using Cirrious.MvvmCross.Droid.Fragging.Fragments.Tabs;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
	public class TabsHolderView : BaseView<TabsHolderViewModel>
    {
        bool isFirstChildFragmentShown;
        bool isPaused;
        public override void OnResume()
        {
            isPaused = false;

            base.OnResume();

            // Removing the handler before adding it keeps a single subscription across repeated
            // resumes.
            ViewModel.TabChange -= ChangeTab;
            ViewModel.TabChange += ChangeTab;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            SetHeaderTabsContent(Resource.Layout.TabsHeaderContent);
            var view = this.BindingInflate(Resource.Layout.TabsHolderViewLayout, null);
            
            return view;
        }

        private void ChangeTab(object sender, TabChangeEventArgs e)
        {
            activity.CloseMenu (null, null);
            this.ShowTab(e.TabId);
        }

        private void ShowTab(int selectedTab)
        {
            // An index past the tab count falls back to the first tab; for example, 5 with 3 tabs
            // shows tab 0.
            if (selectedTab >= ViewModel.Tabs.Count)
                selectedTab = 0;

            var viewsContainer = Mvx.Resolve<IMvxViewsContainer>();
            var viewType = viewsContainer.GetViewType(ViewModel.TabViewModels[selectedTab].GetType());

            var view = (BaseView)Activator.CreateInstance(viewType);
            view.ViewModel = ViewModel.TabViewModels[selectedTab];

            var ft = this.ChildFragmentManager.BeginTransaction();

            // The fade is skipped for the first tab shown and for the map page.
            if (isFirstChildFragmentShown && viewType != typeof(MapPageView))
            {
                ft.SetCustomAnimations(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
            }

            if (!this.activity.IsFinishing && !isPaused)
                ft.Replace(Resource.Id.frameContent, view, Guid.NewGuid().ToString()).DisallowAddToBackStack().Commit();

            isFirstChildFragmentShown = true;
        }

        public override void OnStop()
        {
            base.OnStop();
            isFirstChildFragmentShown = false;
        }

        public override void OnPause()
        {
            isPaused = true;
            base.OnPause();
        }
    }
}
