/*
 * Holds an entity's fields keyed by their Name, so that Contains and the indexer work by field
 * name and a second field with the same name cannot be added.
 */
using System.Collections.ObjectModel;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    public class BuisinessEntityFieldCollection : KeyedCollection<string, IBusinessEntityField>
    {
        protected override string GetKeyForItem(IBusinessEntityField item)
        {
            return item.Name;
        }
    }
}
