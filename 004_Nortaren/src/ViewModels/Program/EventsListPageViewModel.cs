/*
 * Backs an events page that shows either the events whose ParentId is 0, narrowed by an optional
 * tag, or the favorites from the same collection. UpdateData and the CurrentState setter both load
 * a list into EventsGroupedCollection.SourceEvents and then raise property notifications so that
 * bound controls re-read the derived flags and texts. The chosen tag is saved through
 * SettingManager as an ID string. GetTagsCollection puts a synthetic all tag with ID -1 first, and
 * ApplyFilter treats that ID as no filter. TagsCollection and tagsAllowed are set in UpdateData,
 * so filtering depends on it having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Program.EventProfile;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.Interfaces.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using QuaroLin.Nortaren.DataManifest;
using Android.Graphics;

namespace Nortaren.ViewModels.Program
{
    public class EventsListPageViewModel : BasePageViewModel
    {
        private const string SELECTED_EVENT_TAG_KEY = "SelectedEventTag";
        /// <summary>
        /// Defaults to Program (0), so assigning Program before any switch changes nothing and
        /// loads no data; UpdateData does the first load.
        /// </summary>
        private EventsListPageState currentState;
        /// <summary>
        /// False until UpdateData finds an EventTags entity in the current conference.
        /// </summary>
        private bool tagsAllowed;

        /// <summary>
        /// Keyed by the constructor's parameter names, so GetEvents and GetFavoriteEvents look up
        /// the collection under the literal key collectionName.
        /// </summary>
        public Dictionary<string, string> CollectionNames;

        public EventsListPageViewModel(string collectionName, string areaCollectionName, string expertsCollectionName,string eventTagsCollectionName)
        {
            CollectionNames = new Dictionary<string, string> ();
            CollectionNames.Add ("collectionName",collectionName);
            CollectionNames.Add ("areaCollectionName",areaCollectionName);
            CollectionNames.Add ("expertsCollectionName",expertsCollectionName);
            CollectionNames.Add ("eventTagsCollectionName",eventTagsCollectionName);
            EventsGroupedCollection = new EventsDateListViewModel(CollectionNames);
			// Whenever the list model reports changed data, bound views must re-read
			// AndroidScrollInfoList and IsEmptyVisible.
			EventsGroupedCollection.DataChanged += (s, e) => 
                {
                    RaisePropertyChanged("AndroidScrollInfoList");
                    RaisePropertyChanged("IsEmptyVisible");
                };
        }

        #region Static
        public static string StaticTitle
        {
            get
            {
                return Localization.LocalizationStrings.Instance.EventsListPageViewModelStaticTitle;
            }
        }

        #endregion

		public List<BusinessEntityBase> TagsCollection {
			get; set;
		}

		public BusinessEntityBase SelectedTag {
			get {
                string tagId = SettingManager.GetSetting<string>(SELECTED_EVENT_TAG_KEY);

                // If no tags are loaded, or tags are disabled, there is no selection.
                if (TagsCollection == null)
                {
						return null;
				}

                // When nothing is saved yet, this defaults to the first entry, which
                // GetTagsCollection makes the all tag.
                if (this.tagsAllowed && string.IsNullOrWhiteSpace(tagId))
                {
                    return TagsCollection[0];
            }
                else
                {
                    // Matches the stored ID, so a stored 5 picks the tag with ID 5; returns null
                    // if no tag has that ID.
                    return TagsCollection
                                   .Where(o => o.ID == long.Parse(tagId))
                                   .FirstOrDefault();
            }

			} set {
                // Choosing the all tag stores -1, which the getter's lookup maps back to that same
                // first entry.
                SettingManager.SetSetting(SELECTED_EVENT_TAG_KEY, value.ID.ToString());
			}
		}

		public MvxRelayCommand<int> TagSelectionCommand {
			get {
				// Index 0 is the all tag. The checked flags are raised first, and then UpdateData
				// reloads the list with the new filter.
				return new MvxRelayCommand<int> (
					(selectedId) => {
						SelectedTag = TagsCollection[selectedId];
                        RaisePropertyChanged("DeleteFilterButtonIsChecked");
                        RaisePropertyChanged("FilterButtonIsChecked");
						UpdateData();
					});
			}
		}

		public bool FilterButtonIsChecked {
			get {
                // Compares references with the first entry. The getter returns an element of
                // TagsCollection, so picking the all tag yields false.
                if ((SelectedTag != null) && (SelectedTag != TagsCollection[0]))
                {
						return true;
				}
						return false;
			}
		}

		public bool DeleteFilterButtonIsChecked {
			get {
                if ((SelectedTag != null) && (SelectedTag != TagsCollection[0]))
                {
						return true;
				}
                return false;
			}
		}

		public bool IsFilterButtonVisible {
			get; set;
		}

		public bool VisibleFilterButton {
			get {
                // GetTagsCollection always adds the all tag, so any loaded tag list counts as
                // having tags.
                if ((TagsCollection != null) && (TagsCollection.Count > 0))
                {
						return true;
				}
						return false;
			}
		}

		public bool IsEmptyVisible {
			get {
                // False while nothing is loaded; true only once a loaded list has zero events.
                if ((EventsGroupedCollection == null) || (EventsGroupedCollection.SourceEvents == null))
                {
						return false;
                }
                return (EventsGroupedCollection.SourceEvents.Count == 0);
			}
		}

		public string EmptyText {
			get {
                if (CurrentState == EventsListPageState.Program)
                {
                    return LocalizationStrings.ProgramEmpty;
				} else {
                    return LocalizationStrings.FavoriteEmpty;
				}
			}
		}

		public EventsListPageState CurrentState 
        {
			get { 
				return currentState;
			}
			set
            {
                // Reassigning the same state does nothing, so there is no reload and no
                // notification.
                if (value != currentState)
                {
						currentState = value;
                    switch (currentState)
                    {
                        case EventsListPageState.Favorites:
                            {
                                // Favorites ignore the tag filter, so the filter button is hidden.
                                IsFilterButtonVisible = false;
                                EventsGroupedCollection.SourceEvents = GetFavoriteEvents();
                                break;
                            }
                        case EventsListPageState.Program:
                            {
                                // In Program the filter button shows only when the conference has
                                // tags.
                                if (tagsAllowed)
                                {
                                    IsFilterButtonVisible = true;
                                }
                                else
                                {
                                    IsFilterButtonVisible = false;
                                }
                                EventsGroupedCollection.SourceEvents = ApplyFilter(GetEvents());
                                break;
                            }
                    }
                    // LoadVisibility and EmptyText depend on the state, so they are re-announced
                    // after the list is swapped.
                    RaisePropertyChanged("IsFilterButtonVisible");
                    RaisePropertyChanged("LoadVisibility");
                    RaisePropertyChanged("EmptyText");
                    RaisePropertyChanged("IsEmptyVisible");

                }
			}
		}

        public override string Title
        {
            get
            {
                return LocalizationStrings.EventsListPageViewModelTitle;
            }
        }

		public String ConferenceLogo
		{
			get
			{
				// Returns the Value of the first Metadata item whose Parameter is LogoUrl; First
				// throws InvalidOperationException when no such item exists.
				return DataManager.
					GetItemsWhere("Parameter","LogoUrl","Metadata").First<BusinessEntityBase>().
					Fields["Value"].Value.ToString ();
			}
		}

		public Color BadgeConferenceColor
		{
			get
			{
				Color badgeColor = this.ConferenceColor;
				// An alpha of 78 out of 255 leaves the conference color about 31% opaque.
				badgeColor.A = 78;
				return badgeColor;
			}
		}

        public string LoadVisibility
        {
            get
            {
                // Returns a binding value: null in Program, Visible in Favorites.
                if (CurrentState == EventsListPageState.Program)
                {
                    return null;
                }
                return "Visible";
            }
        }

		public EventsDateListViewModel EventsGroupedCollection {
			get;set;
		}

		public MvxRelayCommand<int> PorgramAndFavoritesChangeCommand {
			get {
				return new MvxRelayCommand<int>(
					(index) => {
                        // Index 0 selects Program; every other index selects Favorites.
                        if (index == 0)
                            CurrentState = EventsListPageState.Program;
                        else
                            CurrentState = EventsListPageState.Favorites;
					});
			}
		}

		public override void UpdateData()
		{


            this.tagsAllowed = EntitiesManager.CurrentConference.Entities.Contains("EventTags");

            if (this.tagsAllowed)
			{
				// The tags must be rebuilt before the load below, because ApplyFilter reads
				// SelectedTag, which looks in TagsCollection.
				TagsCollection = GetTagsCollection ();
			} else {
				TagsCollection = null;
			}

			if (CurrentState == EventsListPageState.Program)
			{
				EventsGroupedCollection.SourceEvents = ApplyFilter(GetEvents());

			} else {
				EventsGroupedCollection.SourceEvents = GetFavoriteEvents ();
			}

            RaisePropertyChanged("TagsCollection");
            RaisePropertyChanged("SelectedTag");
            RaisePropertyChanged("VisibleFilterButton");
            RaisePropertyChanged("DeleteFilterButtonIsChecked");
            RaisePropertyChanged("FilterButtonIsChecked");
            RaisePropertyChanged("IsEmptyVisible");
            RaisePropertyChanged("EmptyText");

            // Existing event view models in the current group refresh their like state as well.
            if (EventsGroupedCollection.CurrentEventsGroup != null)
            {
                foreach (EventInfoViewModel evm in EventsGroupedCollection.CurrentEventsGroup)
                {
                    evm.UpdateLike();
                }
            }
		}

		public List<BusinessEntityBase> ApplyFilter(List<BusinessEntityBase> sourceEvents)
		{
			// A null selection or the all tag (ID -1) returns the input list unchanged.
			if ((SelectedTag == null) || (SelectedTag.ID == -1))
			{
				return sourceEvents;
			} else {
				// The Tags field holds space-separated IDs. With "3 17" and tag 17 selected, the
				// event stays; events with no Tags value drop out.
				var filteredList = sourceEvents
                                   .Where(o => ((o.Fields["Tags"]!=null)&&(o.Fields["Tags"].Value != null) && (((string)o.Fields["Tags"].Value).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                                       .Select(o1 => long.Parse(o1)).Contains(this.SelectedTag.ID))
					));
				return filteredList.ToList();
			}

		}

        public List<BusinessEntityBase> GetTagsCollection()
		{
            // Sorts by SortIndex, counting a missing or null index as 0, then by Title. For
            // example, A(2), B(none), C(1) gives B, C, A.
            var tagsCollection = DataManager.GetItems("EventTags").
				OrderBy(o => (o.Fields.Contains("SortIndex") && (o.Fields["SortIndex"].Value != null)) ? (int)o.Fields["SortIndex"].Value : 0).
				ThenBy(o => (string)o.Fields["Title"].Value);
            List<BusinessEntityBase> resultCollection = new List<BusinessEntityBase>();
            // A synthetic first entry built from the EventTags entity definition; ApplyFilter
            // reads its ID of -1 as no filter.
            BusinessEntityBase allTag = new BusinessEntityBase(EntitiesManager.CurrentConference.Entities["EventTags"]);
            allTag.ID = -1;
            allTag.Fields["Title"].Value = LocalizationStrings.EventsListPageViewModelAllTagTitle;
            allTag.Fields["Color"].Value = "#00FFFFFF";


            resultCollection.Add(allTag);
            resultCollection.AddRange(tagsCollection);

			return resultCollection;
		}

        private List<BusinessEntityBase> GetEvents()
        {
            // Returns only the items in the configured collection whose ParentId is 0.
            return DataManager.GetItemsWhere("ParentId", (long)0, CollectionNames["collectionName"]).ToList<BusinessEntityBase>();
        }

        private List<BusinessEntityBase> GetFavoriteEvents()
        {
            return DataManager.GetFavorites(CollectionNames["collectionName"]).ToList<BusinessEntityBase>();
        }





    }
}
