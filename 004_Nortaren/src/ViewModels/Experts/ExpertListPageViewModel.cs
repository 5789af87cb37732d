/*
 * Shows experts split by participation type, with one ExpertsGroupedListViewModel per type, a tab
 * switcher and a debounced text search. LoadData runs on the thread pool. It groups all items in
 * the experts collection by their Type field text. It also reads the type list from the first item
 * returned by DataManager.GetItemsWhere for the expertsGroups name, where each line maps a Type
 * key to a title. Titles key the group dictionary and serve as tab labels. LoadData and the search
 * refresh both hold dataLock while touching typesTitles, participationGroupsData and the group
 * dictionary. Typing into SearchText restarts a 300 ms one-shot timer whose callback refilters
 * every group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using Cirrious.MvvmCross.Commands;

using Nortaren.Localization;
using Nortaren.ViewModels.BasedViewModels;

using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertListPageViewModel : BasePageViewModel
    {
        #region Attributes
        /// <summary>
        /// Holds the keys "collectionName", "eventsCollectionName" and "expertsGroups". It is
        /// handed to every group and item view model, which read these exact keys.
        /// </summary>
        public Dictionary<string, string> CollectionNames;
        #endregion

        #region Constructors

        public ExpertListPageViewModel(string collectionName,string eventsCollectionName, string expertsGroups)
        {
            CollectionNames=new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("eventsCollectionName", eventsCollectionName);
            CollectionNames.Add("expertsGroups", expertsGroups);
            // Timer(callback) starts with infinite due time and period, so it never fires until
            // SearchText calls Change.
            searchTimer = new Timer(UpdateSearchData);
        }

        #endregion

        #region Properties

        public static string StaticTitle
        {
            get { return LocalizationStrings.Instance.ExpertListPageViewModelStaticTitle; }
        }

        /// <summary>
        /// Builds a fresh list from the dictionary values on each read, and returns null before the
        /// first LoadData.
        /// </summary>
        public List<ExpertsGroupedListViewModel> ParticipationGroupWithParticipationType
        {
            get
            {
                if (participationGroupWithParticipationType != null)
                    return participationGroupWithParticipationType.Values.ToList();

                return null;
            }
        }

        public ExpertsGroupedListViewModel SelectedParticipationGroup { get; set; }

        /// <summary>
        /// Despite the name, these are the type titles, not the Type keys. An index into this list
        /// is turned back into a dictionary key by PopulateSelectedExpertGroup.
        /// </summary>
        public List<string> ParticipationTypeKeys
        {
            get
            {
                if (typesTitles == null)
                    return new List<string>();

                return typesTitles.Values.ToList();
            }
        }

        public ICommand ParticipationTypeSwitchCommand
        {
            get
            {
                return new MvxRelayCommand<int>((index) =>
                                                    {
                                                        // A negative index is ignored. Otherwise the index
                                                        // is remembered so that LoadData can reselect the
                                                        // same tab after a reload.
                                                        if (index >= 0)
                                                        {
                                                            SelectedParticipationGroupId = index;

                                                            PopulateSelectedExpertGroup(index);
                                                        }
                                                    });
            }
        }

        private int SelectedParticipationGroupId { get; set; }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Only an actual change restarts the timer. Because each Change pushes the due
                // time back, typing "a" then "b" 100 ms apart yields a single search 300 ms after
                // "b".
                if (searchText != value)
                {
                    searchText = value;
                    searchTimer.Change(300, Timeout.Infinite);
                }
            }
        }

        public bool IsEmptyVisible
        {
            get
            {
                // False when no group is selected or its items are not built yet. True only when
                // the selected group's Count is zero.
                if (SelectedParticipationGroup == null || SelectedParticipationGroup.GropedItems == null)
                    return false;
                return SelectedParticipationGroup.GropedItems.Count == 0;
            }
        }

        public MvxRelayCommand SearchClearCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                                               {
                                                   // Writes the backing field instead of SearchText so
                                                   // that the timer is not restarted, then refilters at
                                                   // once instead of waiting 300 ms.
                                                   searchText = "";
                                                   RaisePropertyChanged(() => SearchText);
                                                   UpdateSearchData(null);
                                               });
            }
        }

        public override string Title
        {
            get { return LocalizationStrings.ExpertListPageViewModelTitle; }
        }
        #endregion

        #region Methods

        private void UpdateSearchData(object timerState)
        {
            // Runs on the thread pool and holds dataLock, so it waits for an in-progress LoadData.
            // It does nothing until both the types and the grouped data exist.
            ThreadPool.QueueUserWorkItem((state) =>
                                         {
                                             lock (dataLock)
                                             {
                                             if (typesTitles == null || participationGroupsData == null)
                                                 return;
                                             foreach (var group in typesTitles)
                                             {
                                                 // For each type, the Type-key group of raw experts
                                                 // is paired with the view model whose GroupKey is
                                                 // that type's title. First() relies on LoadData
                                                 // having created a view model for every title.
                                                 var exOfTheGroup =
                                                     participationGroupsData.Where(o => o.Key == group.Key).FirstOrDefault();
                                                 if (exOfTheGroup != null)
                                                 {
                                                     var selectedGroup =
                                                         ParticipationGroupWithParticipationType.Where(
                                                             o => o.GroupKey == group.Value).First();
                                                     // The query is lowercased once here, because
                                                     // ContainsSearchRequest compares it against
                                                     // lowercased field values.
                                                     selectedGroup.ItemsList = ApplySearchFilter(exOfTheGroup,
                                                                                                 searchText.ToLower());
                                                 }
                                             }
                                             }
                                             // Raised outside the lock. An early return above
                                             // leaves the whole lambda, so this notification is
                                             // skipped in that case.
                                             RaisePropertyChanged(() => IsEmptyVisible);
                                         });
        }

        public override void UpdateData()
        {
            ThreadPool.QueueUserWorkItem(LoadData);
        }

        private IEnumerable<BusinessEntityBase> ApplySearchFilter(IEnumerable<BusinessEntityBase> experts, string request)
        {
            // A blank query returns the sequence unchanged. Otherwise the Where is deferred and is
            // evaluated when ItemsList consumes it.
            if (!string.IsNullOrWhiteSpace(request))
                experts = experts.Where(o => ContainsSearchRequest(o, request));

            return experts;
        }

        /// <summary>
        /// Last and first names match by prefix, while organization and position match anywhere in
        /// the text. Missing or null fields are skipped. For example, "ann" matches FirstName
        /// "Anna" and Position "Planning Officer", but not FirstName "Joanna".
        /// </summary>
        private bool ContainsSearchRequest(BusinessEntityBase expert, string request)
        {
            if (expert.Fields.Contains("LastName") && expert.Fields["LastName"].Value != null && ((string)expert.Fields["LastName"].Value).ToLower().StartsWith(request))
                return true;

            if (expert.Fields.Contains("FirstName") && expert.Fields["FirstName"].Value != null && ((string)expert.Fields["FirstName"].Value).ToLower().StartsWith(request))
                return true;

            if (expert.Fields.Contains("Organization") && expert.Fields["Organization"].Value != null && ((string)expert.Fields["Organization"].Value).ToLower().Contains(request))
                return true;

            if (expert.Fields.Contains("Position") && expert.Fields["Position"].Value != null && ((string)expert.Fields["Position"].Value).ToLower().Contains(request))
                return true;

            return false;
        }

        private void PopulateSelectedExpertGroup(int groupId)
        {
            // The index selects a title from ParticipationTypeKeys, and that title is the
            // dictionary key of the group to show.
            SelectedParticipationGroup = participationGroupWithParticipationType[ParticipationTypeKeys[groupId]];
            RaisePropertyChanged(() => SelectedParticipationGroup);
            RaisePropertyChanged(() => IsEmptyVisible);
        }

        #region Expert data manipulation

        private void ParseParticipationTypes()
        {
            // Returns early, leaving typesTitles as it was (null on first load), when no item is
            // found.
            var first = DataManager.GetItemsWhere("Parameter", CollectionNames["expertsGroups"], "Metadata").FirstOrDefault();
            if (first == null)
                return;
            // The Value text is split into lines with blank lines dropped. Each line is split on
            // spaces, and its first token becomes the Type key while the second becomes the title.
            // For example, "1 Speakers\n2 Moderators" gives {"1": "Speakers", "2": "Moderators"}.
            // Only the second token is kept, so a title cannot contain spaces.
            var parametrs = first.Fields["Value"].Value.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            typesTitles = new Dictionary<string, string>();
            foreach (var split in parametrs)
            {
                var pair = split.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                typesTitles.Add(pair[0], pair[1]);
            }
        }
        #endregion

        private void LoadData(Object state)
        {
            // The whole reload holds dataLock, so a search callback queued meanwhile waits and
            // then sees complete data.
            lock (dataLock)
            {
            if (participationGroupWithParticipationType == null)
                participationGroupWithParticipationType = new Dictionary<string, ExpertsGroupedListViewModel>();

            // GroupBy is deferred, so each later Where over participationGroupsData enumerates and
            // regroups the sequence GetItems returned again.
            participationGroupsData = DataManager.GetItems(CollectionNames["collectionName"]).GroupBy(o => o.Fields["Type"].Value.ToString());
            ParseParticipationTypes();
            if (typesTitles == null)
                return;

            // The keys are copied first so that entries can be removed without modifying the
            // dictionary while it is enumerated.
            var keys = participationGroupWithParticipationType.Keys.ToList();

            for (int i = 0; i < keys.Count; i++)
            {
                // Drops group view models whose title no longer appears in the type list.
                if (!typesTitles.Values.Contains(keys[i]))
                    participationGroupWithParticipationType.Remove(keys[i]);
            }

            foreach (var group in typesTitles)
            {

                var groupWithExperts = participationGroupsData.Where(o => o.Key == group.Key).FirstOrDefault();
                List<BusinessEntityBase> experts;
                // A type with no experts still gets a group, built from an empty list, so every
                // tab exists.
                if (groupWithExperts == null)
                    experts = new List<BusinessEntityBase>();
                else
                    experts = groupWithExperts.ToList();
                var model = new ExpertsGroupedListViewModel(experts, typesTitles[group.Key], CollectionNames);

             
                // Always replaces any existing model for the title, so each reload rebuilds every
                // group from fresh data.
                if (!participationGroupWithParticipationType.ContainsKey(typesTitles[group.Key]))
                    participationGroupWithParticipationType.Add(typesTitles[group.Key], model);
                else
                    participationGroupWithParticipationType[typesTitles[group.Key]] = model;
            }

            // Falls back to the first tab when the remembered index is past the end. For example,
            // with 3 types and a remembered index of 3, tab 0 is shown.
            if (SelectedParticipationGroupId >= typesTitles.Count)
                PopulateSelectedExpertGroup(0);
            else
                PopulateSelectedExpertGroup(SelectedParticipationGroupId);

            // A non-empty query is reapplied to the rebuilt groups. The queued work item waits on
            // dataLock until this method releases it.
            if (!string.IsNullOrEmpty(searchText))
                UpdateSearchData(null);

            RaisePropertyChanged(() => ParticipationGroupWithParticipationType);
            RaisePropertyChanged(() => ParticipationTypeKeys);
            RaisePropertyChanged("typesTitles");
            RaisePropertyChanged(() => IsEmptyVisible);
            }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Maps each Type key to its title.
        /// </summary>
        private Dictionary<string, string> typesTitles;
        /// <summary>
        /// Maps each title to the group view model shown for it.
        /// </summary>
        private Dictionary<string, ExpertsGroupedListViewModel> participationGroupWithParticipationType;
        private IEnumerable<IGrouping<string, BusinessEntityBase>> participationGroupsData;
        /// <summary>
        /// One-shot debounce timer for search. Its callback runs UpdateSearchData.
        /// </summary>
        private Timer searchTimer;
        private string searchText;
        private readonly object dataLock = new object();
        #endregion
    }
}
