/*
 * Wraps one area entity as a tappable list row. ShortTitle picks the label, and a tap opens the
 * area's profile page, passing the collection names on.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Areas
{
    public class AreaListItemViewModel : ListItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// The parameterless constructor satisfies the new() constraint used by FillList, which
        /// then calls Update to set Item and collectionNames.
        /// </summary>
        public AreaListItemViewModel()
        {
        }

        public AreaListItemViewModel(BusinessEntityBase item, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            Item = item;
        }

        public string ShortTitle
        {
            get
            {
                string text = Item.Fields["ShortTitle"].Value;

                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
                else
                {
                    return Item.Fields["Title"].Value;
                }
            }
        }

        protected override void TapAction()
        {
            RequestNavigate<AreaProfilePageViewModel>(new { id = Item.ID, collectionName = collectionNames["collectionName"], eventsCollectionName = collectionNames["eventsCollectionName"] });
        }
    }
}
