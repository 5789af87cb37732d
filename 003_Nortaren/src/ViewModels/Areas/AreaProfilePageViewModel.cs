/*
 * Backs an area's profile page. It loads one area, exposes it through an AreaInfoViewModel for the
 * header, lists the area's direct children as rows, and gathers the events held by the area and
 * every area below it. UpdateData runs on the caller's thread up to the child list. It then
 * collects events on a background thread and hands them to EventsGroupedCollection on the main
 * thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Program;

namespace Nortaren.ViewModels.Areas
{
    public class AreaProfilePageViewModel : AreaListPageViewModelBase
    {
        private long areaId;
        private List<BusinessEntityBase> events;

        public AreaInfoViewModel AreaInfo { get; set; }

        public BusinessEntityBase Area
        {
            get { return AreaInfo == null ? null : AreaInfo.Item; }
            set
            {
                // Null is ignored. The first area creates the AreaInfo wrapper, and later ones
                // only replace its Item.
                if (value == null)
                    return;

                if (AreaInfo == null)
                    AreaInfo = new AreaInfoViewModel(value);
                else
                    AreaInfo.Item = value;

                RaisePropertyChanged("Area");
                RaisePropertyChanged("AreaInfo");
            }
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        public string AreaUrl
        {
            get { return Area == null ? string.Empty : (string) Area.Fields["SchemeUrl"].Value; }
        }

        public override string Title
        {
            get { return LocalizationStrings.AreaProfilePageViewModelTitle; }
        }

        public ICommand GoAreaSchemeCommand
        {
            get
            {
                return new MvxCommand(() => ShowViewModel<AreaDisplayHtmlPageViewModel>(new{areaId = areaId, collectionName = CollectionName}));
            }
        }

        public void Init(long id, string collectionName)
        {
            Init(collectionName);
            areaId = id;

            // EventsGroupedCollection is created here and raised as a property change whenever its
            // data changes. UpdateData relies on Init having stored the id first.
            EventsGroupedCollection = new EventsDateListViewModel();
            EventsGroupedCollection.DataChanged += (s, e) => RaisePropertyChanged("EventsGroupedCollection");
        }

        public override async void UpdateData()
        {
            var area = DataManager.GetItem(areaId, CollectionName);
            if (area == null)
            {
                Close(this);
                return;
            }
            // GetItems and UpdateEventsAndSubAreas both read Area.ID, so Area is assigned before
            // either can run.
            Area = area;

            base.UpdateData();

            await ThreadDispatcher.Value.RunOnBackgroundThread(UpdateEventsAndSubAreas);
        }

        private void UpdateEventsAndSubAreas()
        {
            events = DataManager.GetItemsWhere("Area", Area.ID, CollectionTypes.Events).ToList();

            var areaStack = new List<BusinessEntityBase>();
            // Breadth-first walk over all descendants: each dequeued id's children are collected
            // and queued in turn. With area 1 having children 2 and 3, and area 2 having child 4,
            // areaStack ends as 2, 3, 4.
            var areaSearchQueue = new Queue<long>(1);
            areaSearchQueue.Enqueue(Area.ID);

            while (areaSearchQueue.Count > 0)
            {
                var entityArea = DataManager.GetItemsWhere("ParentId", areaSearchQueue.Dequeue(),
                                                           CollectionName).ToList();
                areaStack.AddRange(entityArea);
                foreach (var entity in entityArea)
                {
                    areaSearchQueue.Enqueue(entity.ID);
                }
            }
            foreach (var area in areaStack)
            {
                var areaEvs = DataManager.GetItemsWhere("Area", area.ID, CollectionTypes.Events).ToList();
                // Union drops entities already gathered, by their equality, so an event found more
                // than once is listed once.
                events = events.Union(areaEvs).ToList();
            }

            InvokeOnMainThread(() => EventsGroupedCollection.SourceEvents = events);
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            return DataManager.GetItemsWhere("ParentId", Area.ID, CollectionName);
        }
    }
}
