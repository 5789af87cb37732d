/*
 * Shared base for area lists. It picks the tags collection tied to an area collection and turns
 * loaded entities into row view models ordered by SortIndex.
 */
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.ViewModels.Areas
{
    public abstract class AreaListPageViewModelBase : BaseFlatListPageViewModel<AreaListItemViewModel>
    {
        public void Init(string collectionName)
        {
            var fieldManifest =
                EntitiesManager.CurrentConference.Entities[collectionName].Fields.FirstOrDefault(o => o.Name == "Tags");
            // The Tags field's linked collection names the tags source, falling back to AreasTags
            // when the manifest has no Tags field. The base Init receives that name prefixed with
            // Selected, for example SelectedAreasTags.
            var associatedTagsCollectionName = fieldManifest == null
                                                   ? "AreasTags"
                                                   : fieldManifest.LinkedCollection;

            Init(collectionName, "Selected" + associatedTagsCollectionName);
        }

        /// <summary>
        /// Entities with no SortIndex sort as 0, ahead of any positive index. OrderBy is stable, so
        /// ties keep their loaded order.
        /// </summary>
        protected override IEnumerable<AreaListItemViewModel> CreateItemViewModels(
            IEnumerable<BusinessEntityBase> items)
        {
            // приведенный снизу SortIndex может быть null, если поле не установлено в CMS
            return items.OrderBy(item => item.Fields.Contains("SortIndex") && item.Fields["SortIndex"].Value != null ? (int)item.Fields["SortIndex"].Value : 0)
                        .Select(item => new AreaListItemViewModel(item));
        }
    }
}
