/*
 * Lists experts split into groups keyed by type titles. When the base class reports new items,
 * OnItemsUpdated asks ParseParticipationTypes whether the type-to-title map changed. If it did, or
 * in favorites view, it rebuilds one ExpertsGroupedListViewModel per TypesTitles entry. The group
 * dictionary is locked during rebuilds and search filtering. Title and the empty placeholder fall
 * back to localized defaults when TypeKey has no title.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Nortaren.ViewModels.Notes;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertListPageViewModel : ExpertListPageViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Keyed by display title, the TypesTitles value, not by type key;
        /// PopulateSelectedExpertGroup and stale-group removal both rely on this.
        /// </summary>
        private readonly Dictionary<string, ExpertsGroupedListViewModel> participationGroupWithParticipationType = new Dictionary<string, ExpertsGroupedListViewModel>();

        #endregion

        #region Public Properties

        public static string StaticTitle
        {
            get { return LocalizationStrings.Instance.ExpertListPageViewModelStaticTitle; }
        }

        public string ExpertsEmptyPlaceholder
        {
            get
            {
                // The last character of the type title is removed before lowercasing it into the
                // favorites message, so "Speakers" becomes "Speaker" and then "speaker".
                string typeName =
                    (string.IsNullOrEmpty(TypeKey) || TypesTitles == null || !TypesTitles.ContainsKey(TypeKey))
                        ? LocalizationStrings.ExpertProfilePageViewModelTitle
                        : TypesTitles[TypeKey].Remove(TypesTitles[TypeKey].Length - 1);
                return showFavorites ? String.Format(LocalizationStrings.FavoriteExpertsEmpty, typeName.ToLower()) : LocalizationStrings.ExpertsEmpty;
            }
        }

        public string Title
        {
            get
            {
                return (string.IsNullOrEmpty(TypeKey) || TypesTitles == null || !TypesTitles.ContainsKey(TypeKey))
                    ? LocalizationStrings.Instance.ExpertListPageViewModelStaticTitle
                    : TypesTitles[TypeKey];
            }
        }

        public IEnumerable<ExpertsGroupedListViewModel> ParticipationGroupWithParticipationType
        {
            get { return participationGroupWithParticipationType.Values.ToArray(); }
        }

        ExpertsGroupedListViewModel selectedParticipationGroup;
        public ExpertsGroupedListViewModel SelectedParticipationGroup
        {
            get { return selectedParticipationGroup; }
            set { SetProperty(ref selectedParticipationGroup, value); }
        }

        #endregion

        public void Init(string collectionName, string expertsGroups, string typeKey, string expertTagsCollectionName, bool isFavoritesView)
        {
            // The third base argument joins the collection name, "TagsAndIsFavorite" and the flag,
            // so "Experts" with true gives "ExpertsTagsAndIsFavoriteTrue"; note that typeKey is
            // passed after it.
            base.Init(collectionName, expertsGroups, collectionName + "TagsAndIsFavorite"+isFavoritesView, typeKey, isFavoritesView);
        }

        protected override void ApplySearchFilterForGroup(IEnumerable<Mobile.Core.BL.Contracts.BusinessEntityBase> groupItems, string groupValue)
        {
            ExpertsGroupedListViewModel targetExpertsGroup;
            lock (participationGroupWithParticipationType)
            {
                // Groups are matched by GroupKey; results for a group not present are dropped, and
                // ItemsList is assigned outside the lock.
                targetExpertsGroup =
                    participationGroupWithParticipationType.Values.FirstOrDefault(o => o.GroupKey == groupValue);
            }
            if (targetExpertsGroup == null)
                return;
            targetExpertsGroup.ItemsList = groupItems.ToArray();
        }

		public override bool IsEmptyVisible
		{
			get
			{
			    // The empty state depends only on the selected group, so it shows even when other
			    // groups have items.
			    return SelectedParticipationGroup == null || SelectedParticipationGroup.GropedItems == null ||
			           SelectedParticipationGroup.GropedItems.Count == 0;
			}
		}

        protected override IEnumerable<Nortaren.Mobile.Core.BL.Contracts.BusinessEntityBase> GetItems()
        {
            return DataManager.GetItems(CollectionName);
        }

        protected override void OnItemsUpdated()
        {
            bool typesTitlesChanged = ParseParticipationTypes();

            // In favorites view the groups are rebuilt on every update, even when the titles are
            // unchanged.
            if (typesTitlesChanged || ShowFavorites)
            {
                lock (participationGroupWithParticipationType)
                {
                    // The keys are copied to an array first so groups whose title no longer
                    // appears in TypesTitles can be removed during the loop.
                    var targetParticipationGroups = participationGroupWithParticipationType.Keys.ToArray();
                    for (int i = 0; i < targetParticipationGroups.Length; i++)
                    {
                        if (!TypesTitles.ContainsValue(targetParticipationGroups[i]))
                        {
                            participationGroupWithParticipationType.Remove(targetParticipationGroups[i]);
                        }
                    }

                    lock (TypesTitles)
                    {
                        foreach (var group in TypesTitles)
                        {
                            // The "KF_ALL" key takes every item; any other key keeps only items
                            // whose Type field equals that key.
                            var groupExperts =
                                group.Key == "KF_ALL"
                                    ? Items
                                    : Items.Where(o => (string)o.Fields["Type"].Value == group.Key);
                            string groupKey = group.Value;
                            // Assigning by index replaces an existing group with the same title
                            // instead of throwing on a duplicate.
                            participationGroupWithParticipationType[groupKey] = CreateGroupModel(groupExperts, groupKey);
                        }
                    }
                }
            }

            OnUpdateCompleted();

            // The property notifications follow OnUpdateCompleted and use the same condition as
            // the rebuild.
            if (typesTitlesChanged || ShowFavorites)
            {
                this.RaisePropertyChanged(() => ParticipationGroupWithParticipationType);
                this.RaisePropertyChanged(() => ExpertsEmptyPlaceholder);
                this.RaisePropertyChanged(() => Title);
            }
        }

        protected override void PopulateSelectedExpertGroup(string groupKey)
        {
            SelectedParticipationGroup = participationGroupWithParticipationType[groupKey];
        }

        /// <summary>
        /// Virtual so subclasses can build the group model differently. This version stamps
        /// expertsGroups onto every item of every group in the new model.
        /// </summary>
        protected virtual ExpertsGroupedListViewModel CreateGroupModel(IEnumerable<BusinessEntityBase> groupItems, string groupKey)
        {
            var model = new ExpertsGroupedListViewModel(groupItems.ToArray(), groupKey);
            foreach (var item in model.GropedItems.SelectMany(x => x.GetItems()).Select(y => y))
            {
                item.ExpertsGroups = expertsGroups;
            }

            return model;
        }
    }
}
