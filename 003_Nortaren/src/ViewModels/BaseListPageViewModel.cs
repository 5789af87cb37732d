/*
 * Base for list pages that show the entities of one collection, narrowed by selected tags or
 * replaced by favourites. Init reads the collection's "Tags" field definition to find the linked
 * tag collection, builds a synthetic "all tags" entity and restores the saved tag selection. It
 * must run before UpdateData. UpdateData loads tables and the sorted tag list, rebuilds Items
 * through UpdateItems, then raises change notifications for bindings. UpdateItems hands its result
 * to OnItemsUpdated, which the flat subclass turns into item view models. Tag selection is kept as
 * a set of id strings, saved to a setting as one space-joined string, and each change reruns
 * UpdateData.
 */
namespace Nortaren.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    using Cirrious.MvvmCross.ViewModels;

    using global::Nortaren.ApplicationObjects;
    using global::Nortaren.Mobile.Core;
    using global::Nortaren.Mobile.Core.BL.Contracts;
    using global::Nortaren.Mobile.Core.BL.Managers;
    using global::Nortaren.Mobile.Core.DAL;
    using global::Nortaren.Mobile.Core.DL.SQLite;

    public abstract class BaseListPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Ids are kept as strings so they compare directly with the ids split from each item's
        /// Tags value and from the saved setting.
        /// </summary>
        private readonly HashSet<string> selectedTagIds = new HashSet<string>();

        /// <summary>
        /// Name of the collection that the "Tags" field links to, or empty when there is no such
        /// link.
        /// </summary>
        private string tagsCollectionName;

        private string tagsSettingName;

        /// <summary>
        /// A single space, used both to join ids when saving and to split them when reading.
        /// </summary>
        static readonly string[] IdSeparator = { " " };

        internal bool showFavorites;

        /// <summary>
        /// Recomputed by each UpdateData call and true only when a tag collection name exists and
        /// the current conference defines it.
        /// </summary>
        private bool tagsAllowed;

        /// <summary>
        /// Synthetic tag with ID -1 built by Init; it stays null when no tag collection exists.
        /// </summary>
        private BusinessEntityBase universalTag;

        public BaseListPageViewModel()
        {
            this.TagsSelectionChanged = new MvxCommand<SelectionChangedEventArgs>(this.OnTagsSelectionChanged);
        }

        public IEnumerable<BusinessEntityBase> TagsCollection { get; private set; }

        public IEnumerable<BusinessEntityBase> Items { get; private set; }

        public IEnumerable<BusinessEntityBase> SelectedTags
        {
            get
            {
                if (!this.tagsAllowed)
                {
                    return Enumerable.Empty<BusinessEntityBase>();
                }

                // Only ids present in the loaded TagsCollection show here; other saved ids stay in
                // the set and still take part in filtering.
                return this.TagsCollection.Where(o => this.selectedTagIds.Contains(o.ID.ToString())).ToArray();
            }
        }

        public BusinessEntityBase AllTagsSelectedItem
        {
            get
            {
                return this.universalTag;
            }
        }

        public bool FilterButtonIsChecked
        {
            get { return this.selectedTagIds.Any(); }
        }

        public bool IsFilterButtonVisible
        {
            // Outside favourites mode, needs tags to be enabled and loaded, plus either an
            // existing selection that can be cleared or some item carrying tags.
            get { return !this.showFavorites && this.tagsAllowed && this.TagsCollection.Any() && (this.selectedTagIds.Any() || this.AnyItemContainsTags()); }
        }

        public virtual bool IsEmptyVisible
        {
            // A null Items value, before the first update, does not count as empty.
            get { return this.Items != null && !this.Items.Any(); }
        }

        public bool ShowFavorites
        {
            get
            {
                return this.showFavorites;
            }

            set
            {
                // Assigning the current value does nothing; a real change reloads the items
                // immediately.
                if (value != this.showFavorites)
                {
                    this.showFavorites = value;
                    this.UpdateItems();
                    this.RaisePropertyChanged<bool>(() => this.IsFilterButtonVisible);
                    this.RaisePropertyChanged<bool>(() => this.IsEmptyVisible);
                }
            }
        }

        public MvxCommand<int> PorgramAndFavoritesChangeCommand
        {
            get
            {
                return new MvxCommand<int>(
                    index =>
                        {
                            // Index 0 selects the full list; any other index shows favourites.
                            this.ShowFavorites = index != 0;
                        });
            }
        }

        public ICommand TagsSelectionChanged { get; private set; }

        protected string CollectionName { get; private set; }

        public override void UpdateData()
        {
            // With no current conference nothing is loaded, and the previous Items and tags
            // remain.
            if (EntitiesManager.CurrentConference == null)
            {
                return;
            }

            try
            {
                // Collections named in VirtualCollectionsNames are not passed to LoadAllTables.
                if (!string.IsNullOrEmpty(this.CollectionName) && !DataManager.VirtualCollectionsNames.Contains(this.CollectionName))
                {
                    DataManager.LoadAllTables(this.CollectionName);
                }
                this.tagsAllowed = !string.IsNullOrEmpty(this.tagsCollectionName) && EntitiesManager.CurrentConference.Entities.Contains(this.tagsCollectionName);

                // ToArray fixes the sorted tag list once, so the bindings do not re-query it.
                this.TagsCollection = this.tagsAllowed ? this.GetTagsCollection().ToArray() : Enumerable.Empty<BusinessEntityBase>();

                this.UpdateItems();

                // Notifications are raised only after both tags and items are refreshed, so bound
                // properties read consistent state.
                this.RaisePropertyChanged<IEnumerable<BusinessEntityBase>>(() => this.TagsCollection);
                this.RaisePropertyChanged<IEnumerable<BusinessEntityBase>>(() => this.SelectedTags);
                this.RaisePropertyChanged<bool>(() => this.IsFilterButtonVisible);
                this.RaisePropertyChanged<bool>(() => this.FilterButtonIsChecked);
                this.RaisePropertyChanged<bool>(() => this.IsEmptyVisible);
            }
            catch (Exception exception)
            {
                Console.WriteLine("UpdateData ({0}) exception: {1}", this.GetType().Name, exception);
                var sqliteException = exception as SQLiteException;
                // A SQLite "no such table" error resets LatestManifestUpdateTime to
                // DateTime.MinValue. Every exception is logged and swallowed, and the last loaded
                // data stays in place.
                if (sqliteException != null && sqliteException.Result == SQLite3.Result.Error && sqliteException.Message.Contains("no such table"))
                {
                    SettingManager.LatestManifestUpdateTime = DateTime.MinValue;
                }

                Logger.Instance.Log(exception);
            }
        }

        public void OnTagsSelectionChanged(SelectionChangedEventArgs args)
        {
            var changed = false;

            // HashSet Remove and Add return false when nothing changes, so |= records only real
            // changes; removing unknown ids or adding existing ones leaves changed false.
            foreach (BusinessEntityBase removedItem in args.RemovedItems)
            {
                changed |= this.selectedTagIds.Remove(removedItem.ID.ToString());
            }

            foreach (BusinessEntityBase addedItem in args.AddedItems)
            {
                changed |= this.selectedTagIds.Add(addedItem.ID.ToString());
            }

            if (changed)
            {
                // For example, the ids {3, 7} are saved as "3 7".
                SettingManager.SetSetting(this.tagsSettingName, string.Join(IdSeparator[0], this.selectedTagIds));
                this.RaisePropertyChanged<bool>(() => this.FilterButtonIsChecked);
                this.RaisePropertyChanged<IEnumerable<BusinessEntityBase>>(() => this.SelectedTags);

                // The full reload reapplies the filter to the new selection.
                this.UpdateData();
            }
        }

        protected void Init(string collectionName, string tagsSettingName, bool showFavorites = false)
        {
            this.CollectionName = collectionName;
            this.tagsSettingName = tagsSettingName;
            this.showFavorites = showFavorites;

            // The tag collection is found through a field named "Tags" on the collection's entity
            // definition, using that field's LinkedCollection.
            var linkField = EntitiesManager.CurrentConference.Entities.Contains(this.CollectionName) ?
                    EntitiesManager.CurrentConference.Entities[this.CollectionName].Fields.FirstOrDefault(o => o.Name == "Tags")
                     : null;
            this.tagsCollectionName = linkField != null && linkField.LinkedCollection != null ? linkField.LinkedCollection : string.Empty;

            if (!string.IsNullOrEmpty(this.tagsCollectionName) && EntitiesManager.CurrentConference.Entities.Contains(this.tagsCollectionName))
            {
                this.universalTag = new BusinessEntityBase(EntitiesManager.CurrentConference.Entities[this.tagsCollectionName]);
                // An ID of -1 keeps this entity apart from real tags; "#00FFFFFF" has zero alpha.
                this.universalTag.ID = -1;
                this.universalTag.Fields["Title"].Value = LocalizationStrings.EventsListPageViewModelAllTagTitle;
                this.universalTag.Fields["Color"].Value = "#00FFFFFF";
            }

            // Tags stay empty until UpdateData runs; only the selection is restored here.
            this.TagsCollection = Enumerable.Empty<BusinessEntityBase>();
            this.LoadSelectedTags();
        }

        protected IEnumerable<BusinessEntityBase> ApplyFilter(IEnumerable<BusinessEntityBase> sourceItems)
        {
            // With no selection, or with no item carrying tags, the source passes through
            // unfiltered.
            if (this.selectedTagIds == null || !this.selectedTagIds.Any() || !this.AnyItemContainsTags(sourceItems))
            {
                return sourceItems;
            }

            // An item passes only if its Tags value holds every selected id. With {3, 7} selected,
            // "3 5 7" passes and "3 5" fails. Items whose Tags field or value is null are dropped
            // while filtering is active.
            return sourceItems.Select(item => new { item, tagsField = item.Fields["Tags"] }).
                Where(a => a.tagsField != null && a.tagsField.Value != null).
                Select(a => new { a, tags = ((string)a.tagsField.Value).Split(IdSeparator, StringSplitOptions.RemoveEmptyEntries) }).
                Where(a => a.tags.Intersect(this.selectedTagIds).Count() == this.selectedTagIds.Count).
                Select(a => a.a.item);
        }

        private bool AnyItemContainsTags()
        {
            return this.AnyItemContainsTags(this.Items);
        }

        private bool AnyItemContainsTags(IEnumerable<BusinessEntityBase> list)
        {
            if (list != null)
            {
                // An item counts as tagged only when it has a Tags field with a non-empty value.
                return list.Any(item => item.Fields.Contains("Tags") && item.Fields["Tags"] != null && !string.IsNullOrEmpty((string)item.Fields["Tags"].Value));
            }

            return false;
        }

        protected virtual IEnumerable<BusinessEntityBase> GetFavoriteItems()
        {
            return DataManager.GetFavorites(this.CollectionName);
        }

        protected abstract IEnumerable<BusinessEntityBase> GetItems();

        private void UpdateItems()
        {
            // Favourites skip the tag filter entirely.
            var items = this.ShowFavorites ? this.GetFavoriteItems() : this.ApplyFilter(this.GetItems());
            // ToArray makes the lazy filter run once, so Items stays stable for later Any checks.
            this.Items = items.ToArray();
            this.OnItemsUpdated();
        }

        protected abstract void OnItemsUpdated();

        private IEnumerable<BusinessEntityBase> GetTagsCollection()
        {
            // Sorts by SortIndex, treating a missing or null value as 0, then by Title ignoring
            // case.
            return DataManager.GetItems(this.tagsCollectionName).OrderBy(o => o.Fields.Contains("SortIndex") && o.Fields["SortIndex"].Value != null ? (int)o.Fields["SortIndex"].Value : 0)
                           .ThenBy(o => (string)o.Fields["Title"].Value, StringComparer.OrdinalIgnoreCase);
        }

        private void LoadSelectedTags()
        {
            var settingTags = SettingManager.GetSetting<string>(this.tagsSettingName);

            // The set is cleared first, so the saved value replaces the old selection; an empty or
            // missing setting leaves no tags selected.
            this.selectedTagIds.Clear();
            if (!string.IsNullOrEmpty(settingTags))
            {
                foreach (var tag in settingTags.Split(IdSeparator, StringSplitOptions.RemoveEmptyEntries))
                {
                    this.selectedTagIds.Add(tag);
                }
            }

            this.RaisePropertyChanged<IEnumerable<BusinessEntityBase>>(() => this.SelectedTags);
        }
    }

    /// <summary>
    /// Flat variant that wraps each entity in a TItemViewModel and exposes the result through
    /// ItemsViewModel.
    /// </summary>
    public abstract class BaseFlatListPageViewModel<TItemViewModel> : BaseListPageViewModel
        where TItemViewModel : BasedViewModels.ListItemViewModel<BusinessEntityBase>, new()
    {
        protected BaseFlatListPageViewModel()
        {
        }

        public BasedViewModels.BaseListViewModel<BusinessEntityBase, TItemViewModel> ItemsViewModel { get; private set; }

        public override bool IsEmptyVisible
        {
            // Emptiness is judged from the wrapped item list rather than from Items.
            get { return this.ItemsViewModel != null && this.ItemsViewModel.Items != null && this.ItemsViewModel.Items.Count == 0; }
        }

        /// <summary>
        /// ItemsViewModel is created here, and OnItemsUpdated expects it, so pages must use this
        /// overload before any update.
        /// </summary>
        protected void Init(string collectionName, string tagsSettingName)
        {
            this.Init(collectionName, tagsSettingName, false);
            this.ItemsViewModel = new BasedViewModels.BaseListViewModel<BusinessEntityBase, TItemViewModel>();
        }

        protected abstract IEnumerable<TItemViewModel> CreateItemViewModels(IEnumerable<BusinessEntityBase> items);

        protected override void OnItemsUpdated()
        {
            var items = this.Items;
            var itemViewModels = this.CreateItemViewModels(items);

            // Each update replaces the whole ObservableCollection instead of changing it in place.
            this.ItemsViewModel.Items = new System.Collections.ObjectModel.ObservableCollection<TItemViewModel>(itemViewModels);
        }
    }
}
