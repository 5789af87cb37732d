/*
 * Splits a flat list of events into calendar days and exposes the events of one selected day.
 * Assigning SourceEvents derives the distinct, sorted dates from each DateBegin. It then rebuilds
 * the grouped model and picks CurrentDate: the previous selection if still present, else today,
 * else the earliest day. CurrentEventsGroup returns the group whose key equals CurrentDate.
 * DataChanged fires after the source changes and whenever the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.Program.EventProfile;
using Cirrious.MvvmCross.Commands;
using Nortaren.Mobile.Core;
using Nortaren.ViewModels.BasedViewModels;


namespace Nortaren.ViewModels.Program
{
    public class EventsDateListViewModel : BaseViewModel
    {
        private EventsGropedListViewModel groupedEvents;

        private List<DateTime> dates;

        private DateTime currentDate;

        private List<BusinessEntityBase> sourceEvents;

        /// <summary>
        /// SourceEvents stays null until assigned, and Dates, CheckedDateId and
        /// DateSelectionChangedCommand need it set first.
        /// </summary>
        public EventsDateListViewModel(Dictionary<string,string> collectionNames)
        {
			CollectionNames = collectionNames;

        }

        public EventsDateListViewModel(List<BusinessEntityBase> events, Dictionary<string, string> collectionNames)
        {
			CollectionNames = collectionNames;
            SourceEvents = events;
        }


        private Dictionary<string, string> CollectionNames { get; set; }

        public List<BusinessEntityBase> SourceEvents
        {
            get { return sourceEvents; }
            set {
                sourceEvents = value;
                // Clearing dates makes the Dates setter take its rebuild branch, so a new source
                // always regroups even if its set of days is unchanged.
                dates = null;
                // GetDates calls Select on the value, so assigning null throws.
                Dates = GetDates( value );
                if ( DataChanged != null )
                    DataChanged( this, EventArgs.Empty );
            }
        }

        public EventsGropedListViewModel GroupedEvents
        {
            get { return groupedEvents; }

        }

        public List<DateTime> Dates
        {
            get
            {
                return dates;
            }
            set
            {
                bool isNeedUpdate = false;
                // The check treats both lists as sets of days: the same count and every new day
                // already present means no rebuild, so a reordered list is ignored.
                if ( dates != null && dates.Count == value.Count )
                {
                    foreach ( DateTime date in value )
                    {
                        if ( !dates.Contains( date ) )
                        {
                            isNeedUpdate = true;
                            break;
                        }
                    }
                }
                else
                    isNeedUpdate = true;
                if ( isNeedUpdate )
                {
                    dates = value;
                    // The groups are rebuilt before CurrentDate changes, so CurrentEventsGroup
                    // resolves against the new groups.
                    UpdateData();
                    // An empty list sets DateTime.MinValue, for which CurrentEventsGroup finds no
                    // group and returns null. For days D1 and D2 with a selection outside them,
                    // today is chosen if it is D2, otherwise D1.
                    if ( dates.Count != 0 )
                    {
                        if ( !value.Contains( CurrentDate ) )
                        {
                            if ( value.Contains( DateTime.Now.Date ) )
                            {
                                CurrentDate = DateTime.Now.Date;
                            }
                            else
                                CurrentDate = value.First();
                        }
                        else
                            CurrentDate = currentDate;
                    }
                    else
                        CurrentDate = DateTime.MinValue;
                    // Raised unconditionally, because reassigning an unchanged CurrentDate returns
                    // early without notifying even though the groups were replaced.
                    RaisePropertyChanged( "Dates" );
                    RaisePropertyChanged( "CurrentDate" );
                    RaisePropertyChanged( "CurrentEventsGroup" );
                }
            }
        }
        public DateTime CurrentDate
        {
            get { return currentDate; }
            set { 
                // Re-selecting the same day raises nothing and does not fire DataChanged.
                if ( value == currentDate  )
                    return;
                currentDate = value; 
                RaisePropertyChanged( "CurrentDate" );
                RaisePropertyChanged( "CurrentEventsGroup" );
                if ( DataChanged != null )
                    DataChanged( this, EventArgs.Empty );
            }
        }
        public event EventHandler DataChanged;

        public GroupedListGroupeViewModel<DateTime, BusinessEntityBase, EventInfoViewModel> CurrentEventsGroup
        {
            get {
                if ( GroupedEvents != null )
                    return GroupedEvents.GropedItems.FirstOrDefault( o => o.Key == CurrentDate );
                return null; }
        }
        public int CheckedDateId
        {
            get
            {
                // Returns -1 when CurrentDate is not among Dates, for example MinValue on an empty
                // list.
                return Dates.IndexOf( CurrentDate );
            }
            set
            {
                // The setter does no bounds check, so the value must be a valid index; the command
                // below ignores out-of-range indexes instead.
                CurrentDate = Dates[ value ];
            }
        }
        public MvxRelayCommand<int> DateSelectionChangedCommand
        {
            get
            {
                return new MvxRelayCommand<int>( ( index ) => {
                    if ( index >= 0 && index < Dates.Count )
                        CurrentDate = Dates[ index ];
                } );
            }
        }
        /// <summary>
        /// Header string for events list is extracted to localsation strings
        /// </summary>
        public string EventsListSubheader { get { return LocalizationStrings.EventsDateListViewModelEventsListSubheader; } }

        public override void UpdateData()
        {
            base.UpdateData();
            // The groups are rebuilt from the current sourceEvents and the names given at
            // construction.
            groupedEvents = new EventsGropedListViewModel( sourceEvents, CollectionNames );
            RaisePropertyChanged( "GroupedEvents" );
        }
        private List<DateTime> GetDates(IEnumerable<BusinessEntityBase> events)
        {
            // DateBegin must hold a DateTime, otherwise .Value throws. Times are dropped, so
            // events at 10:00 and 15:30 on one day give a single date, and the distinct days are
            // returned in ascending order.
            return events.Select( o => ( o.Fields[ "DateBegin" ].Value as DateTime? ).Value.Date ).GroupBy( o => o.Date ).Select( o => o.Key ).OrderBy( o => o ).ToList();
        }
    }
}
