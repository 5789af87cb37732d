/*
 * Holds a list of row view models built from data items. Subclasses call FillList with their
 * source and collection names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class BaseListViewModel<TItem, TItemViewModel> : BaseViewModel
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        private ObservableCollection<TItemViewModel> items;

        public ObservableCollection<TItemViewModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        protected void FillList(IEnumerable<TItem> source, Dictionary<string, string> collectionNames)
        {
            // Select is lazy, but the ObservableCollection constructor enumerates it at once. So
            // every row is created here, and Items is replaced as a whole, raising one Items
            // change rather than per-item collection events.
            var listOfItems = source.Select(o =>
            {
                var itemViewModel = new TItemViewModel();
                itemViewModel.Update(o, collectionNames);
                return itemViewModel;
            });

            Items = new ObservableCollection<TItemViewModel>(listOfItems);
        }
    }
}
