/*
 * Groups catalog entries by their Category field and orders both the groups and the items inside
 * them for the base grouped list. The constructor also passes the base a per-item callback that
 * applies the display parameters.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;

#endregion

namespace Nortaren.ViewModels.Catalog
{
    /// <summary>
    /// ViewModel сгруппированного списка каталога.
    /// </summary>
    public class CatalogGroupedListViewModel : GroupedListViewModel<string, BusinessEntityBase, CatalogItemInfoViewModel>
    {
        public CatalogGroupedListViewModel()
        {
        }

        /// <summary>
        /// Each item view model built by the base receives the shared parameters through
        /// SetParameters.
        /// </summary>
        public CatalogGroupedListViewModel(IEnumerable<BusinessEntityBase> catalogItems, CatalogItemInfoParameters parameters)
            : base(catalogItems, item => item.SetParameters(parameters))
        {
        }

        public override IEnumerable<IGrouping<string, BusinessEntityBase>> GetGroupedItems(IEnumerable<BusinessEntityBase> catalogItems)
        {
            // Items without a Category field fall into the empty-string group. Inside a group,
            // items sort by SortIndex, then by Title ignoring case. Groups sort by the SortIndex
            // of their first, lowest-sorted item, then by key. For example, a group whose items
            // have SortIndex 2 and 5 comes after a group holding SortIndex 1.
            var groups = catalogItems.GroupBy(
                item => item.Fields.Contains("Category") ? (string)item.Fields["Category"].Value : string.Empty,
                (key, value) => new Group<string, BusinessEntityBase>(
                    key,
                    value.OrderBy(o => o.GetValue<int>("SortIndex")).ThenBy(o2 => (string)o2.Fields["Title"].Value, System.StringComparer.OrdinalIgnoreCase))).
                OrderBy(o => o.First().GetValue<int>("SortIndex")).
                ThenBy(o2 => o2.Key, System.StringComparer.OrdinalIgnoreCase).ToList();

            return groups;
            }
    }
}
