// The event profile, the area profile, the catalog item profile, the info pages, the appointments and the barcode
// scanner through the app's own Droid views on a device of its own (as in ReminderAndSignOutDeviceTests): each scenario
// opens the page as the app does and uses it as a user would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;
using Android.Widget;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Nortaren.Localization;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Views;
using Nortaren.Mobile.Droid.Views.Appointments;
using Nortaren.Mobile.Droid.Views.Areas;
using Nortaren.Mobile.Droid.Views.Catalog;
using Nortaren.Mobile.Droid.Views.Program;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Files;
using Nortaren.ViewModels.Program.EventProfile;
using Xunit;
using ZXing.Mobile;

namespace Nortaren.Tests
{
    public class ProfilePageDeviceTests
    {
        [Fact]
        public void EventProfileListsTheSpeakersAndFilesAndAFileTapDownloadsAndOpensIt()
        {
            DroidStartTests.RunOnNewDevice(typeof(EventProfileSections));
        }

        [Fact]
        public void AreaProfileLoadingItsEventsAgainChangesItsDaysOnlyOnTheUiThread()
        {
            DroidStartTests.RunOnNewDevice(typeof(AreaProfileReload));
        }

        [Fact]
        public void CatalogItemProfileShowsItsSubItems()
        {
            DroidStartTests.RunOnNewDevice(typeof(CatalogSubItems));
        }

        [Fact]
        public void LinkOnTheAboutPageOpensItsPage()
        {
            DroidStartTests.RunOnNewDevice(typeof(AboutPageLink));
        }

        [Fact]
        public void AppointmentFormKeepsTheChosenRoomAndTheRequestReachesTheServer()
        {
            DroidStartTests.RunOnNewDevice(typeof(AppointmentRequest));
        }

        [Fact]
        public void CancelledScanOpensNothingAndTheNextScanOpensItsLink()
        {
            DroidStartTests.RunOnNewDevice(typeof(CancelledScan));
        }
    }

    /// <summary>The scenario, run inside the new device's load context: the keynote's profile and its slides.</summary>
    public static class EventProfileSections
    {
        public static void Run()
        {
            var dataDir = TestEnvironment.CopyServiceData();
            var service = DroidStart.StartService(dataDir);
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                Device.UiThread.Invoke(() => new EventInfoViewModel(DataManager.GetItem(1, "Events")).TapCommand.Execute(null));
                var profile = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as EventProfileListView);
                var list = profile.View.FindViewById<BindableGroupListView>(Resource.Id.eventProfileListView);
                var rows = DroidStart.WaitFor(() => list.Count == 4 ? Enumerable.Range(0, 4).Select(((BindableGroupListAdapter)list.Adapter).GetRawItem).ToList() : null);

                Assert.Equal(profile.ViewModel.ExpertsCollectionTitle, ((ListSubtitleViewModel)rows[0]).SubTitleText);
                Assert.Equal(1, ((ExpertInfoViewModel)rows[1]).Item.ID);
                Assert.Equal(profile.ViewModel.FilesCollectionTitle, ((ListSubtitleViewModel)rows[2]).SubTitleText);
                var slides = (FileListItemViewModel)rows[3];
                Assert.Equal("Keynote slides", slides.Name);

                // The slides are missing on the server at first: that download fails, and the next one opens the file once.
                var onServer = Path.Combine(dataDir, "files", "keynote.pdf");
                File.Move(onServer, onServer + ".gone");
                Device.UiThread.Invoke(() => list.PerformItemClick(3));
                Android.App.DownloadManager.Instance.WaitAll();
                Device.UiThread.WaitIdle();
                File.Move(onServer + ".gone", onServer);
                Device.UiThread.Invoke(() => list.PerformItemClick(3));
                Assert.Equal(LocalizationStrings.Instance.FileLoadStartedText, Device.Toasts.Last().Text);
                var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                DroidStart.WaitFor(() => File.Exists(Path.Combine(downloads, "keynote.pdf")) ? slides : null);
                DroidStart.WaitFor(() => Device.ExternalIntents.Count > 0 ? slides : null);
                Assert.Equal(Android.Content.Intent.ActionView, Assert.Single(Device.ExternalIntents).Action);

                // The row's Delete, bound before the download, runs the command that the page set once the file came.
                var row = (ViewGroup)((MvxListItemView)list.GetChildAt(3)).Content;
                Device.UiThread.Invoke(() => row.GetChildAt(row.ChildCount - 1).PerformClick());
                Assert.False(File.Exists(Path.Combine(downloads, "keynote.pdf")));
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: the congress centre's profile loads its events again, as on
    /// Back to it, while the UI thread lays the page out; the days that the day selector reads change only when it is done.
    /// </summary>
    public static class AreaProfileReload
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                var page = DroidStart.ShowPage<AreaProfilePageView>(container, typeof(AreaProfilePageViewModel),
                    new Dictionary<string, string> { { "id", "1" }, { "collectionName", "Areas" } });
                var events = page.ViewModel.EventsGroupedCollection;
                var dates = DroidStart.WaitFor(() => events.Dates != null && events.Dates.Count == 2 ? events.Dates : null);

                var datesWhileBusy = new List<List<DateTime>>();
                Device.UiThread.Invoke(() =>
                {
                    page.ViewModel.UpdateData();
                    for (var i = 0; i < 20; i++)
                    {
                        System.Threading.Thread.Sleep(50);
                        datesWhileBusy.Add(events.Dates);
                    }
                });
                Assert.All(datesWhileBusy, d => Assert.Same(dates, d));
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>The scenario, run inside the new device's load context: the album "Expo photos" and its photos.</summary>
    public static class CatalogSubItems
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                var album = new CatalogItemInfoViewModel(DataManager.GetItem(4, "Catalog"));
                album.SetParameters(new CatalogItemInfoParameters(200, true, false, false, true));
                Device.UiThread.Invoke(() => album.TapCommand.Execute(null));
                var profile = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as CatalogProfilePage);

                var page = (ViewGroup)((ViewGroup)profile.View).GetChildAt(0);
                var subItems = (MvxListView)page.GetChildAt(page.ChildCount - 1);
                DroidStart.WaitFor(() => subItems.Visibility == ViewStates.Visible && subItems.ChildCount == 1 ? subItems : null);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>The scenario, run inside the new device's load context: past the loading page, a link on the About page.</summary>
    public static class AboutPageLink
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                DroidStart.PassLoadingPage(container);

                var about = DroidStart.ShowPage<InfoPage>(container, typeof(InfoPagesViewModel),
                    new Dictionary<string, string> { { "infoPageType", "AboutPages" }, { "canZoom", "false" } });
                Device.UiThread.Invoke(() => about.View.FindViewById<CachedWebView>(Resource.Id.infoPageWebView).FollowLink("http://apps.eventhub.example/nortaren2027/Events/1"));
                var profile = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as EventProfileListView);
                Assert.Equal(1, profile.ViewModel.Info.Item.ID);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: a signed-in participant asks James Miller for a meeting,
    /// chooses a room on the room chooser's page, comes back to the form and sends it.
    /// </summary>
    public static class AppointmentRequest
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                var loading = (LoadingPageView)DroidStart.ShownFragment(container);
                Device.UiThread.Invoke(() => loading.ViewModel.StartCommand.Execute(null));
                var signIn = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as AuthenticationPageView);
                Device.UiThread.Invoke(() => { signIn.ViewModel.PassCode = "1111"; signIn.ViewModel.DoAuthentication.Execute(null); });
                DroidStart.WaitFor(() => DroidStart.ShownFragment(container) is AuthenticationPageView ? null : container);

                Device.UiThread.Invoke(() => new ExpertInfoViewModel(DataManager.GetItem(2, "Participants")).AppointmentCommand.Execute(null));
                var form = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as AppointmentProfileView);
                DroidStart.WaitFor(() => form.ViewModel.AvalibleTimes != null && !form.ViewModel.IsLoading ? form : null);

                // Anna meets David at 13:00, so 13 o'clock offers only half past, and the time picker gives that.
                Assert.Equal(new List<int> { 30 }, form.ViewModel.AvalibleTimes[13]);
                Device.UiThread.Invoke(() => form.View.FindViewById<View>(Resource.Id.AppointmentProfileAppointmentTimeLayout).PerformClick());
                var times = DroidStart.WaitFor(() => Device.Dialogs.LastOrDefault(d => d.FindViewById<RangeTimePicker>(Resource.Id.AppointmentDialogTimePicker_Picker) != null));
                Device.UiThread.Invoke(() => ((NumberPicker)times.FindViewById<RangeTimePicker>(Resource.Id.AppointmentDialogTimePicker_Picker).GetChildAt(0))
                    .PickValue(form.ViewModel.AvalibleTimes.Keys.ToList().IndexOf(13)));
                Device.UiThread.Invoke(() => times.FindViewById<Button>(Resource.Id.AppointmentDialogTimePicker_OkButton).PerformClick());
                Assert.Equal(new TimeSpan(13, 30, 0), form.ViewModel.SelectedDate.TimeOfDay);

                Device.UiThread.Invoke(() => form.ViewModel.SelectAreaCommand.Execute(null));
                var rooms = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as AppointmentsAreaChooserView);
                var room = rooms.ViewModel.ItemsViewModel.Items.First();
                Device.UiThread.Invoke(() => room.TapCommand.Execute(null));

                DroidStart.WaitFor(() => DroidStart.ShownFragment(container) == form && !form.ViewModel.IsLoading ? form : null);
                Device.UiThread.Invoke(() => form.ViewModel.SendCommand.Execute(null));
                DroidStart.WaitFor(() => DataManager.GetSystemItems("Appointments").FirstOrDefault(o => o.GetValue<long>("ParticipantId") == 2 && o.GetValue<long>("AreaId") == room.Item.ID));
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context: past the loading page, where scanned links open, the scanner
    /// page starts a scan, the user cancels it, scans again and the link opens its page. The UI thread masks its
    /// exceptions and traces them as errors.
    /// </summary>
    public static class CancelledScan
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            var errors = new ErrorTrace();
            try
            {
                var container = DroidStart.LaunchAndLoadFirstConference();
                DroidStart.PassLoadingPage(container);
                Mvx.RegisterSingleton<IMvxTrace>(errors);

                var scanner = DroidStart.ShowPage<BarcodeScannerView>(container, typeof(BarcodeScannerViewModel),
                    new Dictionary<string, string> { { "autoStartScan", "true" } });
                DroidStart.WaitFor(() => MobileBarcodeScanner.IsScanning ? scanner : null);
                new MobileBarcodeScanner().Cancel();
                Device.UiThread.WaitIdle();
                Assert.DoesNotContain(errors.Traced, o => o.Contains("Exception"));

                Device.UiThread.Invoke(() => ((ViewGroup)scanner.View).GetChildAt(0).PerformClick());
                DroidStart.WaitFor(() => MobileBarcodeScanner.IsScanning ? scanner : null);
                MobileBarcodeScanner.Deliver("http://apps.eventhub.example/nortaren2027/Participants/1");
                var profile = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as ExpertProfileListView);
                Assert.Equal(1, profile.ViewModel.Expert.ID);
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }

        private class ErrorTrace : IMvxTrace
        {
            public readonly List<string> Traced = new List<string>();

            public void Trace(MvxTraceLevel level, string tag, Func<string> message)
            {
                Trace(level, tag, message());
            }

            public void Trace(MvxTraceLevel level, string tag, string message)
            {
                if (level == MvxTraceLevel.Error)
                    lock (Traced)
                        Traced.Add(message);
            }

            public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
            {
                Trace(level, tag, string.Format(message, args));
            }
        }
    }
}
