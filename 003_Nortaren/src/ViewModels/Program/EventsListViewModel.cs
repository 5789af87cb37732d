/*
 * Wraps event entities in EventInfoViewModel items in a fixed order, optionally tagging the list
 * with a date Key.
 */
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.Mobile.Core;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.SAL;
using System;

namespace Nortaren.ViewModels.Program
{
    public class EventsListViewModel : BaseListViewModel<BusinessEntityBase, EventInfoViewModel, DateTime>
    {
        public EventsListViewModel()
        {
        }

        public EventsListViewModel(List<BusinessEntityBase> events)
        {
            FillList(events);
        }

        public EventsListViewModel(List<BusinessEntityBase> events, DateTime date)
        {
            FillList(events);
            // Key is set after filling, so the list carries the date it was built for.
            Key = date;
        }

        protected void FillList(IEnumerable<BusinessEntityBase> source)
        {
            // Sorts by DateBegin, then by SortIndex (0 when absent or null), then by Title. For
            // two events starting at the same time, one with SortIndex 2 and one without, the one
            // without comes first. Every item needs a non-null DateBegin, because .Value on a null
            // throws.
            Items = new ObservableCollection<EventInfoViewModel>(
                source.Select(o =>
                    new EventInfoViewModel
                    {
                        Item = o
                    }).
                OrderBy(o => (o.Item.Fields["DateBegin"].Value as DateTime?).Value).
                ThenBy(o => o.Item.Fields.Contains("SortIndex") && o.Item.Fields["SortIndex"].Value != null ? (int)o.Item.Fields["SortIndex"].Value : 0).
                ThenBy(o => (string)o.Item.Fields["Title"].Value));
        }
    }
}
