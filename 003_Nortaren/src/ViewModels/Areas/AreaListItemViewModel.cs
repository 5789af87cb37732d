/*
 * Wraps one area entity as a list row. It shows a short title and, when tapped, opens the area's
 * profile page with the entity id and collection name.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Areas
{
    public class AreaListItemViewModel : ListItemViewModel<BusinessEntityBase>
    {
        public AreaListItemViewModel()
        {
        }

        public AreaListItemViewModel(BusinessEntityBase item)
        {
            Item = item;
        }

        public string ShortTitle
        {
            get
            {
                // Falls back to the Title field when ShortTitle is missing or blank, so rows and
                // ToString always have a title source.
                var shortTitle = Item.GetValueOrDefault<string>("ShortTitle");
                return !string.IsNullOrWhiteSpace(shortTitle)
                           ? shortTitle
                           : (string) Item.Fields["Title"].Value;
            }
        }

        protected override void TapAction()
        {
            ShowViewModel<AreaProfilePageViewModel>(new {id = Item.ID, collectionName = Item.CollectionName});
        }

        public override string ToString()
        {
            return ShortTitle;
        }
    }
}
