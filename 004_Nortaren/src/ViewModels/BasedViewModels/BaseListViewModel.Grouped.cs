/*
 * Lets a list view model also act as a group with a Key, so a list of such lists can be bound as
 * grouped data. Enumeration goes straight to Items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nortaren.ViewModels.BasedViewModels
{
    public abstract class BaseListViewModel<TItem, TItemViewModel, TGroupKey> : BaseListViewModel<TItem, TItemViewModel>, IGrouping<TGroupKey, TItemViewModel>
        where TItemViewModel : ListItemViewModel<TItem>, new()
    {
        public virtual TGroupKey Key { get; set; }

        #region IEnumerable implementation

        public IEnumerator<TItemViewModel> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion
    }
}
