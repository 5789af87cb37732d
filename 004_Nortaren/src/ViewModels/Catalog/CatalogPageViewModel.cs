/*
 * Backs the top-level catalog page. It builds the collection-name map from its two constructor
 * arguments and hands it to a child list. On UpdateData it loads the root items and notifies the
 * view.
 */
using System.Collections.Generic;
using Nortaren.Localization;

namespace Nortaren.ViewModels.Catalog
{
    public class CatalogPageViewModel : BasePageViewModel
    {
        public static string StaticTitle
        {
            get
            {
                return Localization.LocalizationStrings.Instance.CatalogPageViewModelStaticTitle;
            }
        }

        public CatalogPageViewModel(string collectionName, string expertsCollectionName)
        {
            // Uses the same keys as the profile page's map, so tapping an item forwards both names
            // unchanged.
            var collectionNames = new Dictionary<string, string>();
            collectionNames.Add("collectionName", collectionName);
            collectionNames.Add("expertsCollectionNames", expertsCollectionName);
            
            CatalogItemsList = new CatalogItemsListViewModel(collectionNames);
        }
        public CatalogItemsListViewModel CatalogItemsList { get; set; }

        public override string Title 
        { 
            get 
            {
                return LocalizationStrings.CatalogPageViewModelTitle;
            } 
        }

        public bool IsEmptyVisible
        {
            get
            {
				// A null list or null items count as empty, so the empty message shows before the
				// first load.
				if(CatalogItemsList == null || CatalogItemsList.Items == null)
				{
					return true;
				}
                return CatalogItemsList.Items.Count == 0;
            }
        }

        public override void UpdateData( )
        {
            CatalogItemsList.UpdateData();
            
            // Raised after the load so both bindings read the new items.
            RaisePropertyChanged("CatalogItemsList");
            RaisePropertyChanged("IsEmptyVisible");
        }
    }
}
