/*
 * Loads the children of a catalog node from the collection named in the map and exposes them as
 * sorted item view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Catalog
{
    public class CatalogItemsListViewModel : BaseListViewModel<BusinessEntityBase, CatalogItemViewModel>
    {
        private Dictionary<string, string> CollectionNames;

        public CatalogItemsListViewModel(Dictionary<string, string> collectionNames)
        {
            this.CollectionNames = collectionNames;
        }

        /// <summary>
        /// Parent id 0 selects the top-level items.
        /// </summary>
        public override void UpdateData()
        {
            UpdateData(0);
        }

        public void UpdateData(long id)
        {
            // When the current conference has no such collection, Items is left as it was.
            if (!EntitiesManager.CurrentConference.Entities.Contains(CollectionNames["collectionName"]))
            {
                return;
            }
            // Each record is reloaded by ID through the item view model's constructor. Items sort
            // by SortIndex, with a missing or null index counted as 0, then by Title: indexes 2,
            // none and 0 with titles "A", "C" and "B" give the order "B", "C", "A".
            Items = new ObservableCollection<CatalogItemViewModel>(
                 DataManager.GetItemsWhere("ParentId", id, CollectionNames["collectionName"])
                 .Select(o => new CatalogItemViewModel(o.ID, CollectionNames))
                 .OrderBy(o => (o.Item.Fields.Contains("SortIndex") && o.Item.Fields["SortIndex"].Value != null) ? (int)o.Item.Fields["SortIndex"].Value : 0)
                 .ThenBy(o => o.Item.Fields["Title"].Value));
        }
    }
}
