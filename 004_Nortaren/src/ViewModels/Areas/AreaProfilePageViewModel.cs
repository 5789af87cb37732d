/*
 * Drives an area's profile page, combining the area's info block, its child areas and the events
 * held in that area. The constructor builds two name maps: one passed to the area view models, and
 * one for the events list that uses the event collection as collectionName and adds fixed
 * participant and tag collections. Nothing loads until UpdateData runs. It fetches the area, swaps
 * in a new sub-area list and feeds the matching events to the grouped events list, which stays the
 * same instance.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Program;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Nortaren.ViewModels.Areas
{
    public class AreaProfilePageViewModel : BasePageViewModel
    {
        private readonly long areaId;
        private List<BusinessEntityBase> events;
        private Dictionary<string, string> CollectionNames;
        private Dictionary<string, string> EventCollectionNames;

        public AreaProfilePageViewModel(long id, string collectionName, string eventsCollectionName)
        {
            areaId = id;
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("eventsCollectionName", eventsCollectionName);

            EventCollectionNames = new Dictionary<string, string>();
            EventCollectionNames.Add("collectionName", eventsCollectionName);
            EventCollectionNames.Add("areaCollectionName", collectionName);
            EventCollectionNames.Add("expertsCollectionName", "Participants");
            EventCollectionNames.Add("eventTagsCollectionName", "EventTags");

            // The events list is created once here, and UpdateData only replaces its SourceEvents,
            // so the DataChanged subscription below stays attached across refreshes.
            EventsGroupedCollection = new EventsDateListViewModel(EventCollectionNames);
            // HACK: Костыль для Android.
            EventsGroupedCollection.DataChanged += (s, e) => RaisePropertyChanged("AndroidScrollListInfoList");
        }

        public AreaInfoViewModel AreaInfo { get; set; }

        /// <summary>
        /// Area is stored in AreaInfo.Item. Reading it gives null until a non-null area is set, and
        /// setting null is ignored. The first set creates AreaInfo and later sets reuse it; Area
        /// and AreaInfo are raised either way.
        /// </summary>
        public BusinessEntityBase Area
        {
            get
            {
                if (AreaInfo == null)
                {
                    return null;
                }

                return AreaInfo.Item;
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                if (AreaInfo == null)
                {
                    AreaInfo = new AreaInfoViewModel(value, CollectionNames);
                }
                else
                {
                    AreaInfo.Item = value;
                }

                RaisePropertyChanged("Area");
                RaisePropertyChanged("AreaInfo");
            }
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        public AreaListViewModel SubAreas { get; set; }

        public string AreaUrl
        {
            get { return Area.Fields["SchemeUrl"].Value; }
        }

        public override string Title
        {
            get { return LocalizationStrings.AreaProfilePageViewModelTitle; }
        }

        public ICommand GoAreaSchemeCommand
        {
            get
            {
                return new Cirrious.MvvmCross.Commands.MvxRelayCommand(() =>
                {
                    RequestNavigate<AreaDisplayHtmlPageViewModel>(new { areaId, collectionName = CollectionNames["collectionName"] });
                });
            }
        }

        public override void UpdateData()
        {
            // The area is looked up in the Areas collection by the id given at construction, and
            // the page closes itself if the area is not found.
            var area = DataManager.GetItem(areaId, "Areas");

            if (area == null)
            {
                RequestClose(this);
                return;
            }

            Area = area;
            SubAreas = new AreaListViewModel(Area.ID, CollectionNames);
            // Events are the items in the Events collection whose Area field equals this area's
            // ID. Each event row in the current group then gets UpdateLike, and a null current
            // group is skipped.
            events = DataManager.GetItemsWhere("Area", Area.ID, "Events").ToList(); ;
            EventsGroupedCollection.SourceEvents = events;
            if (EventsGroupedCollection.CurrentEventsGroup != null)
            {
                foreach (var vmEvent in EventsGroupedCollection.CurrentEventsGroup)
                {
                    vmEvent.UpdateLike();
                }
            }
        }
    }
}
