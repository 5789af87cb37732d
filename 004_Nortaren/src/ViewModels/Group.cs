/*
 * An observable collection that carries a Key and implements IGrouping, so keyed groups can be
 * bound to grouped list views. The parameterless constructor leaves it empty with a default Key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nortaren.ViewModels
{
    public class Group<TKey, TElement> : ObservableCollection<TElement>, IGrouping<TKey, TElement>
    {
        public Group()
        {
        }

        public Group(TKey key, IEnumerable<TElement> collection)
            : base(collection)
        {
            Key = key;
        }

        public TKey Key { get; set; }
    }
}
