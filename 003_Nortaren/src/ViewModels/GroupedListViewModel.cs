/*
 * Builds a grouped list of item view models from model items. The subclass's GetGroupedItems
 * splits ItemsList into IGrouping values. Update then wraps each grouping in a
 * GroupedListGroupeViewModel that copies its key and turns every item into a TItemViewModel,
 * optionally initialised first, and replaces GropedItems with the result. Assigning a new
 * ItemsList reference is what triggers this rebuild and the GropedItems notification. Group is a
 * separate keyed observable collection.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.BasedViewModels;

#endregion

namespace Nortaren.ViewModels
{
    public class Group<TKey, TElement> : ObservableCollection<TElement>, IGrouping<TKey, TElement>
    {
        public Group()
            : base()
        {
        }

        public Group(TKey key, IEnumerable<TElement> collection)
            : base(collection)
        {
            this.Key = key;
        }

        public TKey Key
        {
            get; set;
        }
    }

    public class GroupedListGroupeViewModel<TKey, TItem, TItemViewModel> : ObservableCollection<TItemViewModel>
        where TItem : class
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        public GroupedListGroupeViewModel()
        {
            Key = default(TKey);
            Title = "";
        }

        public TKey Key {get; set;}

        public string Title { get; set; }

        public Action<TItemViewModel> ItemModelInitialisation { get; set; }

        public virtual void Update(IEnumerable<TItem> items)
        {
            // Update rebuilds the group from scratch, so calling it twice with the same items
            // leaves one view model per item, not two.
            this.Items.Clear();

            foreach (var i in items)
            {
                var itemModel = this.CreateNewItemModel();

                // The initialiser runs before Update, so the item view model is already configured
                // when it receives its model item.
                if (this.ItemModelInitialisation != null)
                {
                    this.ItemModelInitialisation(itemModel);
                }

                itemModel.Update(i);
                this.Items.Add(itemModel);
            }
        }

        public IEnumerable<TItemViewModel> GetItems()
        {
            return Items;
        }

        protected virtual TItemViewModel CreateNewItemModel()
        {
            return new TItemViewModel();
        }
    }
}

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class GroupedListViewModel<TKey, TItem, TItemViewModel> : BaseViewModel
        where TItem : class
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        private IEnumerable<TItem> itemsList;
        private Action<TItemViewModel> itemModelInitialisation;

        public GroupedListViewModel()
        {
            // itemsList is already null here, so the setter returns at its equality check. As a
            // result, Update, which would pass null to GetGroupedItems, does not run.
            this.ItemsList = null;
            this.GropedItems = new ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>>();
        }

        public GroupedListViewModel(IEnumerable<TItem> items, Action<TItemViewModel> itemModelInitialisation = null)
        {
            // This assignment must come before Init, because assigning ItemsList runs Update,
            // which hands this field to every group.
            this.itemModelInitialisation = itemModelInitialisation;
            this.Init(items);
        }
        protected string CollectionName { get; set; }

        public IEnumerable<TItem> ItemsList
        {
            get
            {
                return itemsList;
            }
            set
            {
                // The check compares references, so reassigning the same collection instance after
                // changing its contents does not rebuild the groups.
                if (itemsList == value)
                {
                    return;
                }

                this.itemsList = value;
                this.Update();
                // GropedItems is an auto-property that raises no notification, so this call after
                // Update is what tells bindings about the new groups.
                this.RaisePropertyChanged("GropedItems");
            }
        }

        public bool IsVisibleEmpty
        {
            get
            {
                // Any enumerates the sequence, so a lazily evaluated ItemsList runs its query
                // again here.
                if (this.itemsList != null && this.itemsList.Any())
                {
                    return false;
                }

                return true;
            }
        }

        public abstract IEnumerable<IGrouping<TKey, TItem>> GetGroupedItems(IEnumerable<TItem> experts);

        public ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>> GropedItems { get; set; }

        public void Init(IEnumerable<TItem> items)
        {
            this.ItemsList = items;
        }

        public virtual void Update()
        {
            var gropedItems = new ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>>();
            var groups = GetGroupedItems(this.itemsList);

            foreach (var g in groups)
            {
                var groupeViewModel = this.CreateNewGroupedListGroupeViewModel();
                groupeViewModel.Key = g.Key;
                groupeViewModel.ItemModelInitialisation = this.itemModelInitialisation;
                groupeViewModel.Update(g);
                gropedItems.Add(groupeViewModel);
            }

            this.GropedItems = gropedItems;
        }

        protected virtual GroupedListGroupeViewModel<TKey, TItem, TItemViewModel> CreateNewGroupedListGroupeViewModel()
        {
            return new GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>();
        }
    }
}
