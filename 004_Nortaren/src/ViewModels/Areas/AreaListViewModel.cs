/*
 * Lists the child areas of one parent as AreaListItemViewModel rows.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Nortaren.ViewModels.Areas
{
    public class AreaListViewModel : BaseListViewModel<BusinessEntityBase, AreaListItemViewModel>
    {
        public AreaListViewModel(long parentId, Dictionary<string, string> collectionNames)
        {
            // The second OrderBy re-sorts the whole sequence, and because LINQ ordering is stable
            // the result is ordered by SortIndex, with ties kept in Title order. A missing or null
            // SortIndex counts as 0, so indices 2, none and 1 sort as none, 1, 2.
            var groups = DataManager.GetItemsWhere("ParentId", parentId, collectionNames["collectionName"]).OrderBy(o => (string)o.Fields["Title"].Value).OrderBy(o => { return o.Fields.Contains("SortIndex") && o.Fields["SortIndex"].Value != null ? (int)o.Fields["SortIndex"].Value : 0; });
            FillList(groups);
        }
    }
}
