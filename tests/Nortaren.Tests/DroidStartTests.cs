// The start (jobs.md §1) through the app's own Droid code on the device stand-in: the launcher starts SplashScreen,
// whose MvvmCross base runs Setup against the stand-ins and starts the app; NortarenPresenter then shows every fragment
// view inside FragmentContainer. No CMS answers on NORTAREN_SERVICE_URL here, so the start stops at its first page.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.StandIn;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Plugins;
using Nortaren.Mobile.Droid.Views;
using Nortaren.Mobile.Droid.Views.Catalog;
using Nortaren.ViewModels;
using Xunit;

namespace Nortaren.Tests
{
    public class DroidStartTests
    {
        [Fact]
        public void SetupStartsTheAppAndThePresenterShowsEachViewModelsFragmentInFragmentContainer()
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            try
            {
                Device.LaunchMain(typeof(Setup).Assembly);

                // Setup ran its registrations after the plugins, and the app's first page is a fragment in FragmentContainer.
                var container = WaitFor(() => Device.TopActivity as FragmentContainer);
                var first = WaitFor(() => ShownFragment(container));
                Assert.IsType<CustomMvxPictureChooserTask>(Mvx.Resolve<IMvxPictureChooserTask>());
                Assert.Same(container, ((NortarenPresenter)Mvx.Resolve<IMvxViewPresenter>()).FragmentContainer);
                Assert.NotNull(first.ViewModel);
                Assert.Equal(first.GetType(), Mvx.Resolve<IMvxViewsContainer>().GetViewType(first.ViewModel.GetType()));

                // A view model request shows its view in the running FragmentContainer, with the view model loaded from
                // the request and the page's header in the container's header.
                const string url = "http://example.org/programme";
                Device.UiThread.Invoke(() => Mvx.Resolve<IMvxViewPresenter>().Show(new MvxViewModelRequest(typeof(LocalWebBrowserViewModel),
                    new MvxBundle(new Dictionary<string, string> { { "url", url } }), null, null)));
                var page = (LocalWebBrowserPage)WaitFor(() => ShownFragment(container) as LocalWebBrowserPage);
                Assert.Equal(url, page.ViewModel.Url);
                Assert.Equal(url, page.View.FindViewById<LocalWebView>(Resource.Id.localWebView).Url);
                var header = container.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.headerContainer);
                Assert.Equal(1, header.ChildCount);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                // The app stops (its update timer with it) and the other tests get their dispatcher back.
                Device.UiThread.Invoke(() => { foreach (var activity in Device.Activities) activity.Finish(); });
                WaitFor(() => Device.UiThread.WaitIdle() && !UsersManager.IsEnsuring && !UpdateManager.IsConferenceUpdating ? "" : null);
                Mvx.RegisterSingleton(dispatcher);
            }
        }

        private static BaseView ShownFragment(FragmentContainer container)
        {
            BaseView fragment = null;
            Device.UiThread.Invoke(() => fragment = container.SupportFragmentManager.FindFragmentById(Resource.Id.contentLayout) as BaseView);
            return fragment != null && fragment.View != null ? fragment : null;
        }

        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Device.UiThread.WaitIdle();
                var value = probe();
                if (value != null)
                    return value;
                Thread.Sleep(50);
            }
            throw new TimeoutException(string.Join(" | ", Device.Activities.Select(a => a + " " + a.IsFinishing + " " + string.Join(",", (a as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager.Fragments ?? new List<Android.Support.V4.App.Fragment>()))) + " ERR " + string.Join(" || ", Device.Errors.Select(e => e.ToString())) + " DLG " + string.Join(",", Device.Dialogs));
        }
    }
}
