// The event questions, messages, experts, areas, catalog and news pages through the app's own view models as
// NortarenApp joins them: each test starts from a new install over a fresh copy of the CMS stand-in's data, loads the
// first conference, builds a view model from a request as a view does, calls UpdateData as the view's OnStart does and
// checks what the page shows or what the stand-in stored.
// The tweet of a news post runs on a device of its own (as in ReminderAndSignOutDeviceTests), through the posting page's layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid.Plugins;
using Nortaren.Mobile.Droid.Views.News;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.News;
using Nortaren.ViewModels.Program.EventProfile;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    /// <summary>
    /// For each test, the fixture gives a fresh data copy and service, Mvx registrations, a new app
    /// object, an emptied database and the first conference loaded. Dispose waits for votes and
    /// undoes the signed-in flag.
    /// </summary>
    public class ContentPageTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the copy exists when the
        /// service starts on it.
        /// </summary>
        private readonly string dataDir = TestEnvironment.CopyServiceData();
        private readonly IDisposable service;
        /// <summary>
        /// Records the requests pages make and the view models they close. OpenLastRequest and the
        /// close check read these.
        /// </summary>
        private readonly ViewModelTests.RecordingPresenter presenter = new ViewModelTests.RecordingPresenter();

        public ContentPageTests()
        {
            // This service gets no chat port, because these pages do not use the chat.
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            // These are registered in Mvx before the app object is built.
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(TestEnvironment.Inline);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(TestEnvironment.Inline));
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            new NortarenApp();
            TestEnvironment.StopBanners();
            // The database and cache are shared by the tests in this process, so both are emptied
            // to keep earlier tests' data out.
            EntitiesManager.RecreateDataBase();
            DBCache.InvalidateCache();
            // App objects of earlier tests still listen to the static update events and load the current conference:
            // let that be the one loaded here, and let any such update end before the test.
            SettingManager.CurrentConferenceInternalName = "nortaren2027";
            SettingManager.SelectedLanguage = "en-Us";
            ViewModelTests.LoadConference();
            // Nothing may be left updating when the test starts.
            ViewModelTests.WaitFor(() => !UpdateManager.IsConferenceUpdating);
        }

        public void Dispose()
        {
            try
            {
                // Votes still being sent must finish before the service and its folder go away.
                // finally disposes both even if this wait or the reset throws.
                TestEnvironment.WaitForVotesSent();
                SettingManager.SetSetting("IsAuthenticated", false);
            }
            finally
            {
                service.Dispose();
                Directory.Delete(dataDir, true);
            }
        }

        /// <summary>
        /// Builds a request from key and value pairs as a view receives them, loads the view model
        /// through the loader, and calls UpdateData as OnStart does.
        /// </summary>
        private static T Open<T>(params string[] keysAndValues) where T : BasePageViewModel
        {
            var viewModel = (T)ViewModelTests.Load(ViewModelTests.Request<T>(keysAndValues));
            viewModel.UpdateData();
            return viewModel;
        }

        private IMvxViewModel OpenLastRequest()
        {
            // The last request the presenter recorded, that is, the page a command just asked to
            // show. The cast throws if it is not a page view model.
            var viewModel = ViewModelTests.Load(presenter.Requests.Last());
            ((BasePageViewModel)viewModel).UpdateData();
            return viewModel;
        }

        private JsonArray Server(string file)
        {
            // The stand-in rewrites its files in place: a read while it writes is tried again.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, file))).AsArray();
                }
                catch (Exception e) when ((e is System.Text.Json.JsonException || e is IOException) && attempt < 50)
                {
                    System.Threading.Thread.Sleep(20);
                }
            }
        }

        [Fact]
        public void EventQuestionsAreListedByLikesAndALikeReachesTheServer()
        {
            var profile = Open<EventProfilePageViewModel>("id", "1", "collectionName", "Events");
            // The questions and their vote counts load after UpdateData, so the wait includes the
            // count that puts the first question first.
            ViewModelTests.WaitFor(() => profile.QuestionsCollection.Items != null && profile.QuestionsCollection.Items.Count == 2
                && profile.QuestionsCollection.Items[0].RatingVotesCount == 1);
            Assert.True(profile.IsQuestionsAwailible);
            Assert.Equal(new[] { "Which open datasets do you recommend for a start?", "Will the slides be shared after the talk?" },
                profile.QuestionsCollection.Items.Select(q => q.Message));

            var question = profile.QuestionsCollection.Items[1];
            // The like shows at once on the page, taking the second question from no votes to one,
            // before it reaches the service.
            question.RatingCommand.Execute(null);
            Assert.True(question.IsLiked);
            Assert.Equal(1, question.RatingVotesCount);
            // The vote is matched on the service by collection, the question's id and this
            // install's user id.
            ViewModelTests.WaitFor(() => Server("votes.json").Any(v => v["Collection"].GetValue<string>() == "EventComments"
                && v["ItemId"].GetValue<long>() == question.Item.ID && v["UserId"].GetValue<string>() == SettingManager.MobileUserId.ToString()));
        }

        [Fact]
        public void QuestionAskedFromTheEventProfileIsStoredOnTheServer()
        {
            // Set before the profile is built, since this test asks the question signed in.
            SettingManager.SetSetting("IsAuthenticated", true);
            var profile = Open<EventProfilePageViewModel>("id", "6", "collectionName", "Events");
            profile.SendQuestionCommand.Execute(null);

            // The question command only requests the form, so the form is loaded from the
            // presenter's last request.
            var form = (SendExpertMessageViewModel)OpenLastRequest();
            form.UserFirstName = "Ada";
            form.UserLastName = "Lovelace";
            form.UserEmail = "ada@example.org";
            form.Message = "Is the closing panel recorded?";
            form.SendCommand.Execute(null);

            // The stored question must carry the event, the text and the first and last name
            // joined with a space.
            ViewModelTests.WaitFor(() => Server("nortaren2027/EventComments.json").Any(q => q["Event"].GetValue<long>() == 6
                && q["MessageText"].GetValue<string>() == "Is the closing panel recorded?" && q["Author"].GetValue<string>() == "Ada Lovelace"));
        }

        [Fact]
        public void MessageToAParticipantIsStoredOnTheServer()
        {
            var form = Open<SendExpertMessageViewModel>("itemId", "1", "collectionName", "Participants", "isEvent", "False");
            form.UserFirstName = "Ada";
            form.UserLastName = "Lovelace";
            form.UserEmail = "ada@example.org";
            form.Message = "Could we meet after your talk?";
            // The form stays usable after a send, so the second message below goes through the
            // same view model.
            form.SendCommand.Execute(null);

            ViewModelTests.WaitFor(() => Server("participantMessages.json").Any(m => m["ParticipantId"].GetValue<long>() == 1
                && m["MessageText"].GetValue<string>() == "Could we meet after your talk?" && m["SenderEmail"].GetValue<string>() == "ada@example.org"));

            // An address with a tag and a longer domain ending is as valid.
            form.UserEmail = "ada+summit@lovelace.online";
            form.Message = "Or at the reception?";
            form.SendCommand.Execute(null);
            ViewModelTests.WaitFor(() => Server("participantMessages.json").Any(m => m["SenderEmail"].GetValue<string>() == "ada+summit@lovelace.online"));
        }

        [Fact]
        public void ExpertsAreGroupedByTypeAndInitialAndSearchNarrowsTheGroup()
        {
            var experts = Open<ExpertListPageViewModel>("collectionName", "Participants", "expertsGroups", "ParticipantsGroups",
                "typeKey", "Guest", "expertTagsCollectionName", "ParticipantTags", "isFavoritesView", "False");

            Assert.Equal("Guests", experts.SelectedParticipationGroup.GroupKey);
            Assert.Equal(new[] { "C", "I" }, experts.SelectedParticipationGroup.GropedItems.Select(g => g.Key));
            Assert.Equal(new[] { "Chen", "Ivanova" }, experts.SelectedParticipationGroup.GropedItems
                .SelectMany(g => g.GetItems()).Select(e => e.Item.GetValue<string>("LastName")));

            experts.SearchText = "baltic";
            // Search results are polled, because the narrowed group may appear later than the
            // assignment.
            ViewModelTests.WaitFor(() => experts.SelectedParticipationGroup.GropedItems.SelectMany(g => g.GetItems()).Count() == 1);
            Assert.Equal("Ivanova", experts.SelectedParticipationGroup.GropedItems.Single().GetItems().Single().Item.GetValue<string>("LastName"));

            // A guest known by one name only is listed under '#'.
            var chen = DataManager.GetItem(4, "Participants");
            chen.Fields["LastName"].Value = "";
            DataManager.SaveItem(chen);
            var withOneName = Open<ExpertListPageViewModel>("collectionName", "Participants", "expertsGroups", "ParticipantsGroups",
                "typeKey", "Guest", "expertTagsCollectionName", "ParticipantTags", "isFavoritesView", "False");
            Assert.Equal(new[] { "#", "I" }, withOneName.SelectedParticipationGroup.GropedItems.Select(g => g.Key));
        }

        [Fact]
        public void ExpertProfileShowsTheBioTheirEventsAndTheLikeCount()
        {
            var list = Open<ExpertListPageViewModel>("collectionName", "Participants", "expertsGroups", "SpeakersGroups",
                "typeKey", "Speaker", "expertTagsCollectionName", "ParticipantTags", "isFavoritesView", "False");
            // Speaker 1 is found across all initial groups and tapped, which makes the profile
            // request.
            list.SelectedParticipationGroup.GropedItems.SelectMany(g => g.GetItems()).Single(e => e.Item.ID == 1).TapCommand.Execute(null);

            var profile = (ExpertProfilePageViewModel)OpenLastRequest();
            Assert.Equal("Petrova", profile.Expert.GetValue<string>("LastName"));
            Assert.False(string.IsNullOrWhiteSpace(profile.Expert.GetValue<string>("Bio")));
            // The events and the like count load after UpdateData, so both are waited for.
            ViewModelTests.WaitFor(() => profile.EventsGroupedCollection.SourceEvents != null && profile.ExpertInfoViewModel.RatingVotesCount == 2);
            // The ids are sorted because the order of the source events is not checked.
            Assert.Equal(new long[] { 1, 3, 5, 6 }, profile.EventsGroupedCollection.SourceEvents.Select(e => e.ID).OrderBy(id => id));
        }

        [Fact]
        public void AreasListShowsTheRootVenuesAndAVenueOpensWithItsHalls()
        {
            var areas = Open<AreasListPageViewModel>("id", "0", "collectionName", "Areas");
            Assert.Equal(new[] { "Harbour Congress Centre", "Harbour Hotel" }, areas.ItemsViewModel.Items.Select(a => a.Item.GetValue<string>("Title")));

            areas.ItemsViewModel.Items[0].TapCommand.Execute(null);
            var venue = (AreaProfilePageViewModel)OpenLastRequest();
            Assert.Equal(new[] { "Main Hall", "Workshop Room A", "Meeting Lounge", "Expo Hall" },
                venue.ItemsViewModel.Items.Select(a => a.Item.GetValue<string>("Title")));
        }

        [Fact]
        public void AreaProfileShowsTheAreaAndTheEventsHeldThere()
        {
            var hall = Open<AreaProfilePageViewModel>("id", "2", "collectionName", "Areas");
            Assert.Equal("Main Hall", hall.Area.GetValue<string>("Title"));
            ViewModelTests.WaitFor(() => hall.EventsGroupedCollection.SourceEvents != null);
            // The hall lists events 1, 2 and 6, while the venue below it lists all six.
            Assert.Equal(new long[] { 1, 2, 6 }, hall.EventsGroupedCollection.SourceEvents.Select(e => e.ID).OrderBy(id => id));

            var venue = Open<AreaProfilePageViewModel>("id", "1", "collectionName", "Areas");
            ViewModelTests.WaitFor(() => venue.EventsGroupedCollection.SourceEvents != null);
            Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6 }, venue.EventsGroupedCollection.SourceEvents.Select(e => e.ID).OrderBy(id => id));

            // An update that removes the area closes its page.
            DataManager.DeleteItem(2, "Areas");
            hall.UpdateData();
            Assert.Contains(hall, presenter.Closed);
        }

        [Fact]
        public void CatalogListsTheRootItemsByCategory()
        {
            var catalog = Open<CatalogPageViewModel>("collectionName", "Catalog", "catalogTagsCollectionName", "CatalogTags",
                "showFavBtn", "True", "showSchemeBtn", "True", "isFavoritesView", "False");

            // Categories are sorted before comparing, so only their set is checked.
            Assert.Equal(new[] { "Exhibitors", "Gallery", "Partners" }, catalog.CatalogItemsList.Categories.OrderBy(c => c));
            Assert.Equal(new[] { "Nortaren Labs", "Northwind Data" },
                catalog.CatalogItemsList.CurrentCatalogItemsGroup.Select(i => i.Item.GetValue<string>("Title")));
            // The command takes the index of the chosen category in Categories.
            catalog.CatalogItemsList.CategorySelectionChangedCommand.Execute(catalog.CatalogItemsList.Categories.IndexOf("Partners"));
            Assert.Equal("Open Cities", catalog.CatalogItemsList.CurrentCatalogItemsGroup.Single().Item.GetValue<string>("Title"));
        }

        [Fact]
        public void CatalogItemOpensItsProfileWithContactsAndLinks()
        {
            var catalog = Open<CatalogPageViewModel>("collectionName", "Catalog", "catalogTagsCollectionName", "CatalogTags",
                "showFavBtn", "True", "showSchemeBtn", "True", "isFavoritesView", "False");
            catalog.CatalogItemsList.CurrentCatalogItemsGroup.First(i => i.Item.ID == 1).TapCommand.Execute(null);

            var profile = (CatalogItemProfilePageViewModel)OpenLastRequest();
            Assert.Equal("Nortaren Labs", profile.Info.Item.GetValue<string>("Title"));
            Assert.Equal("Petrova", profile.ContactsCollection.Items.Single().Item.GetValue<string>("LastName"));
            Assert.True(profile.IsVisibleLinks);
        }

        [Fact]
        public void RatedCatalogItemIsListedInTheCatalogsFavourites()
        {
            var catalog = Open<CatalogPageViewModel>("collectionName", "Catalog", "catalogTagsCollectionName", "CatalogTags",
                "showFavBtn", "True", "showSchemeBtn", "True", "isFavoritesView", "False");
            // Rating item 2 with 4.0 is what puts it among the favourites.
            catalog.CatalogItemsList.CurrentCatalogItemsGroup.First(i => i.Item.ID == 2).RatingCommand.Execute(4.0);

            // The same catalog opened as the favourites view lists only the rated item.
            var favourites = Open<CatalogPageViewModel>("collectionName", "Catalog", "catalogTagsCollectionName", "CatalogTags",
                "showFavBtn", "True", "showSchemeBtn", "True", "isFavoritesView", "True");
            Assert.Equal("Northwind Data", favourites.CatalogItemsList.CurrentCatalogItemsGroup.Single().Item.GetValue<string>("Title"));
        }

        [Fact]
        public void NewsFeedListsTheNewsNewestFirstAndRefreshBringsANewItem()
        {
            var feed = Open<NewsListPageViewModel>("collectionName", "News", "allowAddNews", "true", "isPhotoFeed", "False");
            Assert.Equal(new long[] { 3, 2, 1 }, feed.ItemsViewModel.Items.Select(n => n.Item.ID));

            var news = Server("nortaren2027/News.json");
            // The new item's ModifiedAt is set one second ahead of now.
            news.Add(new JsonObject { ["Id"] = 4, ["ModifiedAt"] = DateTime.UtcNow.AddSeconds(1).ToString("o"),
                ["PublicationDate"] = "2027-06-10T08:00:00", ["Title"] = "Doors open at 8", ["Author"] = "Organisers", ["Text"] = "See you soon." });
            File.WriteAllText(Path.Combine(dataDir, "nortaren2027/News.json"), news.ToJsonString());
            // After this pause that ModifiedAt lies in the past by the time the refresh asks for
            // news.
            System.Threading.Thread.Sleep(1100);

            feed.RefreshNewsCommand.Execute(null);
            // The refresh runs asynchronously, so the wait is for IsRefreshing to clear.
            ViewModelTests.WaitFor(() => !feed.IsRefreshing);
            Assert.Equal(new long[] { 4, 3, 2, 1 }, feed.ItemsViewModel.Items.Select(n => n.Item.ID));
            Assert.Equal("Doors open at 8", feed.ItemsViewModel.Items[0].NewsBody);
        }

        [Fact]
        public void NewsItemOpensItsPageWithTheStoredText()
        {
            var feed = Open<NewsListPageViewModel>("collectionName", "News", "allowAddNews", "false", "isPhotoFeed", "False");
            feed.ItemsViewModel.Items.Single(n => n.Item.ID == 2).TapCommand.Execute(null);

            var page = (NewsProfilePageViewModel)OpenLastRequest();
            Assert.Equal(2, page.NewsInfo.Item.ID);
            Assert.Contains("First speakers announced", page.NewsHtmlText);
            Assert.Contains("<p>Anna Petrova opens the summit.</p>", page.NewsHtmlText);
        }

        [Fact]
        public void NewsPostedFromTheFeedComesBackWithTheNextUpdate()
        {
            SettingManager.SetSetting("IsAuthenticated", true);
            var feed = Open<NewsListPageViewModel>("collectionName", "News", "allowAddNews", "true", "isPhotoFeed", "False");
            feed.AddNews.Execute(null);

            var form = (SendNewsViewModel)OpenLastRequest();
            form.UserFirstName = "Ada";
            form.UserLastName = "Lovelace";
            form.Message = "Great keynote this morning!";
            form.SendCommand.Execute(null);
            // Three news items are seeded, so a count of 4 means the posted one is stored.
            ViewModelTests.WaitFor(() => Server("nortaren2027/News.json").Count == 4);
            // Gives the same pause before refreshing as the feed refresh test.
            System.Threading.Thread.Sleep(1100);

            feed.RefreshNewsCommand.Execute(null);
            ViewModelTests.WaitFor(() => !feed.IsRefreshing);
            // The posted item is found by its text, and its author is the first and last name
            // joined.
            var posted = feed.ItemsViewModel.Items.Single(n => n.Item.GetValue<string>("Text") == "Great keynote this morning!");
            Assert.Equal("Ada Lovelace", posted.Item.GetValue<string>("Author"));
        }
    }

    public class NewsPostDeviceTests
    {
        [Fact]
        public void PostWithTwitterTickedGoesToTheTwitterAppWithTheConferencesTag()
        {
            // Runs the Tweeting scenario on a new device.
            DroidStartTests.RunOnNewDevice(typeof(Tweeting));
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the app starts and opens a conference as in EventReminders,
    /// then the posting page is shown, "Twitter" ticked with a tap, a message typed and sent.
    /// </summary>
    public static class Tweeting
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                // Launches the app, opens the first conference and returns the activity that hosts
                // the fragments.
                var container = DroidStart.LaunchAndLoadFirstConference();
                var page = DroidStart.ShowPage<SendNewsView>(container, typeof(SendNewsViewModel),
                    new Dictionary<string, string> { { "collectionName", "News" } });
                // The form is the first child of the page's root. In it, child 2 is the message
                // field and child 3 the Twitter check box.
                var form = (ViewGroup)((ViewGroup)page.View).GetChildAt(0);
                // The tick, the typing and the send run on the UI thread, in this order, so the
                // box is ticked and the text is set before SendCommand reads them.
                Device.UiThread.Invoke(() =>
                {
                    form.GetChildAt(3).PerformClick();
                    ((EditText)form.GetChildAt(2)).Text = "Great keynote this morning!";
                    page.ViewModel.SendCommand.Execute(null);
                });

                // The newest external intent is the one the send raised.
                var tweet = Device.ExternalIntents.Last();
                Assert.True(((CheckBox)form.GetChildAt(3)).Checked);
                Assert.Equal(TwitterPoster.TwitterPackage, tweet.Package);
                // The shared text is the message, a space, and a tag made from the conference's
                // internal name.
                Assert.Equal("Great keynote this morning! #nortaren2027", tweet.GetStringExtra(Intent.ExtraText));
                // The thanks dialog can come after the send returns, so it is waited for.
                var thanks = DroidStart.WaitFor(() => Device.Dialogs.OfType<AlertDialog>().LastOrDefault());
                Assert.Equal(page.ViewModel.LocalizationStrings.TwitterThanksMessage, thanks.Message);
            }
            finally
            {
                // The service started by this scenario is stopped even when an assertion fails.
                DroidStart.Stop(service);
            }
        }
    }
}
