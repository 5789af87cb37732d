/*
 * A keyed, titled group of row view models that Update refills from a sequence of data items. Each
 * row is built through its parameterless constructor and then given its item through Update.
 */
using Nortaren.ViewModels.BasedViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Nortaren.ViewModels
{
    public class GroupedListGroupeViewModel<TKey, TItem, TItemViewModel> : ObservableCollection<TItemViewModel>
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        private string collectionName;

        public GroupedListGroupeViewModel()
        {
            Key = default(TKey);
            Title = "";
        }

        public TKey Key { get; set; }

        public String Title { get; set; }

        public virtual void Update(IEnumerable<TItem> items, Dictionary<string, string> collectionNames)
        {
            // Existing rows are discarded first, so repeated calls replace the group's contents,
            // while Key and Title are left as they are.
            this.Items.Clear();

            foreach (var item in items)
            {
                var itemViewModel = new TItemViewModel();
                itemViewModel.Update(item, collectionNames);
                this.Items.Add(itemViewModel);
            }
        }
    }
}
