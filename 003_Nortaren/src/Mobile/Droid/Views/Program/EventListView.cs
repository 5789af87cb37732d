/*
 * Fragment screen for the events list whose header is chosen in OnStart, after UpdateData, so it
 * follows the view model's current flags.
 */
using Android.Views;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Program;

namespace Nortaren.Mobile.Droid.Views.Program
{
    public class EventListView : BaseView<EventsListPageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            return this.BindingInflate(Resource.Layout.event_list_view, null);
        }

        public EventListView() { }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
            // The events_list_header layout is used only when favorites are off and the filter
            // button is visible; otherwise -1 is passed.
            SetHeaderContent((ViewModel.ShowFavorites || !ViewModel.IsFilterButtonVisible) ? -1 : Resource.Layout.events_list_header);
        }
    }
}
