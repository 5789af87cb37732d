/*
 * Turns a flat sequence of items into an observable list of group view models. Assigning ItemsList
 * stores the sequence and runs Update. Update asks the derived class's GetGroupedItems for the
 * groupings and builds one group view model per key, passing it the shared collection-name map.
 * The setter then raises a change notification for GropedItems. GroupingComparer compares
 * groupings by key alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class GroupedListViewModel<TKey, TItem, TItemViewModel> : BaseViewModel
        where  TItemViewModel : ListItemViewModel<TItem>, new()
    {
        /// <summary>
        /// Rebuilt from scratch by each Update call; GropedItems then points at this same instance.
        /// </summary>
        public ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>> Groups;

        private IEnumerable<TItem> itemsList;

        public GroupedListViewModel()
        {
            // itemsList is already null here, so the setter's reference check returns early and
            // Update does not run; GropedItems starts as an empty collection instead.
            ItemsList = null;
            GropedItems = new ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>>();
        }

        public GroupedListViewModel(IEnumerable<TItem> items, Dictionary<string, string> collectionNames)
        {
            // Set before ItemsList because the setter's Update passes this map to each group.
            // GetGroupedItems therefore runs from this base constructor, before any derived
            // constructor body.
            CollectionNames = collectionNames;
            ItemsList = items;
        }

        private Dictionary<string, string> CollectionNames { get; set; }

        public IEnumerable<TItem> ItemsList 
        {
            set
            { 
                // Reference check: assigning the same sequence again, or null when none was set,
                // skips regrouping and the notification.
                if(itemsList == value)
                    return;
                
                itemsList = value;
                
                Update( );
                
                // Update itself raises nothing, so code that calls Update directly must notify the
                // view itself.
                RaisePropertyChanged("GropedItems");
            }
        }

        public bool IsVisibleEmpty 
        { 
            get 
            {
                // Count() enumerates the whole sequence; the result is true when the sequence is
                // null or yields nothing.
                if (itemsList != null && itemsList.Count() > 0)
                {
                    return false;
                }
                return true;
            }
        }

        public abstract IEnumerable<IGrouping<TKey, TItem>> GetGroupedItems(IEnumerable<TItem> experts);

        public ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>> GropedItems { get; set; }

        public virtual void Update()
        {
            Groups = new ObservableCollection<GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>>();

            IEnumerable<IGrouping<TKey, TItem>> grp = GetGroupedItems(itemsList);

            foreach (var g in grp)
            {
                var group = new GroupedListGroupeViewModel<TKey, TItem, TItemViewModel>();

                group.Key = g.Key;

                group.Update(g, CollectionNames);
                
                Groups.Add(group);
            }

            GropedItems = Groups;
        }
    }

    public class GroupingComparer<TElement> : IEqualityComparer<IGrouping<string, TElement>>
    {
        public bool Equals(IGrouping<string, TElement> x, IGrouping<string, TElement> y)
        {
            // Two groupings are equal when their keys are equal, whatever their elements.
            return x.Key == y.Key;
        }

        public int GetHashCode(IGrouping<string, TElement> groping)
        {
            // A null grouping hashes to 0.
            if (Object.ReferenceEquals(groping, null))
            {
                return 0;
            }
            return groping.Key.GetHashCode();
        }
    }
}
