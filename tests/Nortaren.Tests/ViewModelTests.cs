// The app's view models as NortarenApp joins them, with presentation requests recorded at the IMvxViewPresenter seam
// and each requested view model built by the MvvmCross loader from the request, as a view would: the start, the menu,
// the events list with its favourites, and an item's navigation to its profile, against the CMS stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Conferences;
using Nortaren.ViewModels.Menu;
using Nortaren.ViewModels.Program;
using Nortaren.ViewModels.Program.EventProfile;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    /// <summary>
    /// Each test starts its own service host on the shared port and builds a new NortarenApp over
    /// the container setup that UserFeatureTests repeats.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// Passed to the host as its data directory.
        /// </summary>
        private readonly string dataDir = TestEnvironment.CopyServiceData();
        private readonly IDisposable service;
        /// <summary>
        /// RecordingPresenter is nested here and reused by UserFeatureTests.
        /// </summary>
        private readonly RecordingPresenter presenter = new RecordingPresenter();

        public ViewModelTests()
        {
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(TestEnvironment.Inline);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(TestEnvironment.Inline));
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            new NortarenApp();
            SettingManager.SelectedLanguage = "en-Us";
        }

        public void Dispose()
        {
            // Stops only the host. No votes are awaited and no sign-out runs here.
            service.Dispose();
        }

        [Fact]
        public void FirstStartShowsTheLoadingPageWhichRegistersTheDeviceAndOffersTheConferences()
        {
            // Clearing the user ID, the manifest time and the current conference puts the settings
            // in the state of a first start.
            SettingManager.MobileUserId = Guid.Empty;
            SettingManager.LatestManifestUpdateTime = null;
            SettingManager.CurrentConferenceInternalName = null;
            // The language chosen before any conference, as on a first start.
            SettingManager.SelectedLanguage = "en-Us";

            // Start presents the loading page. Exactly one request is expected, since nothing has
            // been shown before.
            Mvx.Resolve<IMvxAppStart>().Start();

            var request = Assert.Single(presenter.Requests);
            Assert.Equal(typeof(LoadingPageViewModel), request.ViewModelType);
            // Load runs as the trigger only after the handler is attached, so the registration
            // event cannot be missed.
            var registration = LoadingSequenceTests.Wait<EnsureUserRegistrationFinishedEventArgs>(h => UsersManager.EnsureUserRegistrationFinished += h,
                h => UsersManager.EnsureUserRegistrationFinished -= h, () => Load(request));
            Assert.True(registration.Success);
            Assert.NotEqual(Guid.Empty, SettingManager.MobileUserId);
            // The conference list is presented only after the loading page's work, so the test
            // polls for it.
            WaitFor(() => presenter.Requests.Any(r => r.ViewModelType == typeof(ConferenceListViewModel)));
        }

        [Fact]
        public void MenuFromMetadataOpensEachTabsViewModelAndTheEventsListKeepsFavourites()
        {
            var conference = LoadConference();

            MenuListViewModel.Instance.UpdateData();
            // skipAuthentication lets the first page open without a sign-in, and that page is
            // expected to be the tabs holder.
            MenuListViewModel.Instance.NavigateFirstPage(skipAuthentication: true);
            var tabsRequest = presenter.Requests.Last();
            Assert.Equal(typeof(TabsHolderViewModel), tabsRequest.ViewModelType);
            var tabs = (TabsHolderViewModel)Load(tabsRequest);
            Assert.NotEmpty(tabs.Tabs);
            // Each tab's declared view model type must match the built view model at the same
            // position.
            Assert.Equal(tabs.Tabs.Select(t => t.ViewModelType), tabs.TabViewModels.Select(v => v.GetType()));
            // A menu without entries opens no page.
            MenuListViewModel.Instance.MetadataMenuXml = "<menu />";
            MenuListViewModel.Instance.NavigateFirstPage(skipAuthentication: true, firstPageId: 0);
            // Assert.Same on the last request shows that no new request was recorded.
            Assert.Same(tabsRequest, presenter.Requests.Last());
            MenuListViewModel.Instance.UpdateData();

            var events = (EventsListPageViewModel)Load(Request<EventsListPageViewModel>("collectionName", "Events", "isFavoritesView", "False"));
            events.UpdateData();
            // Top-level events have ParentId 0. Both sides are compared as sorted ID sequences.
            var stored = DataManager.GetItems("Events").Where(o => o.GetValue<long>("ParentId") == 0).Select(o => o.ID).OrderBy(o => o);
            Assert.Equal(stored, events.Items.Select(o => o.ID).OrderBy(o => o));

            var chosen = events.Items.First();
            // After this change, a new list with isFavoritesView True is expected to hold only
            // this event.
            Mvx.Resolve<IFavoritesManager>().ChangeFaveState(chosen, "Events");
            var favourites = (EventsListPageViewModel)Load(Request<EventsListPageViewModel>("collectionName", "Events", "isFavoritesView", "True"));
            favourites.UpdateData();
            Assert.Equal(new[] { chosen.ID }, favourites.Items.Select(o => o.ID));
            // Waits until the system Votes table is empty, so no queued vote remains when Dispose
            // stops the host.
            WaitFor(() => !DataManager.GetSystemItems("Votes").Any());
        }

        [Fact]
        public void EventItemOpensItsProfileWithTheEvent()
        {
            LoadConference();
            var item = DataManager.GetItems("Events").First(o => !string.IsNullOrWhiteSpace(o.GetValue<string>("Description")));

            new EventInfoViewModel(item).TapCommand.Execute(null);

            var profile = (EventProfilePageViewModel)Load(presenter.Requests.Last());
            // Same, not Equal: the profile must hold the very item instance that was tapped.
            Assert.Same(item, profile.Info.Item);
        }

        /// <summary>
        /// Registers a mobile user, updates the manifest and the first conference against the host,
        /// and leaves that conference current. Both test classes call it.
        /// </summary>
        internal static QuaroLin.Nortaren.DataManifest.ConferenceManifest LoadConference()
        {
            // The user ID is cleared before the registration is run and awaited.
            SettingManager.MobileUserId = Guid.Empty;
            LoadingSequenceTests.Wait<EnsureUserRegistrationFinishedEventArgs>(h => UsersManager.EnsureUserRegistrationFinished += h,
                h => UsersManager.EnsureUserRegistrationFinished -= h, UsersManager.EnsureUserRegistration);
            Assert.True(LoadingSequenceTests.UpdateManifest().Success);
            var conference = EntitiesManager.Conferencies.First();
            // The language chosen goes with the conference, as the app's start carries it over.
            var language = SettingManager.SelectedLanguage;
            EntitiesManager.CurrentConference = conference;
            SettingManager.SelectedLanguage = language;
            Assert.True(LoadingSequenceTests.UpdateConference(conference).Success);
            return conference;
        }

        /// <summary>
        /// Pairs the arguments as key, value, key, value. For example,
        /// ("id","1","collectionName","Events") gives id=1 and collectionName=Events. An odd count
        /// throws at the last key, and a repeated key keeps its last value.
        /// </summary>
        internal static MvxViewModelRequest Request<T>(params string[] keysAndValues)
        {
            var values = new Dictionary<string, string>();
            for (var i = 0; i < keysAndValues.Length; i += 2)
                values[keysAndValues[i]] = keysAndValues[i + 1];
            return new MvxViewModelRequest(typeof(T), new MvxBundle(values), null, null);
        }

        internal static IMvxViewModel Load(MvxViewModelRequest request)
        {
            // The loader builds a view model of the request's type from its bundle, with null as
            // the saved state.
            return Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
        }

        /// <summary>
        /// Checks the probe before the deadline, so a probe that is already true passes at once.
        /// The probe is retried every 50 ms, and the test fails with "timed out" after 60 seconds.
        /// </summary>
        internal static void WaitFor(Func<bool> probe)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!probe())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                System.Threading.Thread.Sleep(50);
            }
        }

        internal class RecordingPresenter : IMvxViewPresenter
        {
            /// <summary>
            /// Added to under a lock in Show. Tests read Last() after their commands.
            /// </summary>
            public readonly List<MvxViewModelRequest> Requests = new List<MvxViewModelRequest>();

            /// <summary>
            /// Closed view models, recorded under a lock in the same way.
            /// </summary>
            public readonly List<IMvxViewModel> Closed = new List<IMvxViewModel>();

            public void Show(MvxViewModelRequest request)
            {
                lock (Requests)
                    Requests.Add(request);
            }

            public void Close(IMvxViewModel viewModel)
            {
                lock (Closed)
                    Closed.Add(viewModel);
            }
        }
    }
}
