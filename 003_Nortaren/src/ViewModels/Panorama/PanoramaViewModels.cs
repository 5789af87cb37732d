/*
 * View models for four home-panorama tiles: experts, favorite events, news and upcoming events.
 * Three of them override UpdateData to query DataManager, wrap the results in child view models
 * and raise change notifications so bindings refresh. The experts tile reads a Metadata parameter
 * whose first line supplies a type key and a title, then shows up to six randomly chosen experts
 * that have photos. The favorites tile also rebuilds itself whenever the favorites manager reports
 * a change. The commands open the matching full list pages and pass collection names as navigation
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.ApplicationObjects;
using Nortaren.Localization;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.News;
using Nortaren.ViewModels.Program;
using Nortaren.ViewModels.Program.EventProfile;

namespace Nortaren.ViewModels.Panorama
{
    [NortarenMenuIgnore]
    public class PanoramaExpertsViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps parameter keys to collection names; the same values drive the queries in UpdateData
        /// and the parameters sent to the expert list page.
        /// </summary>
        public Dictionary<string, string> CollectionNames;

        public PanoramaExpertsViewModel()
        {
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", "Participants");
            CollectionNames.Add("eventsCollectionName", "Events");
            CollectionNames.Add("expertsGroups", "ParticipantsGroups");
        }

        #region Experts properties

        /// <summary>
        /// Starts as the localized title; UpdateData overwrites it with the second word of the
        /// metadata's first line.
        /// </summary>
        private string title = LocalizationStrings.Instance.PanoramaExpertsViewModelTitle;

        public List<ExpertInfoViewModel> RandomExpertList { get; private set; }

        /// <summary>
        /// Expert0 to Expert5 expose fixed slots of RandomExpertList and return null when the list
        /// is null or too short, so a tile with three experts binds Expert3 to Expert5 to null.
        /// </summary>
        public ExpertInfoViewModel Expert0
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count == 0)
                    return null;

                return RandomExpertList[0];
            }
        }
        public ExpertInfoViewModel Expert1
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count <= 1)
                    return null;

                return RandomExpertList[1];
            }
        }
        public ExpertInfoViewModel Expert2
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count <= 2)
                    return null;

                return RandomExpertList[2];
            }
        }
        public ExpertInfoViewModel Expert3
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count <= 3)
                    return null;

                return RandomExpertList[3];
            }
        }
        public ExpertInfoViewModel Expert4
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count <= 4)
                    return null;

                return RandomExpertList[4];
            }
        }
        public ExpertInfoViewModel Expert5
        {
            get
            {
                if (RandomExpertList == null || RandomExpertList.Count <= 5)
                    return null;

                return RandomExpertList[5];
            }
        }

        #endregion


        public override string Title
        {
            get
            {
                return title;
            }
        }

        public string ExpertsButtonText
        {
            get
            {
                // The localized template is formatted with the current title, so the button text
                // changes after UpdateData sets a new title.
                return String.Format(LocalizationStrings.HomeViewExpertsButton, title);
            }
        }

        public System.Windows.Input.ICommand GoExpertListCommand
        {
            get
            {
                // A new command is built on every get; the lambda reads CollectionNames and
                // TypeKey when it runs, not when it is created.
                return new Cirrious.MvvmCross.ViewModels.MvxCommand(
                    () =>
                    {
                        ShowViewModel<ExpertListPageViewModel>(
                            new
                            {
                                collectionName = CollectionNames["collectionName"],
                                eventsCollectionName = CollectionNames["eventsCollectionName"],
                                expertsGroups = CollectionNames["expertsGroups"],
                                typeKey = TypeKey
                            });
                    });
            }
        }

        public string TypeKey { get; set; }

        public override void UpdateData()
        {
            base.UpdateData();

            // Reads the first Metadata item whose Parameter field matches the groups name; if none
            // exists, the method leaves all state unchanged.
            var block = DataManager.GetItemsWhere("Parameter", CollectionNames["expertsGroups"], "Metadata").FirstOrDefault();

            if (block != null)
            {
                // Value is split into non-empty lines of space-separated words. The first line
                // must have at least two words: "KF_ALL Experts" gives TypeKey "KF_ALL" and title
                // "Experts", and any further words are dropped.
                var input = block.Fields["Value"].Value.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var titles = input[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                title = titles[1];
                TypeKey = titles[0];

                RandomExpertList = new List<ExpertInfoViewModel>();

                var itemIds = new List<BusinessEntityBase>();

                // For KF_ALL, the first word of every line, including the KF_ALL line itself, is
                // used as a type key. Union merges the results and drops duplicate entities.
                if (TypeKey == "KF_ALL")
                {
                    foreach (string item in input)
                    {
                        string[] keyAndValue = item.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Only experts with a non-blank Photo are kept. The value is cast to
                        // string, so the Photo field must hold a string or null.
                        var items = DataManager.GetItemsWhere("Type", keyAndValue[0], CollectionNames["collectionName"])
                            .Where(o => 
                                !string.IsNullOrWhiteSpace((string) o.Fields["Photo"].Value)).ToList();
                        itemIds = itemIds.Union(items).ToList();
                    }
                }
                else
                {
                    itemIds = DataManager
                        .GetItemsWhere("Type", TypeKey, CollectionNames["collectionName"])
                        .Where(o => !String.IsNullOrWhiteSpace((string) o.Fields["Photo"].Value))
                        .ToList();
                }

                var idsCount = itemIds.Count();
                // At most six experts are taken. With 4 candidates only 4 slots are filled.
                var randomLength = Math.Min(6, idsCount);

                // Each pick draws from the items still left and then removes that item, so no
                // expert repeats. With 10 candidates, r falls in [0,10), then [0,9), and so on
                // down to [0,5).
                var rnd = new Random();

                for (var i = 0; i < randomLength; i++)
                {
                    var r = rnd.Next(0, idsCount - i);

                    RandomExpertList.Add(
                        new ExpertInfoViewModel(itemIds.ToList()[r]));
                   
                    itemIds.RemoveAt(r);
                }
               
                // Title and all six slots are announced, because the slot properties are computed
                // from RandomExpertList and raise no notifications of their own.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => RandomExpertList);
                RaisePropertyChanged(() => Expert0);
                RaisePropertyChanged(() => Expert1);
                RaisePropertyChanged(() => Expert2);
                RaisePropertyChanged(() => Expert3);
                RaisePropertyChanged(() => Expert4);
                RaisePropertyChanged(() => Expert5);
            }
        }
    }

    [NortarenMenuIgnore]
    public class PanoramaFavoritesEventsViewModel : BaseViewModel
    {
        public PanoramaFavoritesEventsViewModel()
        {
            // A weak handler is used so the favorites manager's event does not keep this view
            // model alive.
            Cirrious.CrossCore.Mvx.Resolve<IFavoritesManagerClient>().FaveStateChanged += new WeakEventHandler<FaveStateChangedEventArgs>(HandleFaveStateChanged).Handler;
        }

        public override string Title
        {
            get
            {
                return LocalizationStrings.PanoramaFavoritesEventsViewModelTitle;
            }
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        /// <summary>
        /// Returns false until the collection is loaded, and true only when the favorites were
        /// loaded and turned out empty.
        /// </summary>
        public bool IsEmptyVisible
        {
            get 
            {
                if (EventsGroupedCollection == null || EventsGroupedCollection.SourceEvents == null)
                    return false;
                else
                    return !EventsGroupedCollection.SourceEvents.Any();
            }
        }

        public EventInfoViewModel CurrentEventListItem { get; set; }

        public override void UpdateData()
        {
            base.UpdateData();

            var eventsProfileData = DataManager.GetFavorites("Events")
                .ToList();

            EventsGroupedCollection = new EventsDateListViewModel(eventsProfileData);

            // Selects the favorite with the earliest DateBegin among those whose DateEnd is still
            // in the future; on a tie, the first one found wins. Example at 11:00: A runs
            // 10:00–12:00 and B runs 9:00–13:00, so B is chosen. DateEnd and DateBegin are cast
            // straight to DateTime and must be non-null.
            CurrentEventListItem = null;
            foreach (var eventsPerDay in EventsGroupedCollection.GroupedEvents.GropedItems)
            {
                foreach (var eventItem in eventsPerDay)
                {
                    if ((DateTime)eventItem.Item.Fields["DateEnd"].Value > DateTime.Now)
                    {
                        if (CurrentEventListItem != null)
                        {
                            if ((DateTime)CurrentEventListItem.Item.Fields["DateBegin"].Value <= (DateTime)eventItem.Item.Fields["DateBegin"].Value)
                                continue;
                        }
                        CurrentEventListItem = eventItem;
                    }
                }
            }

            RaisePropertyChanged(() => EventsGroupedCollection);
            RaisePropertyChanged(() => IsEmptyVisible);
            RaisePropertyChanged(() => CurrentEventListItem);
        }

        /// <summary>
        /// Rebuilds only the grouped list. CurrentEventListItem keeps its old value until the next
        /// UpdateData.
        /// </summary>
        public void HandleFaveStateChanged(object sender, FaveStateChangedEventArgs e)
        {
            var eventsProfileData = DataManager.GetFavorites("Events")
                .ToList();

            EventsGroupedCollection = new EventsDateListViewModel(eventsProfileData);

            RaisePropertyChanged(() => EventsGroupedCollection);
            RaisePropertyChanged(() => IsEmptyVisible);
        }
    }

    [NortarenMenuIgnore]
    public class PanoramaNewsViewModel : NewsListPageViewModel
    {
        public PanoramaNewsViewModel()
            : base(10)
        {
            Init("News", "false", false);
        }

        public System.Windows.Input.ICommand GoNewsListCommand
        {
            get
            {
                return new Cirrious.MvvmCross.ViewModels.MvxCommand(
                    () =>
                    {
                        ShowViewModel<NewsListPageViewModel>(
                            new { collectionName = "News" });
                    });
            }
        }
    }

    [NortarenMenuIgnore]
    public class PanoramaSoonEventsViewModel : BaseViewModel
    {
        public Dictionary<string, string> CollectionNames;

        public PanoramaSoonEventsViewModel()
        {
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", "Events");
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        /// <summary>
        /// Initial title; UpdateData resets it on every refresh so the wording can switch back
        /// after using the program fallback.
        /// </summary>
        private string title = LocalizationStrings.Instance.PanoramaSoonEventsViewModelTitleSoon;

        public override string Title
        {
            get
            {
                return title;
            }
        }

        public System.Windows.Input.ICommand GoEventsListCommand
        {
            get
            {
                return new Cirrious.MvvmCross.ViewModels.MvxCommand(
                    () =>
                    {
                        ShowViewModel<EventsListPageViewModel>(
                            new { collectionName = CollectionNames["collectionName"] });
                    });
            }
        }

        public bool IsEmptyVisible
        {
            get 
            {
                if (EventsGroupedCollection == null || EventsGroupedCollection.SourceEvents == null)
                    return false;
                else
                    return !EventsGroupedCollection.SourceEvents.Any();
            }
        }

        public override void UpdateData()
        {
            base.UpdateData();

            title = LocalizationStrings.PanoramaSoonEventsViewModelTitleSoon;

            // Root events are those whose ParentId equals the long value 0.
            var rootEvents = DataManager.GetItemsWhere("ParentId", 0L, CollectionNames["collectionName"]);

            // Keeps events that have a DateBegin and a DateEnd later than now. A null DateEnd
            // makes the lifted comparison false, so such events are excluded. The rest are sorted
            // by start and then by title, and the first six are taken.
            var eventsProfileData = rootEvents
                .Where(o => 
                    o.Fields["DateBegin"].Value != null &&
                    (DateTime?)o.Fields["DateEnd"].Value > DateTime.Now)
                .OrderBy(o => (DateTime?)o.Fields["DateBegin"].Value)
                .ThenBy(o => o.Fields["Title"].Value)
                .Take(6)
                .ToList();

            // When nothing is upcoming, the first six root events in query order are shown instead
            // and the title switches to the program wording.
            if (eventsProfileData.Count <= 0)
            {
                title = LocalizationStrings.PanoramaSoonEventsViewModelTitleProgram;

                eventsProfileData = rootEvents
                                    .Take(6)
                                    .ToList();
            }

            EventsGroupedCollection = new EventsDateListViewModel(eventsProfileData);

            RaisePropertyChanged(() => EventsGroupedCollection);
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => IsEmptyVisible);
        }
    }
}
