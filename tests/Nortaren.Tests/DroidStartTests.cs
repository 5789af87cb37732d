// The start through the app's own Droid code on the device stand-in: the launcher starts SplashScreen,
// whose MvvmCross base runs Setup against the stand-ins and starts the app; NortarenPresenter then shows each view
// model's fragment view inside FragmentContainer. The device is a new install of its own: the same assemblies loaded
// once more in an AssemblyLoadContext, whose module initializer gives it its own HOME (database) and an address where
// no CMS answers, so the start stops at its loading page.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Plugins;
using Nortaren.Mobile.Droid.Views;
using Nortaren.Mobile.Droid.Views.Catalog;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class DroidStartTests
    {
        [Fact]
        public void SetupStartsTheAppAndThePresenterShowsEachViewModelsFragmentInFragmentContainer()
        {
            RunOnNewDevice(typeof(DroidStart));
        }

        [Fact]
        public void FailedConferenceLoadAsksOnceARetryAndLeavesNoPromptOnceItLoads()
        {
            RunOnNewDevice(typeof(LoadingRetry));
        }

        [Fact]
        public void AppStartedAgainAfterItsContainerClosedShowsThePageTheStartAsksFor()
        {
            RunOnNewDevice(typeof(Relaunch));
        }

        /// <summary>Runs the scenario's static Run() on a new device (a load context of its own).</summary>
        internal static void RunOnNewDevice(Type scenario)
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            var serviceUrl = Environment.GetEnvironmentVariable("NORTAREN_SERVICE_URL");
            var mediaUrl = Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL");
            try
            {
                var device = new NewDevice().LoadFromAssemblyPath(typeof(DroidStartTests).Assembly.Location);
                device.GetType(scenario.FullName).GetMethod("Run").Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable("NORTAREN_SERVICE_URL", serviceUrl);
                Environment.SetEnvironmentVariable("NORTAREN_MEDIA_URL", mediaUrl);
            }
        }

        private class NewDevice : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName assemblyName)
            {
                var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context.
    /// </summary>
    public static class DroidStart
    {
        /// <summary>Starts the CMS stand-in in the test's own load context, where ASP.NET Core's assemblies are.</summary>
        public static IDisposable StartService(string dataDir = null)
        {
            var host = AssemblyLoadContext.Default.LoadFromAssemblyName(typeof(MobileServiceHost).Assembly.GetName()).GetType(typeof(MobileServiceHost).FullName);
            return (IDisposable)host.GetMethod("Start").Invoke(null, new object[] { TestEnvironment.ServicePort, dataDir ?? TestEnvironment.CopyServiceData(), 0 });
        }

        /// <summary>The app stops, its update timer with it, and then the CMS stand-in.</summary>
        public static void Stop(IDisposable service)
        {
            Device.UiThread.Invoke(() => { foreach (var activity in Device.Activities) activity.Finish(); });
            Device.UiThread.WaitIdle();
            TestEnvironment.StopBanners();
            service.Dispose();
        }

        /// <summary>Shows a view model's page from a request, as the app's navigation does, and waits until its view shows.</summary>
        public static TView ShowPage<TView>(FragmentContainer container, Type viewModel, Dictionary<string, string> parameters = null) where TView : class
        {
            Device.UiThread.Invoke(() => Mvx.Resolve<IMvxViewPresenter>().Show(new MvxViewModelRequest(viewModel,
                parameters != null ? new MvxBundle(parameters) : null, null, null)));
            return WaitFor(() => ShownFragment(container) as TView);
        }

        /// <summary>Taps Start on the loaded loading page and waits until the page after it shows.</summary>
        public static void PassLoadingPage(FragmentContainer container)
        {
            var loading = (LoadingPageView)ShownFragment(container);
            Device.UiThread.Invoke(() => loading.ViewModel.StartCommand.Execute(null));
            WaitFor(() => ShownFragment(container) is LoadingPageView ? null : container);
        }

        /// <summary>
        /// Launches the app as a new install on a device whose language the app offers, opens the first conference of
        /// the list and waits until the loading page has loaded it.
        /// </summary>
        public static FragmentContainer LaunchAndLoadFirstConference()
        {
            SettingManager.SelectedLanguage = "en-Us";
            Device.LaunchMain(typeof(Setup).Assembly);
            var container = WaitFor(() => Device.TopActivity as FragmentContainer);
            var conferences = WaitFor(() => ShownFragment(container) as ConferencesListView);
            Device.UiThread.Invoke(() => conferences.ViewModel.ConferenceList[0].TapCommand.Execute(null));
            var loading = WaitFor(() => ShownFragment(container) as LoadingPageView);
            WaitFor(() => loading.ViewModel.State == LoadingPageViewModel.LoadingState.Done ? loading : null);
            return container;
        }

        public static void Run()
        {
            try
            {
                Device.LaunchMain(typeof(Setup).Assembly);

                // Setup made its registrations after the plugins', and the loading page is a fragment in FragmentContainer.
                var container = WaitFor(() => Device.TopActivity as FragmentContainer);
                var loading = WaitFor(() => ShownFragment(container) as LoadingPageView);
                Assert.IsType<LoadingPageViewModel>(loading.ViewModel);
                Assert.IsType<CustomMvxPictureChooserTask>(Mvx.Resolve<IMvxPictureChooserTask>());
                Assert.Same(container, ((NortarenPresenter)Mvx.Resolve<IMvxViewPresenter>()).FragmentContainer);

                // A view model request shows its view in the running FragmentContainer, with the view model loaded from
                // the request and the page's header in the container's header.
                const string url = "http://example.org/programme";
                Device.UiThread.Invoke(() => Mvx.Resolve<IMvxViewPresenter>().Show(new MvxViewModelRequest(typeof(LocalWebBrowserViewModel),
                    new MvxBundle(new Dictionary<string, string> { { "url", url } }), null, null)));
                var page = WaitFor(() => ShownFragment(container) as LocalWebBrowserPage);
                Assert.Equal(url, page.ViewModel.Url);
                Assert.Equal(url, page.View.FindViewById<LocalWebView>(Resource.Id.localWebView).Url);
                Assert.Equal(1, container.FindViewById<RelativeLayout>(Resource.Id.headerContainer).ChildCount);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                // The app stops, and its update timer with it.
                Device.UiThread.Invoke(() => { foreach (var activity in Device.Activities) activity.Finish(); });
                Device.UiThread.WaitIdle();
                TestEnvironment.StopBanners();
            }
        }

        internal static BaseView ShownFragment(FragmentContainer container)
        {
            BaseView fragment = null;
            Device.UiThread.Invoke(() => fragment = container.SupportFragmentManager.FindFragmentById(Resource.Id.contentLayout) as BaseView);
            return fragment != null && fragment.View != null ? fragment : null;
        }

        internal static T WaitFor<T>(Func<T> probe) where T : class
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
            throw new TimeoutException(string.Join(", ", Device.Errors));
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the app, closed on its loaded conference's loading page, is
    /// started again from the launcher; the start asks for the sign-in page and the new FragmentContainer shows it.
    /// </summary>
    public static class Relaunch
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                Device.UiThread.Invoke(() => container.Finish());
                Device.UiThread.WaitIdle();

                Device.LaunchMain(typeof(Setup).Assembly);
                var again = DroidStart.WaitFor(() => Device.TopActivity is FragmentContainer top && top != container ? top : null);
                DroidStart.WaitFor(() => DroidStart.ShownFragment(again) as AuthenticationPageView);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the start's loading page gives way to the conference list;
    /// with a collection broken on the CMS the conference's loading page asks to try again, once on each failure, and
    /// once the collection is mended a retry loads the conference and no prompt stays on screen.
    /// </summary>
    public static class LoadingRetry
    {
        public static void Run()
        {
            var dataDir = TestEnvironment.CopyServiceData();
            var news = Path.Combine(dataDir, "nortaren2027/News.json");
            var stored = File.ReadAllText(news);
            File.WriteAllText(news, "[");
            var service = DroidStart.StartService(dataDir);
            try
            {
                SettingManager.SelectedLanguage = "en-Us";
                Device.LaunchMain(typeof(Setup).Assembly);
                var container = DroidStart.WaitFor(() => Device.TopActivity as FragmentContainer);
                // The start's loading page, which the conference list replaces, stays in memory until the garbage collector takes it.
                var start = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as LoadingPageView).ViewModel;
                var conferences = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as ConferencesListView);
                Device.UiThread.Invoke(() => conferences.ViewModel.ConferenceList[0].TapCommand.Execute(null));
                var loading = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as LoadingPageView);
                for (var retry = 0; retry < 2; retry++)
                {
                    var prompt = DroidStart.WaitFor(() => Device.Dialogs.OfType<AlertDialog>().LastOrDefault());
                    if (retry == 1)
                        File.WriteAllText(news, stored);
                    Device.UiThread.Invoke(() => prompt.PerformButtonClick((int)DialogButtonType.Positive));
                }
                DroidStart.WaitFor(() => loading.ViewModel.State == LoadingPageViewModel.LoadingState.Done ? loading : null);
                Assert.Empty(Device.Dialogs.OfType<AlertDialog>());
                GC.KeepAlive(start);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }
}
