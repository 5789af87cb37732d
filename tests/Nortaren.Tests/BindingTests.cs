// The app's UI binding (BindingInflate and the layouts' MvxBind) on the device stand-in: a new install, started against
// the CMS stand-in, loads the manifest and shows ConferencesListView bound to its ConferenceListViewModel; its list
// shows each conference through the ConferenceItem template, follows a change of an item's view model, and a tap on
// a row runs the row's TapCommand, which opens that conference.
using System;
using System.Linq;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Conferences;
using Xunit;

namespace Nortaren.Tests
{
    public class BindingTests
    {
        [Fact]
        public void ConferencesListViewShowsItsViewModelFollowsItAndItsRowsRunTheItemCommand()
        {
            DroidStartTests.RunOnNewDevice(typeof(ConferencesListBinding));
        }
    }

    /// <summary>
    /// The scenario, run inside the new device's load context.
    /// </summary>
    public static class ConferencesListBinding
    {
        public static void Run()
        {
            var service = DroidStart.StartService();
            try
            {
                // A new install on a device whose language the app offers, so that no language popup waits for a choice.
                SettingManager.SelectedLanguage = "en-Us";
                Device.LaunchMain(typeof(Setup).Assembly);
                var container = DroidStart.WaitFor(() => Device.TopActivity as FragmentContainer);
                var page = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as ConferencesListView);
                var viewModel = page.ViewModel;
                var root = (ViewGroup)page.View;
                var message = (TextView)root.GetChildAt(0);
                var list = (MvxListView)root.GetChildAt(1);
                var rows = DroidStart.WaitFor(() => list.ChildCount == 2 ? Enumerable.Range(0, 2).Select(i => (ViewGroup)((MvxListItemView)list.GetChildAt(i)).Content).ToList() : null);

                // The view model's values, and each conference through the item template bound to its item view model.
                Assert.Equal(viewModel.LocalizationStrings.ConferenceListViewModelMessageAbouteDeleteCurrentConference, message.Text);
                Assert.Equal(ViewStates.Gone, message.Visibility);
                var items = viewModel.ConferenceList;
                Assert.Equal(new[] { "Nortaren Summit 2027", "Nortaren Autumn Forum 2027" }, rows.Select(r => ((TextView)r.GetChildAt(1)).Text));
                Assert.Equal(items.Select(o => o.Date), rows.Select(r => ((TextView)r.GetChildAt(2)).Text));

                // The row follows its item view model.
                items[0].Item = items[1].Item;
                Device.UiThread.WaitIdle();
                Assert.Equal("Nortaren Autumn Forum 2027", ((TextView)rows[0].GetChildAt(1)).Text);

                // A tap on the row runs its TapCommand: the row's conference opens and loads.
                Device.UiThread.Invoke(() => rows[0].PerformClick());
                Assert.Equal("nortarenforum2027", EntitiesManager.CurrentConference.InternalName);
                var loading = DroidStart.WaitFor(() => DroidStart.ShownFragment(container) as LoadingPageView);
                DroidStart.WaitFor(() => loading.ViewModel.State == LoadingPageViewModel.LoadingState.Done ? loading : null);
                Assert.True(SettingManager.GetIsConferenceFullyUpdated("nortarenforum2027"));
                Assert.Empty(Device.Errors);
            }
            finally
            {
                DroidStart.Stop(service);
            }
        }
    }
}
