/*
 * Base for expert list pages that split experts into participation-type groups and filter them by
 * the search text. ParseParticipationTypes builds the key-to-title map TypesTitles from a metadata
 * parameter and adds a catch-all KF_ALL group. UpdateSearchData then hands each group's filtered
 * experts to the subclass through ApplySearchFilterForGroup, naming the group by its title. Typing
 * restarts a one-shot 300 ms timer, so the search runs on the timer's thread once input pauses;
 * this is why TypesTitles is locked while it is read or rebuilt. Init must run before SearchText
 * is set, because the setter uses the timer that Init creates.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using System.Threading;

namespace Nortaren.ViewModels.Experts
{
    public abstract class ExpertListPageViewModelBase : BaseListPageViewModel
    {
        /// <summary>
        /// The group key to preselect once data has loaded; OnUpdateCompleted uses it.
        /// </summary>
        internal string TypeKey;

        private Timer searchTimer;

        private string searchText;

        /// <summary>
        /// Maps a group key to its display title. A metadata line such as "SPK Speakers" gives SPK
        /// -&gt; Speakers, and KF_ALL stands for the whole list.
        /// </summary>
        protected readonly Dictionary<string, string> TypesTitles = new Dictionary<string, string>();
        protected string expertsGroups;

        protected abstract void ApplySearchFilterForGroup(IEnumerable<BusinessEntityBase> groupItems, string groupValue);

        protected abstract void PopulateSelectedExpertGroup(string groupKey);

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    // Each change reschedules the timer to fire once in 300 ms, so fast typing
                    // triggers only one search, after the last change.
                    searchTimer.Change(300, Timeout.Infinite);
                }
            }
        }

        public ICommand ParticipationTypeSwitchCommand
        {
            get
            {
                // The index is a position among the titles, and the title found there, not the
                // key, is passed to the subclass. A negative index does nothing.
                return new MvxCommand<int>(index =>
                {
                    string groupKey = null;
                    if (index >= 0)
                    {
                        lock (TypesTitles)
                        {
                            groupKey = TypesTitles.Values.ElementAt(index);
                        }
                        PopulateSelectedExpertGroup(groupKey);
                    }
                });
            }
        }

        public MvxCommand SearchClearCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Sets the field rather than the property so the timer is not restarted, then
                    // refilters every group at once on the calling thread.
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

        protected void Init(string collectionName, string expertsGroups, string tagsSettingName, string typeKey, bool showFavorites)
        {
            Init(collectionName, tagsSettingName, showFavorites);
            this.expertsGroups = expertsGroups;
            searchTimer = new Timer(UpdateSearchData);
            TypeKey = typeKey;
        }

        protected virtual void UpdateSearchData(object timerState)
        {
            // A snapshot is taken under the lock so that a rebuild cannot change the map while
            // groups are being filtered.
            KeyValuePair<string, string>[] innerTypesTitles;
            lock (TypesTitles)
            {
                innerTypesTitles = TypesTitles.ToArray();
            }
            foreach (var group in innerTypesTitles)
            {
                IEnumerable<BusinessEntityBase> byGroupList;
                if (group.Key != "KF_ALL")
                    byGroupList = Items.Where(o => ((string) o.Fields["Type"].Value) == group.Key);
                else
                    byGroupList = Items;

                // A single word is searched with its spaces removed, so " smith " becomes "smith".
                // Several words, as in "ann smi", must each match some field, not necessarily the
                // same one.
                if (!String.IsNullOrWhiteSpace(searchText))
                {
                    var searchTextArr = searchText.Split(new[] {' ', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                    if (searchTextArr.Count() <= 1)
                        byGroupList = byGroupList.Where(o => ContainsSearchRequest(o, searchText.Replace(" ", "")));
                    else
                        byGroupList = byGroupList.Where(o => ContainsSearchRequest(o, searchTextArr));
                }

                // The filters are lazy LINQ queries and are evaluated only when the subclass
                // enumerates them.
                ApplySearchFilterForGroup(byGroupList, group.Value);
            }
            RaisePropertyChanged(() => IsEmptyVisible);
        }

        protected void OnUpdateCompleted()
        {
            // Preselects the group named by TypeKey if that key exists, then reapplies any search
            // text to the fresh data.
            if (TypeKey != null && TypesTitles.ContainsKey(TypeKey))
            {
                PopulateSelectedExpertGroup(TypesTitles[TypeKey]);
            }
            if (!string.IsNullOrEmpty(searchText))
                UpdateSearchData(null);
            RaisePropertyChanged(() => IsEmptyVisible);
        }

        protected bool ParseParticipationTypes()
        {
            bool typesTitlesChanged = false;
            // Takes the first matching metadata parameter. If there is none, the map is left
            // unchanged and false is returned.
            var expertsGroups = DataManager.GetItemsWhere("Parameter", this.expertsGroups, "Metadata").FirstOrDefault();
            if (expertsGroups != null)
            {
                string[] expertsGroupsArr = expertsGroups.Fields["Value"].Value.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Each line is split on spaces: the first token is the key and the second is the
                // title. Further tokens are not used.
                var parseSequnse = from s in expertsGroupsArr select s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The +1 accounts for KF_ALL. When the sizes are equal, the entries are compared
                // one by one, and any missing key or different title forces a rebuild.
                if (TypesTitles.Count == (expertsGroupsArr.Length + 1))
                {
                    foreach (var group in parseSequnse)
                    {
                        string title;
                        if (!TypesTitles.TryGetValue(group[0], out title) || title != group[1])
                        {
                            typesTitlesChanged = true;
                            break;
                        }
                    }
                }
                else
                    typesTitlesChanged = true;

                // The map is rebuilt only when it differs, and the method returns true only in
                // that case.
                if (typesTitlesChanged)
                {
                    lock (TypesTitles)
                    {
                        TypesTitles.Clear();
                        foreach (var group in parseSequnse)
                            TypesTitles.Add(group[0], group[1]);
                        if (!TypesTitles.ContainsKey("KF_ALL"))
                            TypesTitles.Add("KF_ALL", LocalizationStrings.ExpertsKfAllStaticTitle);
                    }
                }
            }
            return typesTitlesChanged;
        }

        /// <summary>
        /// Last and first names must start with the request, while organization and position need
        /// only contain it. Every check ignores case and skips absent or null fields. For example,
        /// "pet" matches a last name "Petrova" or an organization "Carpet works", but not a last
        /// name "Carpet".
        /// </summary>
        protected virtual bool ContainsSearchRequest(BusinessEntityBase expert, string request)
        {
            if (expert.Fields.Contains("LastName") && expert.Fields["LastName"].Value != null && ((string)expert.Fields["LastName"].Value).StartsWith(request, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (expert.Fields.Contains("FirstName") && expert.Fields["FirstName"].Value != null && ((string)expert.Fields["FirstName"].Value).StartsWith(request, StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (expert.Fields.Contains("Organization") && expert.Fields["Organization"].Value != null && ((string)expert.Fields["Organization"].Value).IndexOf(request, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;
            if (expert.Fields.Contains("Position") && expert.Fields["Position"].Value != null && ((string)expert.Fields["Position"].Value).IndexOf(request, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// Each word must pass the single-string check on its own.
        /// </summary>
        private bool ContainsSearchRequest(BusinessEntityBase expert, string[] searchTextArr)
        {
            return searchTextArr.All(searchString => ContainsSearchRequest(expert, searchString));
        }
    }
}
