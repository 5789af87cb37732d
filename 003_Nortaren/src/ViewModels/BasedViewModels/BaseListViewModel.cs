/*
 * Base view models that hold a list of item view models built from model items, plus a variant
 * that can also act as a keyed group. FillList wraps each source item in a new TItemViewModel
 * through Update, and the sort helpers reorder that list. All three replace Items with a new
 * collection, which raises the Items property change rather than collection-change events.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;

#endregion

namespace Nortaren.ViewModels.BasedViewModels
{
    public class BaseListViewModel<TItem, TItemViewModel> : BaseViewModel
        where TItem : class
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        private ObservableCollection<TItemViewModel> items;

        public ObservableCollection<TItemViewModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                this.RaisePropertyChanged("Items");
            }
        }

        protected void FillList(IEnumerable<TItem> source)
        {
            // Select is lazy, but the ObservableCollection constructor enumerates it at once, so
            // every Update call runs inside FillList.
            var itemViewModels = source.Select(o =>
            {
                var itemViewModel = new TItemViewModel();
                itemViewModel.Update(o);
                return itemViewModel;
            });

            this.Items = new ObservableCollection<TItemViewModel>(itemViewModels);
        }

        protected void ItemsSort<TKey>(Func<TItemViewModel, TKey> keySelector)
        {
            // Items must already be set, for example by FillList. OrderBy is stable, so items with
            // equal keys keep their relative order.
            this.Items = new ObservableCollection<TItemViewModel>(this.Items.OrderBy(keySelector));
        }

        protected void ItemsSortDescending<TKey>(Func<TItemViewModel, TKey> keySelector)
        {
            this.Items = new ObservableCollection<TItemViewModel>(this.Items.OrderByDescending(keySelector));
        }
    }

    public abstract class BaseListViewModel<TItem, TItemViewModel, TGroupKey> : BaseListViewModel<TItem, TItemViewModel>,
                                                                                IGrouping<TGroupKey, TItemViewModel>
        where TItem : class
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        /// <summary>
        /// Key, together with the enumerators over Items, lets the whole list be used as a single
        /// IGrouping.
        /// </summary>
        public virtual TGroupKey Key { get; set; }

        public IEnumerator<TItemViewModel> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
    }
}
