/*
 * Groups events by the calendar day of their DateBegin field, orders the groups by day and the
 * events inside each group by full start time, and overrides the grouping step of the base list
 * view model. For example, events starting on day two at 10:00, day one at 9:00 and day two at
 * 8:00 become day one [9:00], then day two [8:00, 10:00].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Program
{
    public class EventsGropedListViewModel:GroupedListViewModel<DateTime, BusinessEntityBase, EventInfoViewModel>
    {
        public EventsGropedListViewModel(IEnumerable<BusinessEntityBase> events, Dictionary<string, string> collectionNames)
            : base(events, collectionNames)
        {

        }

        public override IEnumerable<IGrouping<DateTime, BusinessEntityBase>> GetGroupedItems(IEnumerable<BusinessEntityBase> events)
        {
            IOrderedEnumerable<IGrouping<DateTime, BusinessEntityBase>> groupedList =
                                 events.GroupBy(evt => ((DateTime)evt.Fields["DateBegin"].Value).Date).OrderBy(o => o.Key);
            List<IGrouping<DateTime, BusinessEntityBase>> ListEvents = new List<IGrouping<DateTime, BusinessEntityBase>>();

            foreach (IGrouping<DateTime, BusinessEntityBase> gr in groupedList)
            {
                ListEvents.Add(new Group<DateTime, BusinessEntityBase>(gr.Key, gr.OrderBy(o=>(DateTime)o.Fields["DateBegin"].Value)));
            }
            return ListEvents;
        }
    }
}
