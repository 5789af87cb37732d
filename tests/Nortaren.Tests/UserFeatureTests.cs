// Notes, collection files, sharing, info pages, settings, sign-in, the guide tour, access errors and appointments
// through the app's view models as NortarenApp joins them (set up as in ViewModelTests, against the CMS stand-in), and
// the reminders and the sign-out from the settings on a device of its own (as in BindingTests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.ApplicationObjects;
using Nortaren.Link;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.ServiceConsumers.Notifications;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Appointments;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.GuideTour;
using Nortaren.ViewModels.Info;
using Nortaren.ViewModels.Notes;
using Nortaren.ViewModels.Program.EventProfile;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class UserFeatureTests : IDisposable
    {
        /// <summary>
        /// Directory handed to the service host at construction. ServerAppointments reads
        /// appointments.json from it, so the assertions read what this test's own host wrote.
        /// </summary>
        private readonly string dataDir = TestEnvironment.CopyServiceData();
        private readonly IDisposable service;
        /// <summary>
        /// Records each Show request. Tests load the last recorded request to follow a navigation
        /// the way a view would.
        /// </summary>
        private readonly ViewModelTests.RecordingPresenter presenter = new ViewModelTests.RecordingPresenter();
        /// <summary>
        /// Filled by the ErrorReported handler under a lock, because the tests poll this list with
        /// WaitFor while reports come in.
        /// </summary>
        private readonly List<MessageEventArgs> errors = new List<MessageEventArgs>();
        /// <summary>
        /// Shown messages, which WaitForMessage searches under the same lock that the MessageShown
        /// handler takes.
        /// </summary>
        private readonly List<MessageEventArgs> messages = new List<MessageEventArgs>();

        /// <summary>
        /// Sets up the same container registrations as ViewModelTests, then loads the first
        /// conference, so each test starts with the conference data stored.
        /// </summary>
        public UserFeatureTests()
        {
            // Page view models of earlier tests, whose views are gone, no longer follow the conference updates.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Dispose stops this host again, so each test's host holds the shared port only for
            // that test.
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            // Navigation that resolves IMvxViewPresenter ends up in presenter.Requests, which the
            // tests read after running commands.
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(TestEnvironment.Inline);
            // The view dispatcher is given the same Inline object that is registered just above.
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(TestEnvironment.Inline));
            // Load resolves this loader to build view models from the recorded requests.
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            new NortarenApp();
            // LoadConference carries the selected language across the conference switch, so fixing
            // it here makes the English texts and images checked by the tests apply.
            SettingManager.SelectedLanguage = "en-Us";
            // The user answers yes to every prompt.
            var source = Mvx.Resolve<IMessageSource>();
            // These handlers on the resolved message source collect what the app reports, so tests
            // can assert on errors and messages instead of on dialogs.
            source.ErrorReported += (s, e) => { lock (errors) errors.Add(e); };
            source.MessageShown += (s, e) => { lock (messages) messages.Add(e); };
            source.PromptShown += (s, e) => e.Callback(true);
            // Runs the registration, manifest and conference updates against the host and leaves
            // the first conference current.
            ViewModelTests.LoadConference();
        }

        /// <summary>
        /// The order matters: pending votes and the sign-out reach the host while it still runs.
        /// The finally stops the host even if either of them throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Every ExpertInfoViewModel queues the expert's vote; it goes to the stand-in before the stand-in stops.
                TestEnvironment.WaitForVotesSent();
                // Logout runs only when someone is signed in, which covers tests that never call
                // SignIn and tests that already signed out.
                if (AuthenticationManager.IsUserAuthenticated)
                    AuthenticationManager.Instance.Logout();
            }
            finally
            {
                service.Dispose();
                // This test's page view models, whose views are gone, no longer follow the conference updates.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Writes a note from an event's profile, then follows it to the notes list and to the
        /// exported digest.
        /// </summary>
        [Fact]
        public void NoteWrittenOnAnEventShowsInTheNotesListAndItsDigest()
        {
            // The title read straight from storage is the expected header of the note and the
            // expected heading in the digest.
            var title = DataManager.GetItem(1, "Events").GetValue<string>("Title");
            var profile = (EventProfilePageViewModel)Load(ViewModelTests.Request<EventProfilePageViewModel>("id", "1", "collectionName", "Events"));
            profile.EditNoteCommand.Execute(null);
            // EditNoteCommand presents the note page. Loading its recorded request gives the note
            // view model, and the header check below shows it belongs to event 1.
            var note = (NoteViewModel)Load(presenter.Requests.Last());
            note.Text = "Ask about city data licences";
            note.Save.Execute(null);

            var notes = (NotesListViewModel)Load(ViewModelTests.Request<NotesListViewModel>());
            // Single with a predicate fails if no item, or more than one item, has the note's
            // text.
            var shown = Assert.Single(notes.ItemsViewModel.Items, o => o.Text == note.Text);
            Assert.Equal(title, shown.Header);
            notes.ExportDigestCommand.Execute(null);
            var digest = (NotesDigestViewModel)Load(presenter.Requests.Last());
            // The title followed by a closing h2 tag shows that the HTML version renders the event
            // title as a heading.
            Assert.Contains(title + "</h2>", digest.HtmlText);
            Assert.Contains(note.Text, digest.PlainText);
        }

        [Fact]
        public void CollectionFilesListsTheDocumentsOfTheCollectionsUrls()
        {
            // collectionName selects the collection whose items supply the files.
            var files = (CollectionFilesListViewModel)Load(ViewModelTests.Request<CollectionFilesListViewModel>("collectionName", "Events"));
            // Files is read only after an explicit UpdateData.
            files.UpdateData();

            var file = Assert.Single(files.Files);
            Assert.Equal("Keynote slides", file.Name);
            Assert.Equal(LinkType.FilePdf, file.Type);
            // EndsWith keeps the check independent of the host address and port at the start of
            // the URL.
            Assert.EndsWith("/files/keynote.pdf", file.Url);
        }

        [Fact]
        public void ExpertShareReachesTheShareSourceWithTheMetadataTextAndLink()
        {
            // The handler is attached before the command runs. The shares are read right after
            // Execute, so ShareShown is expected to fire synchronously.
            var shares = new List<ShareEventArgs>();
            Mvx.Resolve<IShareSource>().ShareShown += (s, e) => shares.Add(e);
            // Built directly from stored participant 1, without a request or a navigation.
            var expert = new ExpertInfoViewModel(DataManager.GetItem(1, "Participants"));

            expert.ShareCommand.Execute(null);

            var share = Assert.Single(shares);
            Assert.Equal("", share.Subject);
            Assert.StartsWith("Anna Petrova, ", share.Text);
            Assert.EndsWith(": meet me at Nortaren Summit 2027", share.Text);
            // The link ends in the collection name and the item ID, here Participants/1.
            Assert.Equal("http://apps.eventhub.example/nortaren2027/Participants/1", share.Link);
        }

        [Fact]
        public void InfoPagesShowTheStoredPages()
        {
            // Bundle values are strings, as a view would pass them. infoPageType selects the about
            // pages.
            var about = (InfoPagesViewModel)Load(ViewModelTests.Request<InfoPagesViewModel>("infoPageType", "AboutPages", "blockFlayoutGestures", "false", "canZoom", "false"));
            Assert.Equal("About the summit", about.PageTitle);
            // The body shown is the stored Metadata value of the AboutPage parameter.
            Assert.Equal(DataManager.GetItemValue<string>("Parameter", "AboutPage", "Metadata"), about.InfoPage);
            Assert.EndsWith("/files/about.html", about.Url);

            // The modern page takes the collection and the IDs of its pages, here a single page
            // with ID 3.
            var travel = (InfoPagesModernViewModel)Load(ViewModelTests.Request<InfoPagesModernViewModel>("collectionName", "InfoPages", "infoPagesIds", "3",
                "forceCollectionUpdate", "false", "useLocalBrowser", "true"));
            Assert.Equal("Getting there", travel.PageTitle);
            Assert.Contains("Tram 2 or 3 to Harbour Square", travel.InfoPage);
        }

        [Fact]
        public void LanguageChangeOpensTheLoadingPageWithBothLanguagesAndSwitchesPersist()
        {
            var settings = (SettingsPageViewModel)Load(ViewModelTests.Request<SettingsPageViewModel>());
            // The finally restores English strings and turns notifications back on, so tests that
            // run later in the same process see the usual settings.
            try
            {
                // Index 1 of the language choices leads to ru-Ru, as the loading request's
                // newLanguage shows.
                settings.SelectionChangedCommand.Execute(1);

                // The language is not switched in place. The change navigates to the loading page
                // and passes the new and previous language as parameters.
                var loading = presenter.Requests.Last();
                Assert.Equal(typeof(LoadingPageViewModel), loading.ViewModelType);
                Assert.Equal("ru-Ru", loading.ParameterValues["newLanguage"]);
                Assert.Equal("en-Us", loading.ParameterValues["previousLanguage"]);

                settings.NotificationsSwitcher = false;
                // A freshly loaded settings page reading false shows the switch was saved, and not
                // only held by the first view model.
                Assert.False(((SettingsPageViewModel)Load(ViewModelTests.Request<SettingsPageViewModel>())).NotificationsSwitcher);
            }
            finally
            {
                LocalizationStrings.Instance.SetStringsLanguage("en-Us");
                SettingManager.NotificationsSwitcher = true;
            }
        }

        [Fact]
        public void LoginWithAParticipantsCodeAuthenticatesAndLogoutForgetsIt()
        {
            // Code 2222 belongs to participant 2 in the served data.
            SignIn("2222");
            Assert.True(AuthenticationManager.IsUserAuthenticated);
            Assert.Equal(2, AuthenticationManager.CurrentUserId);
            // Signing in also stores the participant's last name as a setting.
            Assert.Equal("Miller", SettingManager.GetSetting<string>("LastName"));
            // The code is kept only in its encrypted form, which a return to the conference takes over as it is.
            var storedCode = DataManager.GetSystemItems(AuthenticationManager.ConferenceUsersTableName)
                .First(o => o.GetValue<string>("InternalConferenceName") == SettingManager.CurrentConferenceInternalName).GetValue<string>("Passcode");
            Assert.NotEqual("2222", storedCode);
            AuthenticationManager.UppdateCurrentUser();
            // After UppdateCurrentUser, the UserPass setting holds the encrypted value from the
            // conference users table, not the typed code.
            Assert.Equal(storedCode, SettingManager.GetSetting<string>("UserPass"));

            var settings = (SettingsPageViewModel)Load(ViewModelTests.Request<SettingsPageViewModel>());
            // The logout button is visible while signed in. It is checked again after the logout.
            Assert.True(settings.LogoutButtonVisibility);
            settings.Logout.Execute(null);
            // Logout finishes asynchronously. IsLoading turning false marks its end before the
            // checks run.
            ViewModelTests.WaitFor(() => !settings.IsLoading);
            Assert.False(AuthenticationManager.IsUserAuthenticated);
            Assert.False(settings.LogoutButtonVisibility);
        }

        [Fact]
        public void WrongCodeReportsAnErrorAndSkippingCounts()
        {
            // Code 0000 matches no participant, so the sign-in fails.
            SignIn("0000");
            Assert.False(AuthenticationManager.IsUserAuthenticated);
            // The page is no longer busy just before it reports the error.
            ViewModelTests.WaitFor(() => errors.Count > 0);
            Assert.Equal(LocalizationStrings.Instance.AuthenticationFailedErrorMessage, Assert.Single(errors).Message);

            // The skip count is read before and after skipping, so the check holds whatever count
            // earlier tests left stored.
            var skipped = AuthenticationManager.Instance.LoadSkipInfo();
            // This page passes enableSkipCounting true, unlike the pages opened by SignIn, which
            // pass false.
            var skipping = (AuthenticationViewModel)Load(ViewModelTests.Request<AuthenticationViewModel>("enableSkipCounting", "true", "isNavigatedFromSettingPage", "true"));
            skipping.SkipAuthentication.Execute(null);
            Assert.Equal(skipped + 1, AuthenticationManager.Instance.LoadSkipInfo());
        }

        [Fact]
        public void GuideTourFromSettingsShowsTheAppsPagesInTheLanguage()
        {
            ((SettingsPageViewModel)Load(ViewModelTests.Request<SettingsPageViewModel>())).StartGuideTour.Execute(null);
            // StartGuideTour presents the tour page. Its recorded request is loaded here.
            var tour = (GuideTourViewModel)Load(presenter.Requests.Last());

            // The image names carry the suffix of the language selected in the constructor.
            Assert.Equal(new[] { "guide1_en.png", "guide2_en.png" }, tour.WelcomeTourImages);
            // Each name, without its extension, must be a field of the generated Resource.Drawable
            // class, so the app ships a drawable with that name.
            foreach (var image in tour.WelcomeTourImages)
                Assert.NotNull(typeof(Resource.Drawable).GetField(Path.GetFileNameWithoutExtension(image)));
        }

        [Fact]
        public void AccessErrorIsReportedToMessageSubscribers()
        {
            // A participant without HyperlinksAccess opens a document.
            SignIn("5555");
            var files = (CollectionFilesListViewModel)Load(ViewModelTests.Request<CollectionFilesListViewModel>("collectionName", "Events"));
            files.UpdateData();

            // Single also checks that the page still lists exactly one file for this participant.
            files.Files.Single().TapCommand.Execute(null);

            // The error arrives after the tap returns, so the test polls for it.
            ViewModelTests.WaitFor(() => errors.Count > 0);
            Assert.Equal(LocalizationStrings.Instance.AccessManagerFilesAccessError, Assert.Single(errors).Message);
        }

        [Fact]
        public void AppointmentsListTheUsersMeetingsAndAnInvitationIsAccepted()
        {
            // Code 1111 is participant 1. Its single appointment in the served data is expected to
            // be incoming, with participant 4 as NotMe.
            SignIn("1111");
            var list = (AppointmentsListPageViewModel)Load(ViewModelTests.Request<AppointmentsListPageViewModel>());
            // UpdateFromService fills the list later, so the test polls until Items exists and
            // holds one entry.
            list.UpdateFromService();
            ViewModelTests.WaitFor(() => list.ItemsViewModel.Items != null && list.ItemsViewModel.Items.Count == 1);
            var invitation = list.ItemsViewModel.Items.Single();
            Assert.Equal(AppointmentInfoViewModel.State.Incoming, invitation.Status);
            Assert.Equal(4, invitation.NotMe.Item.ID);

            invitation.TapCommand.Execute(null);
            var profile = (AppointmentProfilePageViewModel)Load(presenter.Requests.Last());
            profile.UpdateData();
            Assert.True(profile.IsAcceptVisible);
            profile.AcceptCommand.Execute(null);
            // The success message signals that the host has answered. Only then is the host's file
            // read for the new status.
            WaitForMessage(LocalizationStrings.Instance.AppointmentAcceptSuccess);
            Assert.Equal("approved", (string)ServerAppointments().Single(o => (long)o["Id"] == 1)["Status"]);
        }

        [Fact]
        public void AppointmentRequestedInAFreeRoomIsSentAndCanBeCancelled()
        {
            SignIn("1111");
            // Asking for a meeting from participant 2's profile presents a request page, which
            // participant 1 sends.
            new ExpertInfoViewModel(DataManager.GetItem(2, "Participants")).AppointmentCommand.Execute(null);
            var request = (AppointmentProfilePageViewModel)Load(presenter.Requests.Last());
            request.UpdateData();
            // AvalibleTimes is filled asynchronously. SelectedDate is compared later, so the test
            // waits for the times and for loading to end first.
            ViewModelTests.WaitFor(() => request.AvalibleTimes != null && !request.IsLoading);
            // The room chooser is presented next. Tapping its first room puts that room on the
            // request, as the AreaId check below confirms.
            request.SelectAreaCommand.Execute(null);
            var rooms = (AppointmentsAreaChooserViewModel)Load(presenter.Requests.Last());
            rooms.UpdateData();
            var room = rooms.ItemsViewModel.Items.First();
            room.TapCommand.Execute(null);
            request.SendCommand.Execute(null);
            WaitForMessage(LocalizationStrings.Instance.AppointmentCreateSuccess);

            // The sent appointment is found in the host's file by its initiator, participant 1,
            // and its participant, participant 2.
            var sent = ServerAppointments().Single(o => (long)o["InitiatorParticipantId"] == 1 && (long)o["ParticipantId"] == 2);
            Assert.Equal(room.Item.ID, (long)sent["AreaId"]);
            Assert.Equal(request.SelectedDate, (DateTime)sent["StartDateTime"]);
            // The host's record reaches the local Appointments table later, so the profile is
            // opened by ID only once the record is there.
            ViewModelTests.WaitFor(() => DataManager.GetSystemItem((long)sent["Id"], "Appointments") != null);
            // AppointmentId is passed as a string, like every value in the bundle.
            var profile = (AppointmentProfilePageViewModel)Load(ViewModelTests.Request<AppointmentProfilePageViewModel>("AppointmentId", sent["Id"].ToString()));
            profile.UpdateData();
            Assert.True(profile.IsCancelVisible);
            profile.CancelCommand.Execute(null);
            WaitForMessage(LocalizationStrings.Instance.AppointmentCancelSuccess);
            // Cancelling keeps the record in the host's file and sets its status to Finished.
            Assert.Equal("Finished", (string)ServerAppointments().Single(o => (long)o["Id"] == (long)sent["Id"])["Status"]);
        }

        /// <summary>
        /// Polls until a shown message with exactly this text has been recorded, taking the same
        /// lock as the MessageShown handler.
        /// </summary>
        private void WaitForMessage(string message)
        {
            ViewModelTests.WaitFor(() => { lock (messages) return messages.Any(o => o.Message == message); });
        }

        /// <summary>
        /// Parses the host's appointments.json afresh on each call, so each check sees the latest
        /// writes.
        /// </summary>
        private List<JsonNode> ServerAppointments()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "appointments.json"))).AsArray().ToList();
        }

        /// <summary>
        /// Opens the sign-in page as from Settings, with skip counting off, submits the code and
        /// waits until the page is no longer busy. The callers check the outcome.
        /// </summary>
        private AuthenticationViewModel SignIn(string code)
        {
            var page = (AuthenticationViewModel)Load(ViewModelTests.Request<AuthenticationViewModel>("enableSkipCounting", "false", "isNavigatedFromSettingPage", "true"));
            page.PassCode = code;
            page.DoAuthentication.Execute(null);
            ViewModelTests.WaitFor(() => page.IsNotBusy);
            return page;
        }

        /// <summary>
        /// A shortcut to the shared loader helper in ViewModelTests.
        /// </summary>
        private static IMvxViewModel Load(MvxViewModelRequest request)
        {
            return ViewModelTests.Load(request);
        }
    }

    /// <summary>
    /// Each test hands a scenario type to DroidStartTests.RunOnNewDevice. Both scenario classes
    /// below have a static Run.
    /// </summary>
    public class ReminderAndSignOutDeviceTests
    {
        [Fact]
        public void FavouringAnUpcomingEventSetsItsReminderAndUnfavouringCancelsIt()
        {
            DroidStartTests.RunOnNewDevice(typeof(EventReminders));
        }

        [Fact]
        public void SignOutFromSettingsShownAgainAfterTheSignInLeavesNoProgressDialog()
        {
            DroidStartTests.RunOnNewDevice(typeof(SettingsSignOut));
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the app starts and opens a conference as in BindingTests,
    /// then an event of the programme is liked, which the menu's badge counts past the sign-in, its reminder goes and comes
    /// back with the settings' notification switch, and it is unliked.
    /// </summary>
    public static class EventReminders
    {
        public static void Run()
        {
            // The service started here is stopped in the finally, whatever fails in between.
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();

                var keynote = new EventInfoViewModel(DataManager.GetItem(1, "Events"));
                // The expected trigger is the event start minus the reminder lead time, in Unix
                // milliseconds. For example, a 10:00 start with a 15-minute lead gives the
                // milliseconds of 9:45.
                var reminderAt = new DateTimeOffset(keynote.Item.GetValue<DateTime>("DateBegin") - SettingManager.RemindBeforeTime).ToUnixTimeMilliseconds();
                // Commands run on the device's UI thread, as a tap would.
                Device.UiThread.Invoke(() => keynote.LikeCommand.Execute(null));
                // The alarm of event 1 is found by the ID extra on its intent, and WaitFor returns
                // it once it exists.
                var alarm = DroidStart.WaitFor(() => Device.Alarms.FirstOrDefault(o => o.Operation.Intent.Extras.GetLong(NotificationExecutor.IdExtra) == 1));
                // The event is liked on the loading page. Starting from there leads to the sign-in
                // page, and skipping the sign-in reaches the menu.
                Device.UiThread.Invoke(() => ((LoadingPageView)DroidStart.ShownFragment(container)).ViewModel.StartCommand.Execute(null));
                var signIn = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as AuthenticationPageView);
                Device.UiThread.Invoke(() => signIn.ViewModel.SkipAuthentication.Execute(null));
                // Declared first and assigned afterwards so that the lambda can call itself. It
                // yields a view followed by all of its descendants, depth first.
                Func<View, IEnumerable<View>> views = null;
                views = v => new[] { v }.Concat(v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => views(g.GetChildAt(i))) : new View[0]);
                // A Programme item showing indicator 1 means the badge counts the liked event
                // after the sign-in was skipped.
                DroidStart.WaitFor(() => views(container.Window.DecorView).OfType<MainMenuItemControl>().FirstOrDefault(o => o.MenuText == "Programme" && o.IndicatorText == "1"));
                Assert.Equal(reminderAt, alarm.TriggerAtMillis);
                Assert.Equal(keynote.Item.GetValue<string>("Title"), alarm.Operation.Intent.Extras.GetString(NotificationExecutor.TitleExtra));

                // The settings' notification switch cancels the reminder and sets it again.
                var settings = new SettingsPageViewModel();
                Device.UiThread.Invoke(() => settings.NotificationsSwitcher = false);
                Assert.DoesNotContain(Device.Alarms, o => o.Operation.Intent.Extras.GetLong(NotificationExecutor.IdExtra) == 1);
                Device.UiThread.Invoke(() => settings.NotificationsSwitcher = true);
                Assert.Contains(Device.Alarms, o => o.Operation.Intent.Extras.GetLong(NotificationExecutor.IdExtra) == 1);

                // Liking again removes the like, and the alarm of event 1 goes with it.
                Device.UiThread.Invoke(() => keynote.LikeCommand.Execute(null));
                Assert.DoesNotContain(Device.Alarms, o => o.Operation.Intent.Extras.GetLong(NotificationExecutor.IdExtra) == 1);
                // Queued votes are sent before the finally stops the host.
                TestEnvironment.WaitForVotesSent();
                // No errors may be recorded on the device during the whole scenario.
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: Settings opens the sign-in page, which goes back to Settings
    /// once signed in; the sign-out there shows its progress dialog and closes it.
    /// </summary>
    public static class SettingsSignOut
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                // ShowPage returns the settings view, whose ViewModel drives the rest of the
                // scenario.
                var settings = DroidStart.ShowPage<SettingPageView>(container, typeof(SettingsPageViewModel));
                Device.UiThread.Invoke(() => settings.ViewModel.GoAuthentication.Execute(null));
                var signIn = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as AuthenticationPageView);
                Device.UiThread.Invoke(() => { signIn.ViewModel.PassCode = "1111"; signIn.ViewModel.DoAuthentication.Execute(null); });
                // WaitFor needs a non-null result, so the probe returns the settings view once it
                // is shown again and null until then.
                DroidStart.WaitFor(() => DroidStart.ShownFragment(container) == settings ? settings : null);

                Device.UiThread.Invoke(() => settings.ViewModel.Logout.Execute(null));
                // Logout asks for confirmation in an alert dialog. SingleOrDefault throws if more
                // than one is open.
                var confirm = DroidStart.WaitFor(() => Device.Dialogs.OfType<AlertDialog>().SingleOrDefault());
                Device.UiThread.Invoke(() => confirm.PerformButtonClick((int)DialogButtonType.Positive));
                // The logout is over once the button is hidden and loading has stopped.
                DroidStart.WaitFor(() => settings.ViewModel.LogoutButtonVisibility || settings.ViewModel.IsLoading ? null : settings);
                // Any UI work still queued runs before the dialog list is checked.
                Device.UiThread.WaitIdle();
                Assert.Empty(Device.Dialogs);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }
}
