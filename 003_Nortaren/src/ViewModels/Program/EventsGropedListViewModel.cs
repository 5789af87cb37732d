/*
 * Groups events into calendar days for a date-keyed grouped list. Events are first ordered by
 * their DateBegin value, then grouped by its date part. Each group's key is therefore a day, and
 * the events inside it keep start-time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Program.EventProfile;

namespace Nortaren.ViewModels.Program
{
	public class EventsGropedListViewModel : GroupedListViewModel<DateTime, BusinessEntityBase, EventInfoViewModel>
	{
		public EventsGropedListViewModel(IEnumerable<BusinessEntityBase> events)
			: base(events)
		{ }

		public override IEnumerable<IGrouping<DateTime, BusinessEntityBase>> GetGroupedItems(IEnumerable<BusinessEntityBase> events)
		{
			var gropedItems = events.OrderBy(o => (DateTime)o.Fields["DateBegin"].Value).GroupBy(evt => ((DateTime)evt.Fields["DateBegin"].Value).Date, (key, group) => new Group<DateTime, BusinessEntityBase>(key, group)).ToList();
			return gropedItems;
		}
	}
}
