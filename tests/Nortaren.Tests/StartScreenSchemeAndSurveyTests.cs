// The start screen, the scheme, the photo gallery, info pages' web links, the survey and analytics through the app's
// view models as NortarenApp joins them (set up as in ContentPageTests, against the CMS stand-in), and the push
// notifications and the banners on a device of its own (as in ReminderAndSignOutDeviceTests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Google.Analytics.Tracking;
using Nortaren.ApplicationObjects;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Views;
using Nortaren.Mobile.Droid.Views.Catalog;
using Nortaren.ViewModels;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Info;
using Nortaren.ViewModels.Menu;
using Nortaren.ViewModels.Scheme;
using Nortaren.ViewModels.Survey;
using PushSharp.Client;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class StartScreenSchemeAndSurveyTests : IDisposable
    {
        private readonly string dataDir = TestEnvironment.CopyServiceData();
        private readonly IDisposable service;
        private readonly ViewModelTests.RecordingPresenter presenter = new ViewModelTests.RecordingPresenter();

        static StartScreenSchemeAndSurveyTests()
        {
            // The survey's answers go to the CMS stand-in (SurveyState reads it once).
            Environment.SetEnvironmentVariable("NORTAREN_SURVEY_URL", "http://127.0.0.1:" + TestEnvironment.ServicePort);
        }

        public StartScreenSchemeAndSurveyTests()
        {
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.RegisterSingleton(TestEnvironment.Inline);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(TestEnvironment.Inline));
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            new NortarenApp();
        }

        public void Dispose()
        {
            try
            {
                // Every ExpertInfoViewModel queues the expert's vote; it goes to the stand-in before the stand-in stops.
                TestEnvironment.WaitForVotesSent();
            }
            finally
            {
                service.Dispose();
            }
        }

        /// <summary>A new install that loads the first conference from the stand-in, as in ContentPageTests.</summary>
        private static void LoadConference()
        {
            TestEnvironment.StopBanners();
            EntitiesManager.RecreateDataBase();
            DBCache.InvalidateCache();
            SettingManager.CurrentConferenceInternalName = "nortaren2027";
            SettingManager.SelectedLanguage = "en-Us";
            ViewModelTests.LoadConference();
            ViewModelTests.WaitFor(() => !UpdateManager.IsConferenceUpdating);
        }

        private static T Open<T>(params string[] keysAndValues) where T : BasePageViewModel
        {
            var viewModel = (T)ViewModelTests.Load(ViewModelTests.Request<T>(keysAndValues));
            viewModel.UpdateData();
            return viewModel;
        }

        private void SetMetadata(string parameter, string value)
        {
            var file = Path.Combine(dataDir, "nortaren2027/Metadata.json");
            var rows = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            rows.Single(o => o["Parameter"].GetValue<string>() == parameter)["Value"] = value;
            File.WriteAllText(file, rows.ToJsonString());
        }

        [Fact]
        public void StartScreenEnabledInMetadataOpensWithTheMenusTilesAndATileOpensItsTabs()
        {
            SetMetadata("IsStartStreenEnabled", "true");
            // An entry of a view model the app doesn't have, before the Exhibitors: the menu, signed out too, keeps it and what follows.
            var menu = Path.Combine(dataDir, "nortaren2027/menu.en-Us.xml");
            File.WriteAllText(menu, File.ReadAllText(menu).Replace("<menuItem title=\"Exhibitors\"",
                "<menuItem title=\"Coming soon\"><tabItem viewModelTitle=\"Nortaren.ViewModels.ComingSoonViewModel\" /></menuItem><menuItem title=\"Exhibitors\""));
            try
            {
                LoadConference();
                MenuListViewModel.Instance.UpdateData();
                MenuListViewModel.Instance.NavigateFirstPage();

                var start = (StartScreenViewModel)ViewModelTests.Load(presenter.Requests.Last());
                start.UpdateData();
                Assert.Equal("Nortaren Summit 2027", start.Title);
                Assert.Equal("15-16 June 2027, Helsinki", start.Subtitle);
                // Every menu entry shown when logged out is a tile, but the conference list, which is the "all conferences" button.
                var tiles = start.ItemsViewModel.Items.Select(t => t.Item.Title).ToList();
                Assert.Equal(18, tiles.Count);
                Assert.Equal("Programme", tiles[0]);
                Assert.DoesNotContain("Messages", tiles);
                Assert.DoesNotContain("Participants", tiles);
                Assert.DoesNotContain("All conferences", tiles);
                Assert.Equal("All conferences", start.AllConferenceTitle);

                start.ItemsViewModel.Items.Single(t => t.Item.Title == "Exhibitors").TapCommand.Execute(null);
                // Signed out, the tile asks for sign-in first; skipping it opens the tile's entry, not the start screen.
                ((AuthenticationViewModel)ViewModelTests.Load(presenter.Requests.Last())).SkipAuthentication.Execute(null);
                var tabs = (TabsHolderViewModel)ViewModelTests.Load(presenter.Requests.Last());
                Assert.Equal(new[] { "All", "Favourites", "Photos" }, tabs.Tabs.Select(t => t.Title));
            }
            finally
            {
                // Later tests find the conference as the stand-in's data has it.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "data/nortaren2027/Metadata.json"), Path.Combine(dataDir, "nortaren2027/Metadata.json"), true);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "data/nortaren2027/menu.en-Us.xml"), menu, true);
                LoadConference();
                MenuListViewModel.ResetMainMenu();
            }
        }

        [Fact]
        public void SchemeShowsTheStoredPlanWithTheSelectedStandAndOpensAnotherStand()
        {
            LoadConference();
            var scheme = Open<SchemeViewModel>("collectionName", "Catalog", "infoPageCollectionName", "InfoPages", "infoPageId", "2",
                "isCatalogView", "true", "selectedItemId", "1");

            Assert.Equal("Expo plan", scheme.PageTitle);
            Assert.True(scheme.CanZoom);
            Assert.Contains("MobileApi.showDetails('2')", scheme.VectorSchemeHtml);
            Assert.Equal("Stand A1", scheme.SelectedElementDescription);

            // The scheme's page reports a tap on another stand.
            scheme.SetSelectedElement(2);
            Assert.Equal("Stand A2", scheme.SelectedElementDescription);
            scheme.OpenElement();
            var profile = (CatalogItemProfilePageViewModel)ViewModelTests.Load(presenter.Requests.Last());
            Assert.Equal("Northwind Data", profile.Info.Item.GetValue<string>("Title"));
        }

        [Fact]
        public void PhotoInAGalleryOpensThePhotoGalleryWithItsSiblingsAtTheTappedPhoto()
        {
            LoadConference();
            var catalog = Open<CatalogPageViewModel>("collectionName", "Catalog", "catalogTagsCollectionName", "CatalogTags",
                "isTitleNoVisibleInList", "true", "imageHeightInList", "200", "showFavBtn", "false", "isPhotoGallery", "true", "disableSearch", "true");
            catalog.CatalogItemsList.CategorySelectionChangedCommand.Execute(catalog.CatalogItemsList.Categories.IndexOf("Gallery"));
            catalog.CatalogItemsList.CurrentCatalogItemsGroup.Single().TapCommand.Execute(null);
            var album = (CatalogItemProfilePageViewModel)ViewModelTests.Load(presenter.Requests.Last());
            album.UpdateData();

            album.CatalogItemsGroupedCollection.GropedItems.SelectMany(g => g.GetItems()).Single(i => i.Item.ID == 6).TapCommand.Execute(null);

            var gallery = (PhotoGalleryViewModel)ViewModelTests.Load(presenter.Requests.Last());
            Assert.Equal(new[] { "photo1.png", "photo2.png" }, gallery.PhotoLinks.Select(Path.GetFileName));
            Assert.Equal(1, gallery.StartIndex);
        }

        [Fact]
        public void WebLinkOnAnInfoPageOpensTheInAppBrowserWithTheUrl()
        {
            LoadConference();
            var travel = Open<InfoPagesModernViewModel>("collectionName", "InfoPages", "infoPagesIds", "3",
                "forceCollectionUpdate", "false", "useLocalBrowser", "true");
            var link = System.Text.RegularExpressions.Regex.Match(travel.InfoPage, "href=\"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith("http://", link);

            travel.GoItemOrUrl(link);

            var browser = (LocalWebBrowserViewModel)ViewModelTests.Load(presenter.Requests.Last());
            Assert.Equal(link, browser.Url);
        }

        [Fact]
        public void SurveyFromMetadataListsItsPagesKeepsTheAnswersAndSendsThem()
        {
            LoadConference();
            // The user answers yes to the prompt.
            var messages = new List<string>();
            var source = Mvx.Resolve<IMessageSource>();
            source.PromptShown += (s, e) => e.Callback(true);
            source.MessageShown += (s, e) => { lock (messages) messages.Add(e.Message); };
            var survey = Open<SurveyViewModel>("metadataKey", "Survey");

            Assert.Equal(2027, survey.SurveyUI.Id);
            // The questions' pages, then the blank page that ends the survey.
            Assert.Equal(new[] { "Your summit", "Anything else?", null }, survey.SurveyUI.Pages.Select(p => p.Header == null ? null : p.Header.PageTitles["English"]));
            Assert.Equal("Thank you for your answers!", survey.ThanksText);
            var usefulness = survey.SurveyUI.Pages[0].PageQuestions.Single(q => q.Id == 10);
            Assert.Equal(ControlType.RadioGroup, usefulness.Type);
            ((RadioGroupUI)usefulness.Control).RadioButtons.Single(o => o.Id == 102).Checked = true;
            survey.SaveSurveyState();
            survey.PageIndex = 1;

            var reopened = Open<SurveyViewModel>("metadataKey", "Survey");
            Assert.Equal(1, reopened.PageIndex);
            var answered = (RadioGroupUI)reopened.SurveyUI.Pages[0].PageQuestions.Single(q => q.Id == 10).Control;
            Assert.Equal(new[] { 102 }, answered.RadioButtons.Where(o => o.Checked).Select(o => o.Id));

            reopened.SendSurveyCommand.Execute(null);
            ViewModelTests.WaitFor(() => { lock (messages) return messages.Contains(LocalizationStrings.Instance.SurveySuccessMessage); });
            Assert.True(reopened.IsReadonly);
            var sent = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "surveyResponses.json"))).AsArray().Single();
            Assert.Equal(2027, sent["SurveyId"].GetValue<int>());
            Assert.Equal("Useful", sent["Data"]["data[10][102]"].GetValue<string>());
            Assert.Null(sent["Data"]["data[10][101]"]);

            // A question with a single option (one check box) goes out under that option's id.
            var single = new SurveyState(2027);
            single.SaveParameter(11, "Keynotes", 111);
            Assert.EndsWith("&data[11][111]=Keynotes", single.CreateSurveyResponseUrl());
        }

        [Fact]
        public void PageViewStartReachesTheAnalyticsSubscribers()
        {
            LoadConference();
            var screens = new List<string>();
            Mvx.Resolve<IAnalyticsTrackerSource>().ViewStartingTracked += (s, e) => screens.Add(e.ScreenName);

            ViewModelTests.Load(ViewModelTests.Request<InfoPagesModernViewModel>("collectionName", "InfoPages", "infoPagesIds", "3",
                "forceCollectionUpdate", "false", "useLocalBrowser", "true"));

            Assert.Equal(new[] { "InfoPagesModernViewModel" }, screens);
        }
    }

    public class PushAndBannerDeviceTests
    {
        [Fact]
        public void PushMessageShowsANotificationThatOpensTheLinkedItem()
        {
            DroidStartTests.RunOnNewDevice(typeof(PushMessages));
        }

        [Fact]
        public void MenuEntrysBarBannerShowsOnceCachedAndItsTapIsTrackedAndOpensItsUrl()
        {
            DroidStartTests.RunOnNewDevice(typeof(BarBanners));
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the app starts and opens a conference as in EventReminders,
    /// then, past the sign-in, GCM delivers a message for this device's user; its notification opens the profile that it links,
    /// and Back stays there.
    /// </summary>
    public static class PushMessages
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                DroidStart.PassLoadingPage(container);
                Device.UiThread.Invoke(() => ((AuthenticationPageView)DroidStart.ShownFragment(container)).ViewModel.SkipAuthentication.Execute(null));
                DroidStart.WaitFor(() => DroidStart.ShownFragment(container) is AuthenticationPageView ? null : container);

                var message = new Intent(PushClient.IntentFromGcmMessage).AddCategory(Device.PackageName);
                message.PutExtra("mobileUserId", SettingManager.MobileUserId.ToString());
                message.PutExtra("title", "Anna Petrova is on stage now");
                message.PutExtra("url", "http://apps.eventhub.example/nortaren2027/Participants/1");
                Device.Application.SendBroadcast(message);

                // The ongoing notification of a load that may still run is not the push's.
                var shown = DroidStart.WaitFor(() => { lock (Device.Notifications) return Device.Notifications.LastOrDefault(p => (p.Notification.Flags & Android.App.NotificationFlags.OngoingEvent) == 0); });
                Assert.Equal("Anna Petrova is on stage now", shown.Notification.ContentText);
                Device.UiThread.Invoke(() => Device.TapNotification(shown));
                var profile = DroidStart.WaitFor(() => Device.TopActivity is FragmentContainer top ? DroidStart.ShownFragment(top) as ExpertProfileListView : null);
                Assert.Equal(1, profile.ViewModel.Expert.ID);

                // The notification's page starts a new back stack, so Back opens the menu over it.
                Device.Back();
                Device.UiThread.WaitIdle();
                Assert.Same(profile, DroidStart.ShownFragment((FragmentContainer)Device.TopActivity));
                Assert.Empty(Device.Errors);
                TestEnvironment.WaitForVotesSent();
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the app starts and opens a conference as in EventReminders,
    /// then the menu entry that names a bar banner is opened.
    /// </summary>
    public static class BarBanners
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                var programme = MenuListViewModel.Instance.GropedItems.SelectMany(g => g).Single(o => o.Title == "Programme");
                Device.UiThread.Invoke(() => programme.TapCommand.Execute(null));

                // The banner view, under the pages, shows once its image has come through the resizer's address.
                var root = (ViewGroup)container.FindViewById(Nortaren.Mobile.Droid.Resource.Id.actionBar).Parent;
                var banner = root.GetChildAt(root.ChildCount - 1);
                DroidStart.WaitFor(() => banner.Visibility == ViewStates.Visible ? banner : null);
                Device.UiThread.Invoke(() => banner.PerformClick());

                var browser = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as LocalWebBrowserPage);
                Assert.EndsWith("/files/site.html", browser.ViewModel.Url);
                var hit = EasyTracker.SentHits.Single(h => h["&t"] == "event");
                Assert.Equal(new[] { "Advertising", "OpenUrl", "Nortaren Summit website" }, new[] { hit["&ec"], hit["&ea"], hit["&el"] });

                // The tap stopped the banners; back on the menu entry's page they run again, on to the group's next banner.
                Device.Back();
                DroidStart.WaitFor(() => AdvertisingManager.Instance.BarBanner.Title == "Harbour Congress Centre" ? banner : null);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }
}
